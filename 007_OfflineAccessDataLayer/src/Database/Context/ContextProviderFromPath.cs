/*
 * Creates SQLite-backed Entity Framework contexts for one database file, making sure the file
 * exists and its schema is current before a context is handed out. CreateGenericDatabaseContext
 * builds the database either through the subclass's fast path or through MigrateDb, both guarded
 * by LockedFileCreator so one caller creates a given file, then opens the connection with foreign
 * key checks off. Every context from one provider shares a single lazily created SqliteConnection.
 * For MobileDbContext, MigrateDb also backfills the encryption key type columns when the key-type
 * migration is applied, using raw SQL on a separate connection.
 */
using AlleRo;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using MtoEncryptionLibV2.Keys;

namespace OfflineAccessDataLayer.Database.Context
{
    /// <summary>
    /// Subclasses supply the context type, a fast creation routine and whether it may be used; this
    /// base class owns connection setup and migration.
    /// </summary>
    internal abstract class ContextProviderFromPath<T> : IGenericContextProvider
        where T : DbContext
    {   
        internal readonly string DatabasePath;
        /// <summary>
        /// Built on first use with thread-safe initialisation, so concurrent first calls still get
        /// one connection, which every context from this provider then reuses.
        /// </summary>
        private readonly Lazy<SqliteConnection> _lazyConnection;

        internal ContextProviderFromPath(string dbPath)
        {
            this.DatabasePath = dbPath;

            _lazyConnection = new Lazy<SqliteConnection>(() =>
            {
                return new SqliteConnection($"Filename={this.DatabasePath}");
            }, true);
        }

        private DbConnection GetDbConnection()
        {
            return _lazyConnection.Value;
        }

        internal abstract T CreateNewContext(DbContextOptions<T> options);
        internal abstract void FastCreateDbIfNotExists();
        internal abstract bool CanFastCreateDb();
        private DbContextOptionsBuilder<T> GetOptionsBuilder()
        {

            return new DbContextOptionsBuilder<T>().UseSqlite(GetDbConnection());
        }

        /// <summary>
        /// Returns a context whose connection is already open; forceMigration applies migrations
        /// even when the file already existed, and it also applies after a fast creation, because
        /// wasCreated stays false on that path.
        /// </summary>
        public DbContext CreateGenericDatabaseContext(bool forceMigration)
        {
            var canFastCreateDb = this.CanFastCreateDb();

            if (canFastCreateDb == true)
            {
                LockedFileCreator.CreateFileIfNotExistsLocked(DatabasePath, () => this.FastCreateDbIfNotExists());
            }

            DbContextOptions<T> contextOptions = GetOptionsBuilder().Options;
            T databaseContext = CreateNewContext(contextOptions);
            // With this off, SaveChanges does not wrap its statements in a transaction of its own.
            databaseContext.Database.AutoTransactionsEnabled = false;

            bool wasCreated = false; 

            if (canFastCreateDb == false)
            {
                // Without a fast path the file is created by running the migrations; the result is
                // true only when this call found no file and ran MigrateDb itself.
                wasCreated =  LockedFileCreator.CreateFileIfNotExistsLocked(DatabasePath, () => MigrateDb(databaseContext));
            }

            // We should not create, but we might need to migrate 
            if (wasCreated == false && forceMigration) {
                MigrateDb(databaseContext);        
            }

            databaseContext.Database.OpenConnection();

            var connection = databaseContext.Database.GetDbConnection();
            var pragmaStatements = new List<string>();
            pragmaStatements.Add("foreign_keys = 0");

            // ignoring fk issues returned by write operations
            foreach (var statement in pragmaStatements)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA " + statement;
                    command.ExecuteNonQuery();
                }
            }

