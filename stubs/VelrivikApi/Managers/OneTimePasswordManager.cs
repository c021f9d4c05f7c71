// Stand-in for the server API client library's one-time password helper (the library is not in the repo and no
// registry serves it): TOTP (RFC 6238, 30 s, 6 digits, SHA-1, as authenticator apps use) via Otp.NET.
using System;
using OtpNet;
using VelrivikApi.Data;

namespace VelrivikApi.Managers
{
    public static class OneTimePasswordManager
    {
        private const int StepSeconds = 30;
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The current one-time password for a base32 secret (spaces allowed, as apps show it in groups), and the UTC
        /// end of the time step it belongs to.
        /// </summary>
        public static VelrivikGoogleAuthenticatorResult GenerateGoogleAuthenticatorOtp(string secret)
        {
            var totp = new Totp(Base32Encoding.ToBytes(secret.Replace(" ", "")), StepSeconds);
            DateTime now = DateTime.UtcNow;
            long step = (long)(now - UnixEpoch).TotalSeconds / StepSeconds;
            return new VelrivikGoogleAuthenticatorResult
            {
                OneTimePassword = totp.ComputeTotp(now),
                ExpirationTimestamp = UnixEpoch.AddSeconds((step + 1) * StepSeconds)
            };
        }
    }
}
