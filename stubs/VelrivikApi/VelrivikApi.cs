// Stand-in for the server API client library's client object (the library is not in the repo and no registry
// serves it): every server call is one JSON POST to {url}/{route}, as PROTOCOL.md beside this file describes.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using VelrivikApi.Data;
using VelrivikApi.Managers;

// The server stand-in speaks the same protocol: it shares the session header and the JSON settings.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VelrivikServer")]

namespace VelrivikApi
{
    public class VelrivikApiOptions
    {
        public Func<HttpMessageHandler> HttpMessageHandlerFactoryCallback { get; set; }
        public string ClientName { get; set; }
        public Version ClientVersion { get; set; }
    }

    public enum VelrivikSessionState
    {
        NotLoggedIn,
        LoggedIn
    }

    /// <summary>Server status as a realtime channel would report it; this stand-in has no such channel.</summary>
    public enum VelrivikServerStatus
    {
    }

    public class VelrivikApi
    {
        internal const string SessionHeader = "Velrivik-Session";

        /// <summary>JSON as PROTOCOL.md says: enums by name, $type only on polymorphic members (VelrivikApi types only).</summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new VelrivikTypesOnlyBinder(),
            Converters = { new StringEnumConverter() }
        };

        private readonly string _url;
        private HttpClient _httpClient;
        private string _sessionToken;
        internal readonly VelrivikApiOptions Options;

        public VelrivikSessionState SessionState { get; private set; } = VelrivikSessionState.NotLoggedIn;
        public VelrivikOrganisationUnitUser CurrentUser { get; private set; }

        public AuthenticationManagerV2 AuthenticationManagerV2 { get; }
        public SynchronizationManager SynchronizationManager { get; }
        public OptionManager OptionManager { get; }
        public OrganisationUnitManager OrganisationUnitManager { get; }
        public PolicyManager PolicyManager { get; }
        public DataBindingManager DataBindingManager { get; }
        public DataImageManager DataImageManager { get; }
        public PendingRightManager PendingRightManager { get; }
        public UserKeyManager UserKeyManager { get; }
        public RealtimeEventManager RealtimeEventManager { get; }

        public VelrivikApi(string url, VelrivikApiOptions options)
        {
            _url = url.TrimEnd('/') + "/";
            Options = options ?? new VelrivikApiOptions();
            AuthenticationManagerV2 = new AuthenticationManagerV2(this);
            SynchronizationManager = new SynchronizationManager(this);
            OptionManager = new OptionManager(this);
            OrganisationUnitManager = new OrganisationUnitManager(this);
            PolicyManager = new PolicyManager(this);
            DataBindingManager = new DataBindingManager(this);
            DataImageManager = new DataImageManager(this);
            PendingRightManager = new PendingRightManager(this);
            UserKeyManager = new UserKeyManager();
            RealtimeEventManager = new RealtimeEventManager();
        }

        public async Task<IEnumerable<string>> GetActiveDatabaseNames()
        {
            return await Post<List<string>>("databases", new { });
        }

        public Task<int> GetEncryptionVersion()
        {
            return Post<int>("database/encryptionversion", new { });
        }

        /// <summary>Takes the session the login flow got, loads the user and opens the user's private key with the password.</summary>
        internal async Task StartSession(string sessionToken, string password)
        {
            _sessionToken = sessionToken;
            CurrentUser = await Post<VelrivikOrganisationUnitUser>("user/current", new { });
            UserKeyManager.Open(CurrentUser.Id, password, await Post<UserKeys>("user/privatekey", new { }));
            SessionState = VelrivikSessionState.LoggedIn;
        }

        internal void EndSession()
        {
            _sessionToken = null;
            CurrentUser = null;
            UserKeyManager.Close();
            SessionState = VelrivikSessionState.NotLoggedIn;
        }

        /// <summary>One server call: POST {url}/{route} with the body as JSON; a fault answer throws VelrivikServiceException.</summary>
        internal async Task<TResult> Post<TResult>(string route, object body)
        {
            if (_httpClient == null)
                _httpClient = new HttpClient(Options.HttpMessageHandlerFactoryCallback?.Invoke() ?? new HttpClientHandler());

            var request = new HttpRequestMessage(HttpMethod.Post, _url + route)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json")
            };
            if (_sessionToken != null)
                request.Headers.Add(SessionHeader, _sessionToken);

            using (request)
            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw ToServiceException((int)response.StatusCode, json);
                return string.IsNullOrWhiteSpace(json) ? default(TResult) : JsonConvert.DeserializeObject<TResult>(json, JsonSettings);
            }
        }

        private VelrivikServiceException ToServiceException(int statusCode, string json)
        {
            Fault fault = null;
            try
            {
                fault = JsonConvert.DeserializeObject<Fault>(json, JsonSettings);
            }
            catch (JsonException)
            {
            }
            if (fault == null)
                return new VelrivikServiceException(VelrivikApiExceptionCode.Unspecified, $"HTTP {statusCode}: {json}");

            // An expired session is gone on the server: the client is logged out too.
            if (fault.ExceptionCode == VelrivikApiExceptionCode.LoginTimeout)
                EndSession();
            return new VelrivikServiceException(fault.ExceptionCode, fault.Message, fault.FaultCode, fault.FaultNameSpace);
        }

        private class Fault
        {
            public VelrivikApiExceptionCode ExceptionCode { get; set; }
            public string Message { get; set; }
            public string FaultCode { get; set; }
            public string FaultNameSpace { get; set; }
        }

        /// <summary>Lets a $type name only types of this library, so an answer cannot make the client build any other type.</summary>
        private class VelrivikTypesOnlyBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = base.BindToType(assemblyName, typeName);
                if (type.Assembly != typeof(VelrivikApi).Assembly)
                    throw new JsonSerializationException($"Type {typeName} is not a VelrivikApi type");
                return type;
            }
        }
    }
}
