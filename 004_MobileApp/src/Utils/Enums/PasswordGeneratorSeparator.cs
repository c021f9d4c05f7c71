namespace MobileApp.Utils.Enums
{
    /// <summary>
    /// What separates the words of a phonetic password; translated as
    /// "PasswordGeneratorSeparator.{name}".
    /// </summary>
    public enum PasswordGeneratorSeparator
    {
        None,
        Space,
        Hyphen,
        Underscore,
        UpperCaseLetter
    }
}
