/*
 * Base for the online operation groups. It exposes the shared Api, profile and callback of
 * OnlineOperations, and it wraps server calls so that a lost session is renewed through the
 * callback.
 */
using System;
using System.Threading.Tasks;
using AppUtils.Exceptions;
using MobileClientLayer.Callbacks;
using MobileClientLayer.Data;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;

namespace MobileClientLayer.Operations.OnlineOperations
{
    public abstract class OnlineBaseOperations
    {
        public readonly OnlineOperations Operations;

        protected VelrivikApi.VelrivikApi Api => Operations.Api;
        protected UserProfile DbProfile => Operations.DbProfile;
        protected IOnlineOperationCallback Callback => Operations.Callback;

        protected OnlineBaseOperations(OnlineOperations operations)
        {
            this.Operations = operations;
        }

        /// <summary>
        /// Requests a login first if the session is NotLoggedIn, then calls apiAction. On a
        /// LoginTimeout or user-locked fault it asks the callback whether to reconnect, logs in
        /// again and runs apiAction once more. A refusal throws MtoException with AccessDenied. Any
        /// other exception is rethrown with throw, which keeps its stack. The loop has no attempt
        /// limit and repeats as long as the callback agrees.
        /// </summary>
        protected async Task<T> AuthenticatedVelrivikApiAction<T>(Func<Task<T>> apiAction)
        {
            if (Api.SessionState == VelrivikSessionState.NotLoggedIn)
            {
                await Callback.RequestOnlineLogin();
            }
            while (true)
            {
                try
                {
                    return await apiAction();
                }
                catch (Exception ex)
                {
                    if (IsSessionTimeout(ex))
                    {
                        var canReconnect = await Callback.ShouldReconnectAfterSessionExpired();
                        if (!canReconnect)
                            throw new MtoException("Login canceled after session expired", VelrivikApiExceptionCode.AccessDenied);

                        await Callback.RequestOnlineLogin();
                        continue;
                    }

                    if (IsAuthenticationException(ex))
                    {
                        var canReconnect = await Callback.ShouldReconnectAfterCredentialsBecameInvalid();
                        if (!canReconnect)
                            throw new MtoException("Login canceled after credentials became invalid", VelrivikApiExceptionCode.AccessDenied);

                        await Callback.RequestOnlineLogin();
                        continue;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Only a VelrivikServiceException with the code LoginTimeout counts, and every other
        /// exception type returns false.
        /// </summary>
        public bool IsSessionTimeout(Exception ex)
        {
            if (ex is VelrivikServiceException velrivikServiceException)
                return velrivikServiceException.ExceptionCode == VelrivikApiExceptionCode.LoginTimeout;
            return false;
        }

        /// <summary>
        /// Matches the fault code string exactly, so only the user-locked fault counts as invalid
        /// credentials.
        /// </summary>
        public bool IsAuthenticationException(Exception ex)
        {
            if (ex is VelrivikServiceException velrivikServiceException)
                return velrivikServiceException.FaultCode == "VelrivikFaultCodeUserIsLocked";
            return false;
        }
    }
}
