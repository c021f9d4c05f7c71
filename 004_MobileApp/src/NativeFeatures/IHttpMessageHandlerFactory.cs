using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace MobileApp.NativeFeatures
{
    /// <summary>
    /// The platform's HTTP handler; an invalid server certificate is accepted only when
    /// shouldAcceptInvalidCert returns true for it.
    /// </summary>
    public interface IHttpMessageHandlerFactory
    {
        HttpMessageHandler CreateHttpMessageHandler(Func<X509Certificate2, bool> shouldAcceptInvalidCert);
    }
}
