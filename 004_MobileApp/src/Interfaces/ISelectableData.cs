namespace MobileApp.Interfaces
{
    /// <summary>
    /// An entry of a selection list: the shown name and whether it is selected.
    /// </summary>
    public interface ISelectableData
    {
        string Name { get; }

        bool IsSelected { get; set; }
    }
}
