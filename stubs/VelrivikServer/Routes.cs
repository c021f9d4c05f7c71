// Stand-in for the app's server: the routes of ../VelrivikApi/PROTOCOL.md, each computed from the ServerState.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MtoEncryptionLibV2.MtoEncryption;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtpNet;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;

namespace VelrivikServer
{
    internal static class Routes
    {
        private const string GoogleAuthenticator = "GoogleAuthCredentialRequirement";

        public static void Map(ServerHost host, WebApplication app)
        {
            ServerState state = host.State;
            JsonSerializer serializer = JsonSerializer.Create(ServerHost.JsonSettings);
            void Post(string route, bool needsSession, Func<JObject, Session, object> handler) =>
                app.MapPost("/api/" + route, (HttpContext http) => host.Handle(http, needsSession, handler));

            Post("databases", false, (r, _) => state.Databases.Where(d => d.Active).Select(d => d.Name).ToList());
            Post("auth/login", false, (r, _) => Login(host, r));
            Post("auth/otp", false, (r, _) => Otp(host, r));
            Post("auth/logout", true, (r, s) =>
            {
                state.Sessions.Remove(s.Token);
                return new { };
            });
            Post("user/current", true, (r, s) => s.User.Dto);
            Post("user/privatekey", true, (r, s) => new
            {
                EncryptedPrivateKey = s.Db.SelfRight(s.User).RightKey,
                // The roles of the user's groups are the roles whose private keys the user holds.
                RoleKeys = s.Db.Groups.Where(g => g.Members.Contains(s.User.Id))
                    .ToDictionary(g => g.Role.Id, g => MtoEncryption.EncryptWithPublicKey(s.User.Dto.PublicKey, g.RolePrivateKey))
            });
            Post("user/needspasswordchange", true, (r, s) => s.User.Dto.HasToChangePasswordOnNextLogin);
            Post("user/changepassword", true, (r, s) => ChangePassword(s, (string)r["OldPassword"], (string)r["NewPassword"]));
            Post("database/encryptionversion", true, (r, s) => s.Db.EncryptionVersion);
            Post("option/user", true, (r, s) => s.Db.Options.FirstOrDefault(o => o.Name == (string)r["Name"]));
            Post("policy/category", true, (r, s) => s.Db.Policies.TryGetValue((string)r["Category"] ?? "", out VelrivikPolicy p) ? p : null);
            Post("databinding/bydata", true, (r, s) =>
            {
                Guid dataId = (Guid)r["DataId"];
                string parentType = (string)r["ParentType"];
                return s.Db.Readable(s.User).Contains(dataId)
                    ? s.Db.Bindings.Where(b => b.DataId == dataId && (parentType == null || b.ParentDataType.ToString() == parentType)).ToList()
                    : new List<VelrivikDataBinding>();
            });
            Post("dataimage/list", true, (r, s) => s.Db.DataImages.Values.ToList());
            Post("dataimage/icon", true, (r, s) => s.Db.ImageBytes.TryGetValue((Guid)r["Id"], out var bytes) ? bytes.Icon : null);
            Post("dataimage/logo", true, (r, s) => s.Db.ImageBytes.TryGetValue((Guid)r["Id"], out var bytes) ? bytes.Logo : null);
            Post("pendingright/resolve", true, (r, s) =>
            {
                Sync.ResolvePendingRights(s, (Guid)r["DataId"]);
                return new { };
            });
            Post("sync/changes", true, (r, s) => Sync.Changes(host.Settings, s,
                r["AllClientKeys"]?.ToObject<List<VelrivikKey>>(serializer), r["RequiredResyncKeys"]?.ToObject<List<VelrivikKey>>(serializer)));
            Post("sync/nextchanges", true, (r, s) => Sync.NextPage(s, (Guid)r["ChangesId"]));
            Post("sync/toserver", true, (r, s) => Sync.ToServer(s, r.ToObject<VelrivikSyncToServerArgs>(serializer)));
            Post("sync/migratedkeys", true, (r, s) => Sync.MigratedKeys(host.Settings, s, r.ToObject<VelrivikGetMigratedKeysArgs>(serializer)));
            Post("sync/nextmigratedkeys", true, (r, s) => Sync.NextPage(s, (Guid)r["MigratedKeysId"]));
        }

