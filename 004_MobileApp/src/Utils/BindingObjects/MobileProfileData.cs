namespace AlleRo.Data
{
    /// <summary>
    /// One database a server offers (005 DataAccess.GetDatabaseInfoFromServer), from which a profile is set up.
    /// </summary>
    public class MobileProfileData
    {
        public string DatabaseName { get; set; }

        public string ServerAddress { get; set; }
    }
}
