/*
 * Carries an old password and a new password together as one result.
 */
namespace MobileClientLayer.Data
{
    public class ChangeUserPasswordResult
    {

        public string OldPassword;
        public string NewPassword;
    }
}
