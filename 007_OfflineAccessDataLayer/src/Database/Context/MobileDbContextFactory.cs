/*
 * Singleton factory for per-user database providers, plus the configuration it shares with the
 * global factory. Initialize stores a DbContextConfig in Instance. GetDbPath turns a database hash
 * into a file path for the current device type. Create wraps a path in a MobileDbContextProvider,
 * using the configured test path instead when ContextType is Test.
 */
using System;
using System.IO;

namespace OfflineAccessDataLayer.Database.Context
{
    public class MobileDbContextFactory
    {
        public static MobileDbContextFactory Instance;

        public DbContextConfig Config;

        private MobileDbContextFactory(DbContextConfig config)
        {
            Config = config;
        }

        public static void Initialize(DbContextConfig config)
        {
            Instance = new MobileDbContextFactory(config);
        }

        /// <summary>
        /// The hash becomes the file name as it is: on iOS, group path /group and hash abc give
        /// /group/abc, while on Android iosGroupFilePath is not read at all.
        /// </summary>
        public string GetDbPath(string dbHash, string iosGroupFilePath)
        {
            string path;
            switch (Config.DeviceType)
            {
                case DeviceType.Android:
                    path = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
#pragma warning disable CA1416
                        dbHash);
#pragma warning restore CA1416
                    break;
                case DeviceType.Ios:
                    path = Path.Combine(iosGroupFilePath, dbHash);
                    break;
                default:
                    throw new NotImplementedException("Platform not supported");
            }

            return path;
        }

        public IGenericContextProvider Create(string databasePath)
        {
            // The native iOS SQLite-Library didn't provide the ROUND feature.
            // So we have to switch to the Xamarin provided SQLite-Library.
            // Warning: Android doesn't has this feature. So this is a platform specific feature and is source of error and crashes.
            if (Config.DeviceType == DeviceType.Ios)
            {
                SQLitePCL.Batteries_V2.Init();
            }

            RemoteConsoleClient.RemoteConsole.Log($"Db-Path: {databasePath}");
            IGenericContextProvider mobileDbContextProvider;
            // In Test mode the databasePath argument is only logged, and the provider opens
            // Config.TestDatabasePath instead.
            switch (Config.ContextType)
            {
                case ContextType.Production:
                    mobileDbContextProvider =
                        new UserDatabase.MobileDbContextProvider(databasePath);
                    break;
                case ContextType.Test:
                    mobileDbContextProvider =
                        new UserDatabase.MobileDbContextProvider(Config.TestDatabasePath);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return mobileDbContextProvider;
        }
    }


    /// <summary>
    /// Plain settings shared by both factories: TestDatabasePath is read only for ContextType.Test,
    /// and AppGroupFilePath only by the global factory on iOS.
    /// </summary>
    public class DbContextConfig
    {
        public DeviceType DeviceType;
        public ContextType ContextType;
        public string TestDatabasePath;
        public string AppGroupFilePath;
    }
}
