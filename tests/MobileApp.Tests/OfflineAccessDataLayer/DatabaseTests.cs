using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.GlobalDb;
using Xunit;

namespace MobileApp.Tests.OfflineAccessDataLayer
{
    public class DatabaseTests
    {
        [Fact]
        public void CreatesAndMigratesTheDatabase_ReopeningDoesNotMigrateAgain()
        {
            using (var db = new OfflineDb())
            {
                using (var context = MobileDbContextFactory.Instance.Create(db.DatabasePath).CreateGenericDatabaseContext(false))
                {
                    // A fresh database has all four migrations applied and none pending.
                    Assert.Equal(4, context.Database.GetAppliedMigrations().Count());
                    Assert.Empty(context.Database.GetPendingMigrations());
                    // Forget the last migration: opening an existing file must not apply it a second time.
                    context.Database.ExecuteSqlRaw("DELETE FROM __EFMigrationsHistory WHERE MigrationId = '20220705103252_AddedEncryptionKeyType'");
                }

                using (var repository = new Repository(MobileDbContextFactory.Instance.Create(db.DatabasePath)))
                {
                    Assert.Equal("alice", new global::OfflineAccessDataLayer.Manager.OrganisationManager(repository, db.UserContext).GetCurrentUser().UserName);
                    // The user is still readable and the forgotten migration shows as the only
                    // pending one. Opening an existing file through Repository leaves migrations
                    // alone.
                    Assert.Single(repository.ContextProvider.CreateGenericDatabaseContext(false).Database.GetPendingMigrations());
                }
            }
        }

        [Fact]
        public void GlobalDatabase_IsCreatedOnFirstOpen_AndStoresKeyStoreMetadata()
        {
            var folder = Path.Combine(Path.GetTempPath(), "global-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var previous = GlobalDbContextFactory.Instance;
            // Initialize replaces the static Instance; the new factory is captured before the
            // previous one is put back.
            GlobalDbContextFactory.Initialize(new DbContextConfig { ContextType = ContextType.Sqlite, DeviceType = DeviceType.Ios, AppGroupFilePath = folder });
            var factory = GlobalDbContextFactory.Instance;
            GlobalDbContextFactory.Instance = previous; // tests running beside this one keep their global database
            var entry = new KeyStoreMetadata { Id = Guid.NewGuid(), UserProfileId = Guid.NewGuid(), ContainerId = Guid.NewGuid(), Username = "alice", Url = "https://example.test" };
            using (var repository = new Repository(factory.Create()))
            {
                repository.Add(entry);
            }

            // The file appears in the AppGroupFilePath folder after the first write.
            Assert.True(File.Exists(Path.Combine(folder, "globaldataefcore3.db")));
            // A second repository on a new context reads the entry back, so it was saved and not
            // merely tracked.
            using (var repository = new Repository(factory.Create()))
            {
                Assert.Equal("alice", repository.GetSingleOrDefault<KeyStoreMetadata>(x => x.ContainerId == entry.ContainerId).Username);
            }
            Directory.Delete(folder, true);
        }
    }
}
