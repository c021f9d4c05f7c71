/*
 * Carries a password and multi-factor fields for a login, with no logic.
 */
using System.Collections.Generic;
using VelrivikApi.Data;

namespace MobileClientLayer.Session
{
    public class LoginData
    {
        public string Password { get; set; }
        public IReadOnlyCollection<VelrivikMultiFactorAuthenticationField> MultiFactorFields { get; set; }


    }
}
