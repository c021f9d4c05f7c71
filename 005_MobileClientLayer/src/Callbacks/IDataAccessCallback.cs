/*
 * Gathers every callback interface the data layer uses into one host-implemented contract, plus a
 * profile-event toggle, a task-manager callback and a settable password.
 */
namespace MobileClientLayer.Callbacks
{
    public interface IDataAccessCallback : IOnlineOperationCallback, IMfaCallback, ILoginCallback, ICertificateCallback, IOfflineOperationCallback, IHandleExceptionCallback, ISyncCallback, IMessageCallback, ILogCallback
    {
        void SetIgnoreDbProfileChangedEvent(bool newValue);
        TaskScheduling.ITaskManagerCallback TaskManagerCallback { get; }
        string UsedPassword { get; set; }
    }
}
