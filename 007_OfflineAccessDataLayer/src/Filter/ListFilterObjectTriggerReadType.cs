/*
 * Filter a trigger list by read (0) or not read (1) entries.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum ListFilterObjectTriggerReadType
    {
        ListFilterObjectTriggerReadTypeRead = 0,
        ListFilterObjectTriggerReadTypeNotRead
    }
}
