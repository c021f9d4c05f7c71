/*
 * Holds a single user flag: whether the user is restrictive.
 */
using VelrivikApi;

namespace MobileClientLayer.Data
{
    public class UserInformation
    {

        public bool IsRestrictiveUser { get; set; }
    }
}
