using System;
using System.Collections.Generic;
using System.IO;
using MobileClientLayer.GlobalOperations.GlobalOfflineOperations;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xunit;

namespace MobileApp.Tests.MobileClientLayer
{
    /// <summary>The global database's factory is static, so tests that use it run apart from the others.</summary>
    [CollectionDefinition("GlobalDatabase", DisableParallelization = true)]
    public class GlobalDatabaseCollection { }

    /// <summary>
    /// Joins the collection that turns off parallel runs, since the factory initialised below is
    /// static.
    /// </summary>
    [Collection("GlobalDatabase")]
    public class GlobalOfflineStoreTests
    {
        [Fact]
        public void GlobalOfflineStore_WritesAndReadsBackTheLoginMetadata()
        {
            var store = GlobalOfflineStoreOperations.Instance;
            var profileId = Guid.NewGuid();
            // Items are listed out of Position order. The read-back must still find the URL and
            // the user name by item type.
            var container = new MtoContainer
            {
                Id = Guid.NewGuid(),
                Items = new List<MtoContainerItem>
                {
                    new MtoContainerItem { Position = 1, ContainerItemType = MtoContainerItemType.Email, Value = "anna@mail.test" },
                    new MtoContainerItem { Position = 0, ContainerItemType = MtoContainerItemType.Url, Value = "https://mail.test" }
                }
            };
            var folder = Path.Combine(ClientSession.SharedFolder, "global");
            Directory.CreateDirectory(folder);
            // Points the global database at a folder under the shared temporary parent.
            GlobalDbContextFactory.Initialize(new DbContextConfig { DeviceType = DeviceType.Ios, ContextType = ContextType.Production, AppGroupFilePath = folder });

            store.AddKeyStoreMetadata(new List<MtoContainer> { container }, profileId);
            var stored = Assert.Single(store.GetKeyStoreMetadataByContainerId(container.Id));
            Assert.Equal("https://mail.test", stored.Url);
            Assert.Equal("anna@mail.test", stored.Username);

            // Items[0] is the e-mail item by list order, not by Position.
            container.Items[0].Value = "bob@mail.test";
            store.UpdateKeyStoreValue(container);
            var newId = Guid.NewGuid();
            // The updated user name must follow the container to its new id.
            store.ChangeKeyStoreContainerId(profileId, container.Id, newId);
            Assert.Equal("bob@mail.test", Assert.Single(store.GetKeyStoreMetadataByContainerId(newId)).Username);

            // Deleting by profile id also removes the rows reached under the new container id.
            store.DeleteKeyStoreMetaDataByProfileId(profileId);
            Assert.Empty(store.GetKeyStoreMetadataByContainerId(newId));
        }
    }
}
