// Stand-in for the server API client library's authentication manager (the library is not in the repo and no
// registry serves it): hands out login flows, and logs out.
using System.Threading.Tasks;
using VelrivikApi.Internals.AuthFlow;

namespace VelrivikApi.Managers
{
    public class AuthenticationManagerV2
    {
        private readonly VelrivikApi _api;

        internal AuthenticationManagerV2(VelrivikApi api)
        {
            _api = api;
        }

        public IAuthenticationFlow StartNewAuthentication(string database, string username)
        {
            return new AuthenticationFlow(_api, database, username);
        }

        /// <summary>This stand-in opens no realtime channel.</summary>
        public bool IsRealtimeConnected()
        {
            return false;
        }

        /// <summary>Ends the session on the server, and on the client even where the server call fails.</summary>
        public async Task Logout()
        {
            try
            {
                if (_api.SessionState == VelrivikSessionState.LoggedIn)
                    await _api.Post<object>("auth/logout", new { });
            }
            finally
            {
                _api.EndSession();
            }
        }
    }
}
