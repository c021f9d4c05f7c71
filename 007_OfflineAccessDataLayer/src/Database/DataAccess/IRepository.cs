namespace OfflineAccessDataLayer.Database.DataAccess
{
    public interface IRepository
    {
    }

    /// <summary>What a repository does when the database's migrations are not those of the model.</summary>
    public enum VersionHandling
    {
        ThrowIfVersionDontMatch
    }
}
