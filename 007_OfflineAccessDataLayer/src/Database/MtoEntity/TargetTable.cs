/*
 * Tables a sync can target, numbered by position from MtoContainerSet at 0 to MtoLogbookSet at 12,
 * so new tables belong at the end.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum TargetTable
    {
        MtoContainerSet = 0,
        MtoContainerItemSet,
        MtoOrganisationUnitUserSet,
        MtoOrganisationUnitGroupSet,
        MtoRoleSet,
        MtoDataBindingSet,
        MtoDataRightSet,
        MtoDataTagSet,
        MtoTagSet,
        MtoActiveDirectoryProfileSet,
        MtoSealSet,
        MtoServerKeySet,
        MtoLogbookSet
    }
}
