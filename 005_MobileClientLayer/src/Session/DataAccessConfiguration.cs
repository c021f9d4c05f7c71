/*
 * Holds DataAccess settings: only the ImagePath field, with no logic.
 */
namespace MobileClientLayer.Session
{
    public class DataAccessConfiguration
    {
        public string ImagePath;
    }
}
