/*
 * Reads user options, each call running on the thread pool with its own short-lived UserDataAccess
 * whose OptionManager does the lookup.
 */
using MobileClientLayer.Operations.Interfaces;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineOptionOperations : OfflineBaseOperations, IOptionOperations
    {
        public OfflineOptionOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<bool> GetUserOptionBool(string optionName, bool defaultValue = false)
        {
            Task<bool> result = Task.Run(() => 
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // defaultValue is passed through unchanged; this method adds no fallback of
                    // its own.
                    return userDataAccess.OptionManager.GetUserOptionBool(optionName, defaultValue);
                }
            });

            return result;
        }

        public Task<JalrotorOption> GetOption(string optionName)
        {
            Task<JalrotorOption> result = Task.Run(() => 
            {
                using (MobileClientLayer.Session.UserDataAccess userDataAccess = UserDataAccess)
                {
                    // The manager's result is returned as is, so a missing option yields whatever
                    // GetOption returns.
                    return userDataAccess.OptionManager.GetOption(optionName);
                }
            });

            return result;
        }
    }
}
