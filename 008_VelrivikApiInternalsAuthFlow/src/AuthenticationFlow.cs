/*
 * Wraps the login for one database and username: the first StartLogin creates an inner flow, and
 * every later call is forwarded to it, so StartLogin must finish before any other member is used.
 */
using VelrivikApi.Internals.AuthFlow.Data;
using System;
using System.Threading.Tasks;

namespace VelrivikApi.Internals.AuthFlow
{
    internal class AuthenticationFlow : IAuthenticationFlow
    {
        private readonly VelrivikApi _velrivikApi;

        public readonly string Username;
        public readonly string Database;
        
        /// <summary>
        /// Null until the first StartLogin completes; the members that read it do not check for
        /// null.
        /// </summary>
        private IAuthenticationFlow _authenticationFlow;

        public bool IsAuthenticated
        {
            get { return _authenticationFlow.IsAuthenticated; }
        }

        internal AuthenticationFlow(VelrivikApi api, string database, string username)
        {
            _velrivikApi = api;
            Database = database;
            Username = username;
        }
        
        public async Task StartLogin()
        {
            if (_authenticationFlow == null)
            {
                AuthenticationFlowNew newAuthFlow = new AuthenticationFlowNew(_velrivikApi, Database, Username);
                await newAuthFlow.StartLogin();
                
                // Assigned only after the inner StartLogin completes, so if that throws, the field
                // stays null and the next StartLogin builds a fresh flow.
                _authenticationFlow = newAuthFlow;
            }
            else
            {
                // Later calls restart login on the existing inner flow rather than creating
                // another.
                await _authenticationFlow.StartLogin();
            }
        }
        
        public AuthenticationRequirements GetNextRequirement()
        {
            return _authenticationFlow.GetNextRequirement();
        }
        
        public Task Authenticate(FillableAuthentication filledAuthentication)
        {
            return _authenticationFlow.Authenticate(filledAuthentication);
        }
        
        public string GetNameOfUser()
        {
            return _authenticationFlow.GetNameOfUser();
        }
    }
}
