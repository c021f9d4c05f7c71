/*
 * Report kinds, numbered by position from PasswordListing at 0 to DataTemplates at 30, thirty-one
 * in all. They run in blocks for passwords, documents, users and units, roles, tags, triggers,
 * applications, the logbook and statistics.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoReportTypes
    {
        PasswordListing = 0,
        PasswordQuality,
        PasswordsExpired,
        PasswordsExpiring,
        SealsBroken,
        PasswordsShownWithReason,
        PasswordsShown,
        PasswordChanges,
        DocumentListing,
        DocumentsExpired,
        DocumentsExpiring,
        DocumentsShown,
        DocumentChanges,
        UsersListing,
        OrganisationUnitsDeactivatedOrExpired,
        OrganisationUnitsExpiring,
        InactiveUserAccounts,
        OrganisationUnitActivities,
        RolesAndTheirUsers,
        RolesExpired,
        RolesExpiring,
        RoleActivities,
        TagListing,
        TagActivities,
        TriggerAlertListing,
        ApplicationListing,
        ApplicationActivities,
        LogbookEntries,
        UserStatistics,
        DatabaseStatistics,
        DataTemplates
    }
}
