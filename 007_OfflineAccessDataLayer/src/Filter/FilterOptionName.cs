/*
 * Names of the filter options, with None at 0 as the default and the rest numbered by position up
 * to DataImageFilter at 16.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum FilterOptionName
    {
        None = 0,
        PasswordFilter,
        FormularFilter,
        DocumentFilter,
        RoleFilter,
        OrganisationUnitFilter,
        TriggerFilter,
        RightFilter,
        LogbookFilter,
        SystemTaskFilter,
        TagFilter,
        ApplicationFilter,
        PasswordResetFilter,
        SealTemplateFilter,
        ActiveDirectoryFilter,
        DiscoveryFilter,
        DataImageFilter
    }
}
