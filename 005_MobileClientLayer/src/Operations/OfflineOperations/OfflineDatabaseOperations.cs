/*
 * Manages the on-disk database for the current profile: clearing, creating or migrating, deleting,
 * sending to a remote endpoint, and backing up and restoring. Every file operation gets the
 * location from Operations.GetDbPath. Delete, send, backup and restore also handle the files at
 * that path plus "-shm" and "-wal" as part of the same database. Backups sit next to the
 * originals, with ".backup" added to each name. Schema and query work goes to a Repository or
 * context provider that the owning OfflineOperations builds new on each request.
 */
using AppUtils.Extensions;
using MobileClientLayer.Operations.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineDatabaseOperations : OfflineBaseOperations, IDatabaseOperations
    {
        public OfflineDatabaseOperations(OfflineOperations operations) : base(operations)
        {
        }

        public void ClearDatabase()
        {
            // NewRepository builds a new Repository over a new context provider on every read, so
            // no repository state carries over from earlier calls.
            Operations.NewRepository.PrepareEmptyDatabase(true);
        }

        public void CreateOrMigrateDatabase()
        {
            // The OfflineOperations constructor calls this before the other operation objects
            // exist when createOrMigrateDatabase is true, so it may rely only on UserProfile and
            // CreateContextProvider.
            Operations.CreateContextProvider(Operations.UserProfile).CreateGenericDatabaseContext(true);
        }

        public void DeleteDatabase()
        {
            // Each file is removed only if present, so calling this on a database that is already
            // deleted or was never created does nothing and raises no error; the main file goes
            // first, then the companions.
            String databasePath = Operations.GetDbPath();

            if (File.Exists(databasePath))
                File.Delete(databasePath);

            var dataBaseShm = databasePath + "-shm";
            if (File.Exists(dataBaseShm))
                File.Delete(dataBaseShm);

            var dataBaseWal = databasePath + "-wal";
            if (File.Exists(dataBaseWal))
                File.Delete(dataBaseWal);
        }

        public JsonStringQueryResult ExecuteQueryToString(string query)
        {
            return Operations.NewRepository.ExecuteQueryToString(query);
        }

        public async Task<ListQueryResult> ExecuteQueryToList(string query)
        {
            return await Operations.NewRepository.ExecuteQueryToList(query);
        }

        public void SendDatabase(string ip)
        {
            string databasePath = Operations.GetDbPath();
            // The whole file is read into memory; File.ReadAllBytes throws if the main database
            // file is missing, before anything is sent.
            byte[] databaseBytes = File.ReadAllBytes(databasePath);

            RemoteAppServiceClient.RemoteAppService remoteAppService = new RemoteAppServiceClient.RemoteAppService(ip);

            String databaseFileName = Path.GetFileName(databasePath);
            // Remote names are the local file name plus ".db"; for a database file named "profile"
            // the uploads are "profile.db", then "profile.db-shm" and "profile.db-wal" if present.
            remoteAppService.WriteFile(databaseFileName + ".db", databaseBytes);

            string dataBaseShm = databasePath + "-shm";
            // Companion files are optional and are sent only when they exist locally.
            if (File.Exists(dataBaseShm))
            {
                byte[] databaseShmBytes = File.ReadAllBytes(dataBaseShm);
                remoteAppService.WriteFile(databaseFileName + ".db-shm", databaseShmBytes);
            }

            string dataBaseWal = databasePath + "-wal";
            if (File.Exists(dataBaseWal))
            {
                byte[] databaseWalBytes = File.ReadAllBytes(dataBaseWal);
                remoteAppService.WriteFile(databaseFileName + ".db-wal", databaseWalBytes);
            }
        }

        public bool DoesBackupExist()
        {
            // Only the main backup file is checked; the companion backups may or may not exist
            // alongside it.
            return File.Exists(Operations.GetDbPath() + ".backup");
        }

        public void CreateBackup()
        {
            string databasePath = Operations.GetDbPath();
            string dataBaseShm = databasePath + "-shm";
            string dataBaseWal = databasePath + "-wal";

            string backupPath = databasePath + ".backup";
            string backupBaseShm = dataBaseShm + ".backup";
            string backupBaseWal = dataBaseWal + ".backup";
            
            // The old backup is removed first because File.Copy without the overwrite flag throws
            // when the destination exists; the main copy itself is not guarded, so File.Copy
            // throws if the database file is missing.
            if (File.Exists(backupPath))            
                File.Delete(backupPath);
            
            File.Copy(databasePath, backupPath);

            // A stale companion backup is deleted even when the live companion is absent, so a
            // fresh main backup is never paired with an older -shm or -wal backup.
            if (File.Exists(backupBaseShm))
                File.Delete(backupBaseShm);

            if(File.Exists(dataBaseShm))
                File.Copy(dataBaseShm, backupBaseShm);

            if (File.Exists(backupBaseWal))
                File.Delete(backupBaseWal);

            if(File.Exists(dataBaseWal))
                File.Copy(dataBaseWal, backupBaseWal);
        }

        public void RestoreBackup()
        {
            string databasePath = Operations.GetDbPath();
            string dataBaseShm = databasePath + "-shm";
            string dataBaseWal = databasePath + "-wal";

            string backupPath = databasePath + ".backup";
            string backupBaseShm = dataBaseShm + ".backup";
            string backupBaseWal = dataBaseWal + ".backup";

            // Checked before anything is deleted, so a missing backup leaves the live files
            // untouched.
            if (!File.Exists(backupPath))
                throw new Exception("Backup does not exist");

            // File.Delete does not throw for a missing file, so this also works when the live
            // database is already gone.
            File.Delete(databasePath);
            File.Copy(backupPath, databasePath);

            // The live companion is removed even if no backed-up one exists, so the restored main
            // file is not left next to newer -shm or -wal content.
            if (File.Exists(dataBaseShm))
                File.Delete(dataBaseShm);

            if (File.Exists(backupBaseShm))
                File.Copy(backupBaseShm, dataBaseShm);

            if (File.Exists(dataBaseWal))
                File.Delete(dataBaseWal);

            if (File.Exists(backupBaseWal))
                File.Copy(backupBaseWal, dataBaseWal);
        }

        public bool DatabaseExists()
        {
            // Only the main file is checked; companion files are not considered.
            return File.Exists(Operations.GetDbPath());
        }
    }
}
