/*
 * Lets the host decide how to treat an invalid server certificate, and build the
 * HttpMessageHandler from a predicate over the offending certificate.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using MobileClientLayer.Enums;
using OfflineAccessDataLayer.UserContext;
using VelrivikApi.Data;

namespace MobileClientLayer.Callbacks
{
    public interface ICertificateCallback
    {
        InvalidCertificateAction GetActionForInvalidCertificate();
        HttpMessageHandler CreateHttpHandler(Func<X509Certificate2, bool> funcShouldAcceptInvalidCertificate);
    }
}
