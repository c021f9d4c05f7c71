namespace AlleRo
{
    /// <summary>
    /// Gives the minimal display name shared by all named objects.
    /// </summary>
    public interface IBaseNamedObject
    {
        string DataName();
    }

    /// <summary>
    /// Extends the base name with a longer description and a type label for display.
    /// </summary>
    public interface INamedObject : IBaseNamedObject
    {
        /// <summary>
        /// Extended description
        /// </summary>
        string ExtendedDataName();

        /// <summary>
        /// Object Data Type name
        /// </summary>
        string DataTypeName();
    }
}
