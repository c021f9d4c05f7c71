/*
 * Which side of a binding a list filter follows: parent 0 or child 1.
 */
namespace OfflineAccessDataLayer.Filter
{
    public enum ListFilterObjectBindingType
    {
        ParentBinding = 0,
        ChildBinding
    }
}
