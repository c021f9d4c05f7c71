/*
 * Asks the host, each time asynchronously as a bool, whether to log in or reconnect, requests a
 * new password under a policy, and supplies the last valid online password, which FullSyncTask
 * reads.
 */
using System.Threading.Tasks;
using MobileClientLayer.Data;
using VelrivikApi.Data;

namespace MobileClientLayer.Callbacks
{
    public interface ILoginCallback
    {
        Task<bool> RequestOnlineLogin();
        Task<bool> ShouldReconnectAfterSessionExpired();
        Task<bool> ShouldReconnectAfterCredentialsBecameInvalid();
        Task<ChangeUserPasswordResult> RequestNewUserPassword(VelrivikPolicy policy, bool userHasToChangePasswordOnNextLogin, System.DateTime userLastPasswordChange);

        string GetLastValidOnlinePassword();
    }
}
