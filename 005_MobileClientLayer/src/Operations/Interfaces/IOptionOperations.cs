/*
 * Reads options by name; the bool variant takes a default value that is false unless given.
 */
using System.Threading.Tasks;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IOptionOperations
    {
        Task<bool> GetUserOptionBool(string optionName, bool defaultValue = false);
        Task<JalrotorOption> GetOption(string optionName);
    }
}