            return databaseContext;
        }


        private void MigrateDb(T context)
        {


            //handle encryption key type
            //for migration 20220705103252_AddedEncryptionKeyType

            if (typeof(T) == typeof(MobileDbContext))
            {
				// Pending migrations must be read before Migrate, since none are pending
				// afterwards; this tells whether the key-type columns are added on this run.
				var hasEkMigration = context.Database.GetPendingMigrations().ToList().Any(x => x == "20220705103252_AddedEncryptionKeyType");

                context.Database.Migrate();

                if (hasEkMigration)
                {
                    // The backfill runs once, right after the migration that adds the columns;
                    // databases already past it are not touched again.
                    SetEncryptionKeyType(context);
                }
            }
            else {
                // The global database has no migrations: its tables are created from the model.
                context.Database.EnsureCreated();
            }


        }


        /// <summary>
        /// Fills the new key-type columns of the single MtoData table, whose Discriminator column
        /// tells entity kinds apart, through its own connection built from the context's connection
        /// string.
        /// </summary>
        private void SetEncryptionKeyType(T context)
        {
            var connstr = context.Database.GetDbConnection().ConnectionString;
            var sqliteCon = new SqliteConnection(connstr);
  
            void UpdateEncryptionKeyType(string type) {

                // For example, MtoRole writes to the column MtoRole_EncryptionKeyType.
                string columnName = type + "_EncryptionKeyType";

                // User and group rows keep their key type in the column named after
                // JalrotorOrganisationUnit.
                if (type == nameof(MtoOrganisationUnitUser) || type == nameof(JalrotorOrganisationUnitGroup))
                {
                    columnName = nameof(JalrotorOrganisationUnit) + "_EncryptionKeyType";
                }

                // The record kind is chosen by the first stored byte of PublicKey, read as hex: 50
                // gives the YubiKey kind (RSA 2048) and 92 the original key (RSA 4096). Rows with a
                // null or other key are left unchanged.
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {columnName} = {(int)MtoKeyType.AsymmetricKeyRsa2048} WHERE Discriminator = '{type}' AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '50%'");
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {columnName} = {(int)MtoKeyType.AsymmetricKeyRsa4096} WHERE Discriminator = '{type}' AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '92%'");
            }

            void UpdateEncryptionKeyTypeForContainerItems() {


                // Only the three listed container item types get a key type; items of other types
                // keep whatever the migration gave them.
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainerItem)}_{nameof(MtoContainerItem.EncryptionKeyType)} = {(int)MtoKeyType.AsymmetricKeyRsa2048} WHERE Discriminator = '{nameof(MtoContainerItem)}' AND {nameof(MtoContainerItem.ContainerItemType)} IN ({(int)MtoContainerItemType.ADUName},{(int)MtoContainerItemType.SecureConnectName},{(int)MtoContainerItemType.CustomConnection}) AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '50%'");

                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainerItem)}_{nameof(MtoContainerItem.EncryptionKeyType)} = {(int)MtoKeyType.AsymmetricKeyRsa4096} WHERE Discriminator = '{nameof(MtoContainerItem)}' AND {nameof(MtoContainerItem.ContainerItemType)} IN ({(int)MtoContainerItemType.ADUName},{(int)MtoContainerItemType.SecureConnectName},{(int)MtoContainerItemType.CustomConnection}) AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '92%'");

                //Do not know so setting to legacy (Normal) as default
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainerItem)}_{nameof(MtoContainerItem.EncryptionKeyType)} = {(int)MtoKeyType.Normal} WHERE Discriminator = '{nameof(MtoContainerItem)}' AND {nameof(MtoContainerItem.ContainerItemType)} IN ({(int)MtoContainerItemType.ADUName},{(int)MtoContainerItemType.SecureConnectName},{(int)MtoContainerItemType.CustomConnection}) AND PublicKey IS NULL");

            }

            void UpdateEncryptionKeyTypeForDocuments()
            {
                //do not use enum name here due to enum contains inheritance 
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainer.EncryptionKeyType)} = {(int)MtoKeyType.AsymmetricKeyRsa2048} WHERE Discriminator = '{nameof(MtoContainer)}' AND {nameof(MtoContainer.ContainerType)} = {(int)MtoContainerType.ContainerDocument} AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '50%'");

                //do not use enum name here due to enum contains inheritance 
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainer.EncryptionKeyType)} = {(int)MtoKeyType.AsymmetricKeyRsa4096} WHERE Discriminator = '{nameof(MtoContainer)}' AND {nameof(MtoContainer.ContainerType)} = {(int)MtoContainerType.ContainerDocument} AND PublicKey IS NOT NULL AND hex(PublicKey) LIKE '92%'");

                //document data will be legacy (Normal) 
                ExecuteSql($"UPDATE {nameof(MtoData)} SET {nameof(MtoContainer.EncryptionKeyType)} = {(int)MtoKeyType.Normal} WHERE Discriminator = '{nameof(MtoContainer)}' AND {nameof(MtoContainer.ContainerType)} = {(int)MtoContainerType.ContainerDocument} AND PublicKey IS NULL");
            }

            // Uses the captured sqliteCon, so it only works once that connection has been opened
            // below.
            void ExecuteSql(string cmd) {



                using (SqliteCommand updateCommand = sqliteCon.CreateCommand())
                {
                    updateCommand.CommandText = cmd;
                    updateCommand.ExecuteNonQuery();
                }

            }

            sqliteCon.Open();
            // The setting is per connection, so this new connection needs its own.
            ExecuteSql("PRAGMA foreign_keys = 0;");

            // The order of these steps does not matter, since each UPDATE filters on a different
            // Discriminator value.
            UpdateEncryptionKeyTypeForContainerItems();
            UpdateEncryptionKeyTypeForDocuments();
            UpdateEncryptionKeyType(nameof(MtoRole));
            // The user and group calls both write to JalrotorOrganisationUnit_EncryptionKeyType,
            // each still limited to its own Discriminator.
            UpdateEncryptionKeyType(nameof(MtoOrganisationUnitUser));
            UpdateEncryptionKeyType(nameof(JalrotorOrganisationUnitGroup));
            UpdateEncryptionKeyType(nameof(MtoSeal));
            UpdateEncryptionKeyType(nameof(MtoServerKey));


            sqliteCon.Close();

        }


        public string GetDbPath()
        {
            return this.DatabasePath;
        }
    }
}
