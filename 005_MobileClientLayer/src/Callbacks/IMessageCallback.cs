/*
 * Shows messages identified by resource name; the yes/no variant returns the answer.
 */
using System.Threading.Tasks;

namespace MobileClientLayer.Callbacks
{
    public interface IMessageCallback
    {
        Task ShowMessage(string resourceName);
        Task<bool> ShowYesNoMessage(string resourceName);
    }
}
