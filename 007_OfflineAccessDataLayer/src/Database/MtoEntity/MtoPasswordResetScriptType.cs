/*
 * Password reset script kinds with explicit codes 0 to 6, so the order of the members does not
 * change their values.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    public enum MtoPasswordResetScriptType
    {
        PasswordResetScriptCustom = 0,
        PasswordResetScriptWindowsUser = 1,
        PasswordResetScriptMsSqlUser = 2,
        PasswordResetScriptAdUser = 3,
        PasswordResetScriptService = 4,
        PasswordResetScriptScheduledTask = 5,
        PasswordResetScriptUnixUser = 6
    }
}
