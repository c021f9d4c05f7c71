// Stand-in for the server API client library's login-flow model (the library is not in the repo and no registry
// serves it): what a login step asks for and what the app fills in.
using System.Collections.Generic;
using VelrivikApi.Data;
using VelrivikApi.Data.Authentication.Enums;
using VelrivikApi.Managers;

namespace VelrivikApi.Internals.AuthFlow.Data
{
    /// <summary>The ways the next login step can be passed; any one of them will do.</summary>
    public class AuthenticationRequirements
    {
        public List<FillableAuthentication> PossibleRequirements { get; } = new List<FillableAuthentication>();
    }

    /// <summary>One login step: its type, its display name and the fields to fill.</summary>
    public class FillableAuthentication
    {
        public string AuthType { get; set; }
        public string Name { get; set; }
        public List<AuthenticationField> Fields { get; } = new List<AuthenticationField>();
    }

    public class AuthenticationField
    {
        public AuthenticationFieldType FieldType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A new password that must meet the given policy.</summary>
    public class FillableChangePasswordAuthentication : FillableAuthentication
    {
        public VelrivikPolicy Policy { get; }
        public string NewPassword { get; set; }

        public FillableChangePasswordAuthentication(VelrivikPolicy policy)
        {
            Policy = policy;
            AuthType = "PasswordHashAuthConfigurationRequirement";
        }

        public PolicyCheckResult CheckPolicy()
        {
            return new PolicyCheckResult { IsValid = PasswordManager.MeetsPolicy(Policy, NewPassword, null) };
        }
    }

    public class PolicyCheckResult
    {
        public bool IsValid { get; set; }
    }

    /// <summary>Setting up an authenticator app for the user.</summary>
    public class FillableGoogleAuthConfiguration : FillableAuthentication
    {
    }
}

namespace VelrivikApi.Data.Authentication.Enums
{
    public enum AuthenticationFieldType
    {
        Password,
        OTP,
        Pin,
        QrCode,
        UserName,
        User
    }
}
