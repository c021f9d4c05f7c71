/*
 * Reports a changed offline password and asks for the offline database password, passing a
 * counter.
 */
using System.Threading.Tasks;

namespace MobileClientLayer.Callbacks
{
    public interface IOfflineOperationCallback
    {
        void OfflinePwChanged(string offlinePw);
        Task<string> RequestOfflineDatabasePassword(int counter);
    }
}
