using Microsoft.EntityFrameworkCore;

namespace OfflineAccessDataLayer.Database.Context
{
    /// <summary>Makes the database contexts of one database file.</summary>
    public interface IGenericContextProvider
    {
        /// <summary>A new context; forceMigration migrates the database even when the file exists.</summary>
        DbContext CreateGenericDatabaseContext(bool forceMigration);
    }

    /// <summary>
    /// The platform the app runs on (Android, Ios; iOS is the app's name for Ios), and the kinds of client the
    /// client layer tells apart.
    /// </summary>
    public enum DeviceType
    {
        Android,
        Ios,
        Windows,
        PhoneApp,
        MobileHandheldApp,

        iOS = Ios
    }

    /// <summary>Which database a factory opens: the user's database file, or the test database (TestDatabasePath).</summary>
    public enum ContextType
    {
        Production,
        Test,

        Sqlite = Production
    }
}
