/*
 * Keeps key store metadata rows in the global database that link a user profile to a container's
 * URL and user name. A lazily created singleton opens a fresh Repository for each operation and
 * disposes it afterwards; version mismatches throw. Adding and updating read the URL and user name
 * from the container's items ordered by Position. A container without a URL gets no new row, and
 * its existing rows are left unchanged on update. Rows can also be moved to a new container id,
 * listed, or deleted by profile or by container ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.Context.GlobalDatabase;
using OfflineAccessDataLayer.Database.GlobalDb;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileClientLayer.GlobalOperations.GlobalOfflineOperations {
    public class GlobalOfflineStoreOperations {
        #region SINGLETON
        /// <summary>
        /// Passing true makes Lazy create the single instance once, even when several threads ask
        /// at the same time.
        /// </summary>
        private static readonly Lazy<GlobalOfflineStoreOperations> Lazy = new Lazy<GlobalOfflineStoreOperations>(() => new GlobalOfflineStoreOperations(), true);
        public static GlobalOfflineStoreOperations Instance => Lazy.Value;
        private GlobalOfflineStoreOperations() {}
        #endregion

        /// <summary>
        /// Each read builds a new repository over a new context, so every caller wraps it in using.
        /// </summary>
        private Repository NewGlobalRepository => new Repository(GlobalDbContextFactory.Instance.Create(), VersionHandling.ThrowIfVersionDontMatch); 

        #region Interface Implementation

        #region Add KeyStore

        /// <summary>
        /// Each container with a URL is inserted separately, through its own repository, and gets a
        /// new Guid as its Id.
        /// </summary>
        public void AddKeyStoreMetadata(List<MtoContainer> containersToAdd, Guid userProfile) {
            foreach (var c in containersToAdd) {
                var url = ExtractUrl(c);
                if (string.IsNullOrWhiteSpace(url)) continue;
                // The Username can be null when the container has no non-blank email or username
                // item.
                AddKeyStoreMetadata(new List<KeyStoreMetadata> {new KeyStoreMetadata {Id = Guid.NewGuid(), ContainerId = c.Id, UserProfileId = userProfile,Url = url,Username = ExtractUsername(c),EntityState = MtoEntityState.Created}});
            }
        }
        #endregion

        #region Update KeyStore

        public void UpdateKeyStoreValue(MtoContainer container) {
            // Only rows that already exist for this container id are changed, so when there are
            // none, nothing is added.
            foreach (var keyStoreMetaData in GetKeyStoreMetadataByContainerId(container.Id)) {
                if (string.IsNullOrWhiteSpace(ExtractUrl(container))) continue;
                // The URL was checked just above, so a null entry here is not expected.
                var entry = UpdateKeyStoreEntry(keyStoreMetaData, container);
                if (entry != null) UpdateKeyStoreMetadata(new List<KeyStoreMetadata> {entry});
            }
        }
        #endregion
        public void ChangeKeyStoreContainerId(Guid userProfileId, Guid from, Guid to) {
            using (var rep = NewGlobalRepository) {
                // Only rows matching both the profile and the old container id are moved, and
                // other profiles' rows with the same id stay as they are.
                rep.UpdateWhere<KeyStoreMetadata>(x => x.UserProfileId == userProfileId && x.ContainerId == from,x => new KeyStoreMetadata {ContainerId = to});
            }
        }
        #region Get
        public List<KeyStoreMetadata> GetAllKeyStoreMetadata() {
            using (var rep = NewGlobalRepository) {
                return rep.Get<KeyStoreMetadata>();
            }
        }

        public List<KeyStoreMetadata> GetKeyStoreMetadataByContainerId(Guid id) {
            using (var rep = NewGlobalRepository) {
                return rep.Get<KeyStoreMetadata>(meta => meta.ContainerId == id);
            }
        }
        #endregion
        #region Delete
        public void DeleteKeyStoreMetaDataByProfileId(Guid profileId) {
            using (var rep = NewGlobalRepository) {
                rep.DestroyWhere<KeyStoreMetadata>(x => x.UserProfileId == profileId);
            }
        }

        public void DeleteKeyStoreMetaDataByContainerId(List<Guid> containerIds) {
            using (var repo = NewGlobalRepository) {
                // Runs one DestroyWhere per id on the shared repository, and an empty list deletes
                // nothing.
                containerIds.ForEach(id => {
                    repo.DestroyWhere<KeyStoreMetadata>(x => x.ContainerId == id);
                });
            }
        }
        
        #endregion
        #endregion

        #region Private Helpers

        #region Add
        /// <summary>
        /// Forces the Created state on every row, whatever the caller set, and then adds the whole
        /// batch in one call.
        /// </summary>
        private void AddKeyStoreMetadata(List<KeyStoreMetadata> metadata) {
            using (var repo = NewGlobalRepository) {
                foreach (var meta in metadata) {
                    meta.EntityState = MtoEntityState.Created;
                }
                repo.Add(metadata.ToArray());
            }
        }
        #endregion
        #region Update
        /// <summary>
        /// Changes the passed row in place and returns the same object, or null when the container
        /// has no URL.
        /// </summary>
        private KeyStoreMetadata UpdateKeyStoreEntry(KeyStoreMetadata keyStoreMetaData,MtoContainer container) {
            var newUrl = ExtractUrl(container);
            if (string.IsNullOrWhiteSpace(newUrl)) return null;
            keyStoreMetaData.ContainerId = container.Id;
            keyStoreMetaData.Username = ExtractUsername(container);
            keyStoreMetaData.Url = ExtractUrl(container);
            keyStoreMetaData.EntityState = MtoEntityState.Modified;
            return keyStoreMetaData;
        }

        private void UpdateKeyStoreMetadata(List<KeyStoreMetadata> updatedMetaData) {
            using (var repo = NewGlobalRepository) {
                repo.Update(updatedMetaData.ToArray());
            }
        }
        #endregion

        private string ExtractUsername(MtoContainer container) {
            // Unlike ExtractUrl, this does not check Items for null. Callers reach it only after
            // ExtractUrl returned a non-blank URL, which needs Items to be non-null.
            var ordered = container.Items.OrderBy(x => x.Position).ToList();
            // A non-blank Email item wins over any Username item, whatever their positions. For
            // example, a Username at position 1 and an Email at position 3 yield the Email's
            // value.
            var username = ordered.FirstOrDefault(x => x.ContainerItemType == MtoContainerItemType.Email && !string.IsNullOrWhiteSpace(x.Value)) ?? ordered.FirstOrDefault(x => x.ContainerItemType == MtoContainerItemType.Username && !string.IsNullOrWhiteSpace(x.Value));
            return username?.Value;
        }

        /// <summary>
        /// Takes the first Url item by position even when its value is blank, and callers then skip
        /// the container as having no URL.
        /// </summary>
        private string ExtractUrl(MtoContainer container) => container.Items == null ? null : container.Items.OrderBy(x => x.Position).ToList().FirstOrDefault(x => x.ContainerItemType == MtoContainerItemType.Url)?.Value;
        #endregion
    }
}
