/*
 * User kinds in a unit: Full (0, also the default value) and Light (1).
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoOrganisationUnitUserType
    {
        OrganisationUnitUserTypeFull,
        OrganisationUnitUserTypeLight
    }
}
