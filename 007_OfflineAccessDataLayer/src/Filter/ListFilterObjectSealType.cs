/*
 * Seal states a list can filter on: sealed 0, requested 1, released 2, broken 3.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum ListFilterObjectSealType
    {
        ListFilterObjectSealTypeSealed = 0,
        ListFilterObjectSealTypeRequested,
        ListFilterObjectSealTypeReleased,
        ListFilterObjectSealTypeBroken
    }
}
