namespace OfflineAccessDataLayer.KeyStore
{
    /// <summary>
    /// The key material of the logged-in offline session: the user's opened keys.
    /// </summary>
    public class UserSensitiveData
    {
        public UserKey UserKey { get; set; }
    }
}
