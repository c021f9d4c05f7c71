namespace MobileApp.Interfaces
{
    /// <summary>
    /// A login requirement that sets up a new offline database password.
    /// </summary>
    public interface ISetupNewPasswordAuthentication
    {
        string NewPassword { get; }
    }
}
