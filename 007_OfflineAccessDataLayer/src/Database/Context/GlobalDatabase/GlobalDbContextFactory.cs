/*
 * Singleton factory that fixes the global database file location once and hands out context
 * providers for it. Initialize must run before Instance is used. The constructor picks a folder by
 * device type (the documents folder on Android, the configured app group path on iOS) and appends
 * a fixed file name. Create then passes that path to a new GlobalDbContextProvider.
 */
using System;
using System.IO;

namespace OfflineAccessDataLayer.Database.Context.GlobalDatabase
{
    public class GlobalDbContextFactory
    {
        public static GlobalDbContextFactory Instance;

        private readonly DbContextConfig Config;

        public DeviceType DeviceIdentifier { get => Config.DeviceType; private set { } }

        private readonly string _globalDbPath;

        private GlobalDbContextFactory(DbContextConfig config)
        {
            Config = config;

            #region Get the Global database path for the current platform

            // This creates a path to a SQLite database file.
            var globalDbPath = "";
            switch (Config.DeviceType)
            {
                case DeviceType.Android:
                    globalDbPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    break;
                case DeviceType.Ios:
                    globalDbPath = config.AppGroupFilePath;
                    break;
                default:
                    // Any device type other than Android or iOS ends up here, so Initialize throws
                    // for it.
                    throw new NotImplementedException("Platform not supported");
            }

            const string globalDbFileName = "globaldataefcore3.db";

            _globalDbPath = Path.Combine(globalDbPath, globalDbFileName);

            #endregion
        }

        public static void Initialize(DbContextConfig config)
        {
            Instance = new GlobalDbContextFactory(config);
        }

        public IGenericContextProvider Create()
        {
            if (Config.DeviceType == DeviceType.Ios)
            {
                // The bundled SQLite library is initialised on iOS before each provider is
                // created; Android skips this step.
                SQLitePCL.Batteries_V2.Init();
            }

            return new GlobalDbContextProvider(_globalDbPath);
        }
    }
}
