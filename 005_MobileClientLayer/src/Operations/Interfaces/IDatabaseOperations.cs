/*
 * Local database lifecycle: create or migrate, clear, delete, existence checks, backup and
 * restore, raw queries returned as JSON text or as a list, and sending the database to an IP.
 */
using AppUtils.Extensions;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.Interfaces
{
    public interface IDatabaseOperations
    {
        void ClearDatabase();
        void DeleteDatabase();
        void CreateOrMigrateDatabase();
        JsonStringQueryResult ExecuteQueryToString(string query);
        Task<ListQueryResult> ExecuteQueryToList(string query);
        void SendDatabase(string ip);
        bool DoesBackupExist();
        void CreateBackup();
        void RestoreBackup();
        bool DatabaseExists();
    }
}
