// Stand-in for the app's server: the host. An ASP.NET Core app on 127.0.0.1 that answers the POST routes of
// ../VelrivikApi/PROTOCOL.md under /api, from the in-memory ServerState. Settings (command line, appsettings.json or
// environment): Port (default 5443; 0 picks a free one), Seed (default seed.json beside the program), Https (default
// true: a self-signed certificate made at start; false: plain HTTP), SessionTimeoutMinutes (30), PageSize (100 rows
// per sync page), MaxLoginTries (5 failures lock the user), LockMinutes (5).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelrivikApi;
using VelrivikApi.Data;

namespace VelrivikServer
{
    public sealed class ServerHost : IAsyncDisposable
    {
        internal const string SessionHeader = global::VelrivikApi.VelrivikApi.SessionHeader;

        /// <summary>The JSON settings of PROTOCOL.md, the client library's own; $type is accepted only for VelrivikApi types.</summary>
        internal static readonly JsonSerializerSettings JsonSettings = global::VelrivikApi.VelrivikApi.JsonSettings;

        private readonly WebApplication _app;

        public ServerState State { get; }
        /// <summary>Where the server listens, e.g. https://127.0.0.1:5443 (the client's URL is this plus /api).</summary>
        public string Address { get; private set; }
        /// <summary>The self-signed certificate; null for plain HTTP.</summary>
        public X509Certificate2 Certificate { get; }
        internal ServerSettings Settings { get; }

        private ServerHost(WebApplication app, ServerState state, ServerSettings settings, X509Certificate2 certificate)
        {
            _app = app;
            State = state;
            Settings = settings;
            Certificate = certificate;
        }

        /// <summary>Loads the seed, makes the keys and starts listening; args are settings in command-line form (--Port=0).</summary>
        public static async Task<ServerHost> StartAsync(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            IConfiguration config = builder.Configuration;
            var settings = new ServerSettings
            {
                SessionTimeout = TimeSpan.FromMinutes(config.GetValue("SessionTimeoutMinutes", 30.0)),
                PageSize = config.GetValue("PageSize", 100),
                MaxLoginTries = config.GetValue("MaxLoginTries", 5),
                LockTime = TimeSpan.FromMinutes(config.GetValue("LockMinutes", 5.0))
            };
            string seed = config.GetValue("Seed", "seed.json");
            ServerState state = ServerState.Load(File.Exists(seed) ? seed : Path.Combine(AppContext.BaseDirectory, seed));
            X509Certificate2 certificate = config.GetValue("Https", true) ? MakeSelfSignedCertificate() : null;
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, config.GetValue("Port", 5443), listen =>
            {
                if (certificate != null)
                    listen.UseHttps(certificate);
            }));

            var host = new ServerHost(builder.Build(), state, settings, certificate);
            Routes.Map(host, host._app);
            await host._app.StartAsync();
            host.Address = host._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return host;
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static X509Certificate2 MakeSelfSignedCertificate()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }

        /// <summary>Runs one route: the body as JSON in, the handler under the state lock, its result (or fault) as JSON out.</summary>
        internal async Task Handle(HttpContext http, bool needsSession, Func<JObject, Session, object> handler)
        {
            string body = await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync();
            int status = 200;
            string json;
            try
            {
                JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                object result;
                lock (State.Lock)
                    result = handler(request, needsSession ? GetSession(http) : null);
                // An option travels with its $type at the root (the client asks for it by its base type).
                json = JsonConvert.SerializeObject(result, result is VelrivikOption ? typeof(VelrivikOption) : null, JsonSettings);
            }
            catch (Fault fault)
            {
                status = fault.ExceptionCode == VelrivikApiExceptionCode.AccessDenied ? 403
                    : fault.ExceptionCode == VelrivikApiExceptionCode.WrongPassword || fault.ExceptionCode == VelrivikApiExceptionCode.InvalidLogin
                      || fault.ExceptionCode == VelrivikApiExceptionCode.LoginTimeout ? 401 : 400;
                json = JsonConvert.SerializeObject(new { ExceptionCode = fault.ExceptionCode, fault.Message, fault.FaultCode, fault.FaultNameSpace }, JsonSettings);
            }
            catch (Exception e)
            {
                // A request the route cannot read (bad JSON, a missing or malformed member).
                status = 400;
                json = JsonConvert.SerializeObject(new { ExceptionCode = VelrivikApiExceptionCode.Unspecified, e.Message, FaultCode = (string)null, FaultNameSpace = (string)null }, JsonSettings);
            }
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(json, Encoding.UTF8);
        }

        /// <summary>The session of the request's token; a missing, unknown or expired one is the LoginTimeout fault.</summary>
        private Session GetSession(HttpContext http)
        {
            string token = http.Request.Headers[SessionHeader].FirstOrDefault();
            if (token == null || !State.Sessions.TryGetValue(token, out Session session))
                throw new Fault(VelrivikApiExceptionCode.LoginTimeout, "No session");
            if (DateTime.UtcNow - session.LastUseUtc > Settings.SessionTimeout)
            {
                State.Sessions.Remove(token);
                throw new Fault(VelrivikApiExceptionCode.LoginTimeout, "The session has expired");
            }
            session.LastUseUtc = DateTime.UtcNow;
            return session;
        }
    }

    internal class ServerSettings
    {
        public TimeSpan SessionTimeout;
        public int PageSize;
        public int MaxLoginTries;
        public TimeSpan LockTime;
    }

    /// <summary>A fault answer (PROTOCOL.md "Faults").</summary>
    internal class Fault : Exception
    {
        public VelrivikApiExceptionCode ExceptionCode { get; }
        public string FaultCode { get; }
        public string FaultNameSpace { get; }

        public Fault(VelrivikApiExceptionCode exceptionCode, string message, string faultCode = null, string faultNameSpace = null) : base(message)
        {
            ExceptionCode = exceptionCode;
            FaultCode = faultCode;
            FaultNameSpace = faultNameSpace;
        }
    }
}
