namespace MobileApp.Utils.Enums
{
    /// <summary>
    /// How the password generator builds a password; translated as "PasswordGenerationMode.{name}".
    /// </summary>
    public enum PasswordGenerationMode
    {
        Custom,
        Phonetic,
        Policy
    }
}
