/*
 * Combines the MFA, login and certificate callbacks with a notification that the database profile
 * changed.
 */
namespace MobileClientLayer.Callbacks
{
    public interface IOnlineOperationCallback : IMfaCallback, ILoginCallback, ICertificateCallback
    {
        void DbProfileChanged();
    }
}
