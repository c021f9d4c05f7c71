namespace MobileApp.Enums
{
    /// <summary>
    /// Kind of value an input dialog asks for.
    /// </summary>
    public enum InputType
    {
        Text,
        Password,
        Int
    }
}
