/*
 * Unit kinds to filter by. All is a value of its own, 3, not a combination of the others.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum FilterOrganisationUnitType
    {
        FilterOrganisationUnitTypeUser = 0,
        FilterOrganisationUnitTypeGroup,
        FilterOrganisationUnitTypeLightUser,
        FilterOrganisationUnitTypeAll,
    }
}
