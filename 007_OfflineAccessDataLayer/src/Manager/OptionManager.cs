/*
 * Reads option records by name through the data repository, either as the raw option or as a
 * boolean value.
 */
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.UserContext;

namespace OfflineAccessDataLayer.Manager
{
    public class OptionManager : BaseManager
    {
        public OptionManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        {
        }

        public bool GetUserOptionBool(string optionName, bool defaultValue = false)
        {
            var optionEntry = DataRepository.GetFirstOrDefault<JalrotorOption>(x => x.Name == optionName);
            // A missing option and an option of a non-boolean subtype both return defaultValue, so
            // callers cannot tell the two apart.
            if (!(optionEntry is JalrotorOptionBoolean option))
                return defaultValue;

            return option.ValueBoolean;
        }

        public JalrotorOption GetOption(string optionName)
        {
            return DataRepository.GetFirstOrDefault<JalrotorOption>(x => x.Name == optionName);
        }
    }
}
