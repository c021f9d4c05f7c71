/*
 * Labels progress steps with numeric codes grouped by area. Active Directory codes lie in the
 * 10000s, data tags in the 20000s and the web viewer in the 30000s, and so on up to password
 * deletion at 70000. A code's area can be read from its ten-thousands digit.
 */
namespace AlleRo {
	public enum JalrotorProgressCode {
		/// <summary>
		/// Zero is the default for an unset code and lies outside every area block.
		/// </summary>
		Undifined = 0,

		// ActiveDirectory
		ActiveDirectoryLoadingProfile = 10000,
		ActiveDirectorySavingProfileConfig = 10001,
		ActiveDirectoryGeneratingSummary = 10002,
		ActiveDirectoryLoadingImportData = 10003,
		ActiveDirectoryLoadingSyncData = 10004,
		ActiveDirectoryLoadingSummaryData = 10005,
		ActiveDirectoryChangeData = 10006,
		ActiveDirectoryAddJalrotorGroup = 10007,
		ActiveDirectoryAddJalrotorUser = 10008,
		ActiveDirectoryAddJalrotorRole = 10009,
		ActiveDirectoryUpdateJalrotorGroup = 10010,
		ActiveDirectoryUpdateJalrotorUser = 10011,
		ActiveDirectoryUpdateJalrotorRole = 10012,
		ActiveDirectoryRemoveJalrotorGroup = 10013,
		ActiveDirectoryRemoveJalrotorUser = 10014,
		ActiveDirectoryRemoveJalrotorRole = 10015,
		ActiveDirectoryReimportJalrotorGroup = 10016,
		ActiveDirectoryReimportJalrotorUser = 10017,
		ActiveDirectoryReimportJalrotorRole = 10018,
		ActiveDirectoryUpdateRoleRights = 10019,
		ActiveDirectoryUpdateRightsOfRole = 10020,
		ActiveDirectoryUpdatingDataRights = 10021,
		ActiveDirectoryUpdatingDataRight = 10022,
		ActiveDirectoryUpdatingDataBindings = 10023,
		ActiveDirectoryUpdatingDataBinding = 10024,
		ActiveDirectorySummaryComplete = 10025,
		ActiveDirectoryImportComplete = 10026,
		ActiveDirectorySyncComplete = 10027,
		/// <summary>
		/// Last Active Directory code. That block runs from 10000 to 10028 with no gaps.
		/// </summary>
		ActiveDirectorySyncUserMembershipsInRoles = 10028,

		// DataTags
		DataTagUpdatingAdd = 20001,
		DataTagUpdatingRemove = 20002,

		// Web Viewer
		WebViewerLoadTags = 30001,
		WebViewerLoadKeys = 30002,
		WebViewerLoadPasswords = 30003,
		WebViewerLoadSettings = 30004,
		WebViewerLoadLanguages = 30005,
		/// <summary>
		/// Web viewer steps run from 30001 to 30006 with no gaps.
		/// </summary>
		WebViewerFinish = 30006,

		// Report
		ReportCreateReport = 40001,

		// System Task
		SystemTaskDeleteTask = 50000,

		// DiscoveryService
		DiscoveryServicePrepareItems = 60000,
		/// <summary>
		/// The discovery service block starts at 60000, while the data tag and web viewer blocks
		/// start at x0001.
		/// </summary>
		DiscoveryServiceConvertDiscoverdContainer = 60001,

        // PasswordDatabase
        PasswordDeleteFinally = 70000
    }

}
