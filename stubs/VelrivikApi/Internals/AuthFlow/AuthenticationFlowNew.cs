// Stand-in for the server API client library's login flow (the library is not in the repo and no registry serves
// it). 008's AuthenticationFlow wraps AuthenticationFlowNew. The steps and their routes are in PROTOCOL.md.
using System;
using System.Linq;
using System.Threading.Tasks;
using VelrivikApi.Data.Authentication.Enums;
using VelrivikApi.Internals.AuthFlow.Data;

namespace VelrivikApi.Internals.AuthFlow
{
    public interface IAuthenticationFlow
    {
        bool IsAuthenticated { get; }
        Task StartLogin();
        AuthenticationRequirements GetNextRequirement();
        Task Authenticate(FillableAuthentication filledAuthentication);
        string GetNameOfUser();
    }

    /// <summary>
    /// Login as a row of requirements: first the password (sent with database and user name), then whatever the
    /// server asks next (a one-time password where the user has a TOTP secret), until the server hands out a session.
    /// </summary>
    public class AuthenticationFlowNew : IAuthenticationFlow
    {
        internal const string PasswordAuthType = "PasswordHashCredentialRequirement";
        internal const string GoogleAuthenticatorAuthType = "GoogleAuthCredentialRequirement";

        private readonly VelrivikApi _api;
        private readonly string _database;
        private readonly string _username;
        private string _password;
        private Guid? _loginId;
        private FillableAuthentication _nextRequirement;

        public bool IsAuthenticated { get; private set; }

        public AuthenticationFlowNew(VelrivikApi api, string database, string username)
        {
            _api = api;
            _database = database;
            _username = username;
        }

        public Task StartLogin()
        {
            IsAuthenticated = false;
            _password = null;
            _loginId = null;
            _nextRequirement = Requirement(PasswordAuthType);
            return Task.CompletedTask;
        }

        /// <summary>Null once the login is done.</summary>
        public AuthenticationRequirements GetNextRequirement()
        {
            return _nextRequirement == null ? null : new AuthenticationRequirements { PossibleRequirements = { _nextRequirement } };
        }

        public async Task Authenticate(FillableAuthentication filledAuthentication)
        {
            LoginAnswer answer;
            switch (filledAuthentication.AuthType)
            {
                case PasswordAuthType:
                    _password = FieldValue(filledAuthentication, AuthenticationFieldType.Password);
                    answer = await _api.Post<LoginAnswer>("auth/login", new
                    {
                        Database = _database,
                        UserName = _username,
                        Password = _password,
                        _api.Options.ClientName,
                        ClientVersion = _api.Options.ClientVersion?.ToString()
                    });
                    break;
                case GoogleAuthenticatorAuthType:
                    answer = await _api.Post<LoginAnswer>("auth/otp", new { LoginId = _loginId, Otp = FieldValue(filledAuthentication, AuthenticationFieldType.OTP) });
                    break;
                default:
                    throw new NotSupportedException($"Authentication type {filledAuthentication.AuthType} is not supported");
            }

            _loginId = answer.LoginId;
            if (answer.SessionToken == null)
            {
                _nextRequirement = Requirement(answer.NextRequirement);
                return;
            }
            await _api.StartSession(answer.SessionToken, _password);
            _nextRequirement = null;
            IsAuthenticated = true;
        }

        /// <summary>The user's full name once logged in, the user name before.</summary>
        public string GetNameOfUser()
        {
            var user = _api.CurrentUser;
            return IsAuthenticated && user != null ? $"{user.FirstName} {user.LastName}".Trim() : _username;
        }

        private static FillableAuthentication Requirement(string authType)
        {
            var requirement = new FillableAuthentication { AuthType = authType, Name = authType };
            requirement.Fields.Add(new AuthenticationField
            {
                FieldType = authType == GoogleAuthenticatorAuthType ? AuthenticationFieldType.OTP : AuthenticationFieldType.Password
            });
            return requirement;
        }

        private static string FieldValue(FillableAuthentication authentication, AuthenticationFieldType fieldType)
        {
            return authentication.Fields.First(f => f.FieldType == fieldType).Value;
        }

        private class LoginAnswer
        {
            public string SessionToken { get; set; }
            public Guid? LoginId { get; set; }
            public string NextRequirement { get; set; }
        }
    }
}
