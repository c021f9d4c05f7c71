/*
 * Handles the online login lifecycle against the Velrivik server. Constructing this class creates
 * the VelrivikApi client and stores it on the shared OnlineOperations, which every other online
 * group reads through Api. EnsureLoggedIn asks the callback for a login when the session is not
 * logged in. It then runs a forced password change if the server requires one.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AppUtils.Exceptions;
using AppUtils.Helper;
using MobileClientLayer.Data;
using MobileClientLayer.Helper.Mapper;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using VelrivikApi.Internals.AuthFlow;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public class OnlineAuthOperations : OnlineBaseOperations
    {
        /// <summary>
        /// Reads DbProfile and installs CreateHttpMessageHandler, so OnlineOperations sets
        /// DbProfile and Callback before it constructs this class.
        /// </summary>
        public OnlineAuthOperations(OnlineOperations operations) : base(operations)
        {
            string connectionUrl = VelrivikConnectionHelper.GetConnectionUrl(Operations.DbProfile.ServerAddress);
            var options = new VelrivikApiOptions
            {
                HttpMessageHandlerFactoryCallback = operations.CreateHttpMessageHandler,
                ClientName = AppData.DeviceTypeString,
                ClientVersion = AppData.AppVersion
            };
            this.Operations.Api = new VelrivikApi.VelrivikApi(connectionUrl, options);
        }

        public IAuthenticationFlow StartNewAuthentication()
        {
            // Starts a fresh authentication flow for the profile's database and user name, and
            // returns the flow to the caller to drive.
            return Operations.Api.AuthenticationManagerV2.StartNewAuthentication(Operations.DbProfile.DatabaseName, Operations.DbProfile.UserName);
        }

        public bool IsRealtimeConnected()
        {
            return Api.AuthenticationManagerV2.IsRealtimeConnected();
        }

        public async Task<int> GetEncryptionVersion()
        {
            // Wrapped so that an expired session or a locked-user fault leads to a new login and a
            // retry of the call.
            return await AuthenticatedVelrivikApiAction(async () =>
            {
                return await Api.GetEncryptionVersion();
            });
        }

        public async Task EnsureLoggedIn()
        {
            // Any state other than LoggedIn leads to a login request, followed by the
            // password-change check.
            if (Api.SessionState == VelrivikSessionState.LoggedIn)
                return;

            await Callback.RequestOnlineLogin();
            await LoginSuccessful();
        }

        public async Task Logout()
        {
            await Api.AuthenticationManagerV2.Logout();
        }

        /// <summary>
        /// Returns at once unless the server says a password change is needed. Otherwise it keeps
        /// asking the callback for the old and new passwords until the change call succeeds. Any
        /// exception from that call is caught and the user is asked again. A null answer ends the
        /// loop with MtoException AccessDenied.
        /// </summary>
        private async Task LoginSuccessful()
        {
            bool userNeedsToChangePassword = await Api.OrganisationUnitManager.DoesCurrentUserNeedToChangePassword();
            if (!userNeedsToChangePassword)
                return;

            // The policy and the change reasons are fetched once and given to every prompt, so
            // they are not refreshed between attempts.
            var userPasswordPolicy = await Api.PolicyManager.GetCategoryPolicy(VelrivikPolicyCategory.OrganisationUnitUser);
            var userHasToChangePasswordOnNextLogin = Api.CurrentUser.HasToChangePasswordOnNextLogin;
            var lastPasswordChange = Api.CurrentUser.LastPasswordChangeUtc;

            while (true)
            {
                var r = await this.Operations.Callback.RequestNewUserPassword(userPasswordPolicy, userHasToChangePasswordOnNextLogin, lastPasswordChange);
                if (r == null)
                    throw new MtoException("User Password Change aborted", VelrivikApiExceptionCode.AccessDenied);

                try
                {
                    await Api.OrganisationUnitManager.ChangeCurrentOrganisationUnitUserPassword(r.OldPassword, r.NewPassword);
                    break;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
    }
}