        /// <summary>
        /// The password step: the session, or for a user with a TOTP secret the next requirement. Each wrong password
        /// counts; MaxLoginTries of them lock the user for LockTime.
        /// </summary>
        private static object Login(ServerHost host, JObject r)
        {
            Db db = host.State.Databases.FirstOrDefault(d => d.Active && d.Name == (string)r["Database"]);
            UserRow user = db?.Users.FirstOrDefault(u => string.Equals(u.Dto.UserName, (string)r["UserName"], StringComparison.OrdinalIgnoreCase));
            if (user == null)
                throw new Fault(VelrivikApiExceptionCode.InvalidLogin, "Unknown database or user");
            DateTime now = DateTime.UtcNow;
            if (user.LockedUntilUtc <= now)
            {
                user.LockedUntilUtc = null;
                user.FailedLogins = 0;
            }
            if (user.LockedUntilUtc == null && user.Password != (string)r["Password"] && ++user.FailedLogins >= host.Settings.MaxLoginTries)
                user.LockedUntilUtc = now + host.Settings.LockTime;
            if (user.LockedUntilUtc != null)
                throw new Fault(VelrivikApiExceptionCode.InvalidLogin, "The user is locked", "VelrivikFaultCodeUserIsLocked",
                    JsonConvert.SerializeObject(new { LockedUntilUtc = user.LockedUntilUtc.Value, LoginTry = user.FailedLogins }));
            if (user.Password != (string)r["Password"])
                throw new Fault(VelrivikApiExceptionCode.WrongPassword, "Wrong password");

            user.FailedLogins = 0;
            if (user.TotpSecret == null)
                return Answer(NewSession(host.State, db, user), null, null);
            Guid loginId = Guid.NewGuid();
            host.State.PendingLogins[loginId] = new PendingLogin { Db = db, User = user, ExpiresUtc = now.AddMinutes(5) };
            return Answer(null, loginId, GoogleAuthenticator);
        }

        /// <summary>The TOTP step: RFC 6238 (30 s, 6 digits, SHA-1), the current step or the one before.</summary>
        private static object Otp(ServerHost host, JObject r)
        {
            Guid loginId = (Guid?)r["LoginId"] ?? Guid.Empty;
            if (!host.State.PendingLogins.TryGetValue(loginId, out PendingLogin login) || login.ExpiresUtc < DateTime.UtcNow)
                throw new Fault(VelrivikApiExceptionCode.InvalidLogin, "Unknown login");
            var totp = new Totp(Base32Encoding.ToBytes(login.User.TotpSecret.Replace(" ", "")), 30);
            if (!totp.VerifyTotp((string)r["Otp"] ?? "", out _, new VerificationWindow(previous: 1, future: 0)))
                throw new Fault(VelrivikApiExceptionCode.InvalidLogin, "Wrong one-time password");
            host.State.PendingLogins.Remove(loginId);
            return Answer(NewSession(host.State, login.Db, login.User), null, null);
        }

        private static object Answer(string sessionToken, Guid? loginId, string nextRequirement) =>
            new { SessionToken = sessionToken, LoginId = loginId, NextRequirement = nextRequirement };

        private static string NewSession(ServerState state, Db db, UserRow user)
        {
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            state.Sessions[token] = new Session { Token = token, Db = db, User = user, LastUseUtc = DateTime.UtcNow };
            return token;
        }

        /// <summary>Checks the old password and stores the user's private key under the new one.</summary>
        private static object ChangePassword(Session s, string oldPassword, string newPassword)
        {
            if (s.User.Password != oldPassword)
                throw new Fault(VelrivikApiExceptionCode.WrongPassword, "Wrong password");
            DateTime now = DateTime.UtcNow;
            s.User.Password = newPassword;
            VelrivikDataRight selfRight = s.Db.SelfRight(s.User);
            selfRight.RightKey = MtoEncryption.EncryptWithPassword(Encoding.UTF8.GetBytes(newPassword), s.User.PrivateKey);
            selfRight.TimeStampUtc = now;
            s.User.Dto.HasToChangePasswordOnNextLogin = false;
            s.User.Dto.LastPasswordChangeUtc = now;
            s.User.Dto.TimeStampUtc = now;
            return new { };
        }
    }
}
