using Newtonsoft.Json;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;

namespace MobileApp.Utils
{
    /// <summary>
    /// Globale und flüchtige Einstellungen, die auf dem Gerät in einem shared-Container gespeichert werden, um z.B.
    /// im IntuneAgent auch drauf Zugriff zu haben
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// App-Group ID vom PasswordSafe in Apple
        /// </summary>
        private const string APP_GROUP = "group.de.fenrano.MobileApp";
        /// <summary>
        /// Per-profile key template; the profile id fills the placeholder, so each profile keeps
        /// its own open-tabs entry.
        /// </summary>
        private const string LastTabsSettingsName = "OpenedTabs_{0}";

        /// <summary>
        /// Every property reads and writes through this store with APP_GROUP, so values land in the
        /// shared container that companion extensions read as well.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;

        /// <summary>
        /// Serieliertes Objekt mit den Datenbank-Konfigurationen; kann NULL sein. DeSerieliert muss List(UserProfile) sein
        /// </summary>
        public static List<UserProfile> DatabaseProfiles
        {
            get
            {
                // A missing key yields an empty string, which is mapped to an empty list below, so
                // callers never see null from an unset value.
                var jsonString = Settings.GetValueOrDefault("DatabaseProfiles", "", APP_GROUP);
                if (string.IsNullOrWhiteSpace(jsonString))
                    return new List<UserProfile>();
                // The stored JSON string "null" would deserialize to null here, so callers cannot
                // count on a non-null list in that case.
                return JsonConvert.DeserializeObject<List<UserProfile>>(jsonString);
            }
            set
            {
                // Assigning null stores "null", which the getter then returns as null rather than
                // as an empty list.
                Settings.AddOrUpdateValue("DatabaseProfiles", JsonConvert.SerializeObject(value), APP_GROUP);
            }
        }

        /// <summary>
        /// Guid, zuletzt eigeloggt
        /// </summary>
        public static Guid LastDatabaseProfile
        {
            // Guid.Empty means no profile has been logged in yet.
            get => Settings.GetValueOrDefault("LastDatabaseProfile", Guid.Empty, APP_GROUP);
            set => Settings.AddOrUpdateValue("LastDatabaseProfile", value, APP_GROUP);
        }

        /// <summary>
        /// Should the app statics logging be enabled
        /// </summary>
        public static bool LoggingEnabled
        {
            get => Settings.GetValueOrDefault("LoggingEnabled", false, APP_GROUP);
            set => Settings.AddOrUpdateValue("LoggingEnabled", value, APP_GROUP);
        }

        /// <summary>
        /// Automatischer LogOut nach X Minuten
        /// </summary>
        public static int LogoutMinutes
        {
            // Defaults to one minute when never set.
            get => Settings.GetValueOrDefault("LogoutMinutes", 1, APP_GROUP);
            set => Settings.AddOrUpdateValue("LogoutMinutes", value, APP_GROUP);
        }
        
        /// <summary>
        /// AppGroupFilePath
        /// </summary>
        public static string AppGroupFilePath
        {
            get => Settings.GetValueOrDefault("AppGroupFilePath", "", APP_GROUP);
            set => Settings.AddOrUpdateValue("AppGroupFilePath", value, APP_GROUP);
        }

        public static bool DeveloperModeActive
        {
            get => Settings.GetValueOrDefault("DeveloperModeActive", false, APP_GROUP);
            set => Settings.AddOrUpdateValue("DeveloperModeActive", value, APP_GROUP);
        }

        /// <summary>
        /// Synchronisationsversuche zum Server, wenn die Offline-Datenbank keine Daten mehr hat
        /// </summary>
        public static AutomaticSyncMode SyncMode
        {
            // The enum is stored as its int value; renumbering AutomaticSyncMode members would
            // change how stored settings are read back.
            get => (AutomaticSyncMode)Settings.GetValueOrDefault("SyncMode", (int)AutomaticSyncMode.EveryConnection, APP_GROUP);
            set => Settings.AddOrUpdateValue("SyncMode", (int)value, APP_GROUP);
        }

        /// <summary>
        /// Maximale Anzahl von Sets in der Datenlistenansicht
        /// </summary>
        public static int MaxDataDisplayCount
        {
            get => Settings.GetValueOrDefault("MaxDataDisplayCount", 100, APP_GROUP);
            set => Settings.AddOrUpdateValue("MaxDataDisplayCount", value, APP_GROUP);
        }

        /// <summary>
        /// Accepted version of privacy policy
        /// </summary>
        public static int AcceptedPrivacyPolicyVersion
        {
            // -1 means no version was ever accepted, so any policy version of 0 or higher is
            // newer.
            get => Settings.GetValueOrDefault("AcceptedPrivacyPolicyVersion", -1, APP_GROUP);
            set => Settings.AddOrUpdateValue("AcceptedPrivacyPolicyVersion", value, APP_GROUP);
        }

        /// <summary>
        /// List of blacklisted apps for the accessibility service under Android
        /// </summary>
        public static List<string> BlacklistedAppsForAccessibilityService
        {
            get
            {
                var jsonString = Settings.GetValueOrDefault("BlacklistedAppsForAccessibilityService", "", APP_GROUP);
                if(string.IsNullOrWhiteSpace(jsonString))
                    return new List<string>();
                // Same empty and null handling as DatabaseProfiles.
                return JsonConvert.DeserializeObject<List<string>>(jsonString);
            }
            set => Settings.AddOrUpdateValue("BlacklistedAppsForAccessibilityService", JsonConvert.SerializeObject(value), APP_GROUP);
        }

        /// <summary>
        /// Screenshots under Android
        /// </summary>
        public static bool AllowScreenshots
        {
            get => Settings.GetValueOrDefault("AllowScreenshots", false, APP_GROUP);
            set => Settings.AddOrUpdateValue("AllowScreenshots", value, APP_GROUP);
        }

        /// <summary>
        /// Accessibility service disclosure version
        /// </summary>
        private static int AccessibilityServiceDisclosureVersion = 1;

        /// <summary>
        /// Has the user accepted the accessibility service disclosure
        /// </summary>
        public static bool HasAcceptedAccessibilityDisclosureOnce
        {
            // The key carries the disclosure version, so raising
            // AccessibilityServiceDisclosureVersion makes earlier acceptances read as false.
            get => Settings.GetValueOrDefault(GetAccessibilityDisclosureKey(), false, APP_GROUP);
            set => Settings.AddOrUpdateValue(GetAccessibilityDisclosureKey(), value, APP_GROUP);
        }

        public static void SetTabSettingsForProfile(string profileId, string tabsString)
        {
            // Stored unparsed; the caller owns the tab string format.
            Settings.AddOrUpdateValue(string.Format(LastTabsSettingsName, profileId), tabsString, APP_GROUP);

        }

        public static string GetTabSettingsForProfile(string profileId)
        {
            // Returns an empty string when the profile has no saved tabs.
            return Settings.GetValueOrDefault(string.Format(LastTabsSettingsName, profileId), "", APP_GROUP);
        }

        #region Private Methods

        private static string GetAccessibilityDisclosureKey()
        {
            // Example: version 1 gives the key "HasAcceptedAccessibilityDisclosureOnce_1".
            return $"{nameof(HasAcceptedAccessibilityDisclosureOnce)}_{AccessibilityServiceDisclosureVersion}";
        }

        #endregion
    }
}
