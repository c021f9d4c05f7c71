/*
 * Serves container data from the local offline store and decrypts individual container item
 * values. The list, count, get, add, update, delete and resync methods each run one
 * ContainerManager call on the thread pool with their own UserDataAccess. DecryptContainerItem
 * runs synchronously. It checks the user and the item's data rights, decrypts the stored value
 * with the key material stored by OfflineAuthOperations.Login, and writes a logbook entry.
 * UpdateContainer also reads that key material, so both rely on a completed offline login.
 */
using AppUtils.Exceptions;
using MobileClientLayer.Operations.Interfaces;
using MtoEncryptionLibV2.MtoEncryption;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Sync;
using OfflineAccessDataLayer.UserContext;
using VelrivikApi.Managers;
using RemoteConsoleClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppUtils.Extensions;
using MobileClientLayer.Data;
using MobileClientLayer.Enums;
using MobileClientLayer.Session;
using AlleRo;
using VelrivikApi;
using VelrivikApi.Data.Enums;

namespace MobileClientLayer.Operations.OfflineOperations
{
    public class OfflineContainerOperations : OfflineBaseOperations, IContainerOperations
    {
        public OfflineContainerOperations(OfflineOperations operations) : base(operations)
        {
        }

        public Task<Dictionary<Guid, SyncErrorRootContainer>> GetContainerSyncErrors(ContainerListFilter filter)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainerSyncErrors(filter);
                }
            });
        }

        public Task<int> GetContainerCount(MtoContainerType containerType, ContainerListFilter filter)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainerCount(containerType, filter);
                }
            });
        }

        public Task<MtoContainer> GetContainer(Guid id)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainer(id);
                }
            });
        }

        public Task<IList<MtoContainer>> GetContainerList(MtoContainerType containerType, ContainerListFilter filter)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainerList(containerType, filter);
                }
            });
        }

        /// <summary>
        /// The checks run in a fixed order, and each throws MtoException with its own code:
        /// restrictive user, then no rights, then password protection (skipped when
        /// checkPasswordProtection is false), then seal. The protection or seal check refuses the
        /// item only when every right is secured or sealed, so one unsecured, unsealed right lets
        /// decryption go on. Example: with two rights, one with a SealId and one without, the seal
        /// check passes.
        /// </summary>
        public string DecryptContainerItem(MtoContainerItem containerItem, string reason = "", bool checkPasswordProtection = true)
        {
            using (var userDataAccess = UserDataAccess)
            {
                if (userDataAccess.UserContext.User.RestrictiveUser)
                    throw new MtoException("DecryptContainerItem: Restrictive user cant get secret values", VelrivikApiExceptionCode.ReadAccessDenied);

                var rightManager = userDataAccess.RightManager;
                RemoteConsole.Log("Getting RightsOnContainerItem");
                // The rights are turned into a list once, because the list is tested by Any and by
                // two All calls and then passed to decryption.
                var rights = rightManager.GetLegitimateDataRights(containerItem.Id, false, false).ToList();
                if (!rights.Any())
                {
                    RemoteConsole.Log("Getting No rights found");
                    throw new MtoException("DecryptContainerItem", VelrivikApiExceptionCode.ReadRightNotFound);
                }

                if (checkPasswordProtection)
                {
                    if (rights.All(r => r.SecuredData))
                    {
                        RemoteConsole.Log("Password is protected, can not decrypt");
                        throw new MtoException("DecryptContainerItem: Item is protected", VelrivikApiExceptionCode.PwProtectedAndCallerIsNotOwner);
                    }
                }

                // This seal check runs even when checkPasswordProtection is false.
                if (rights.All(r => r.SealId.HasValue))
                {
                    RemoteConsole.Log("Password is sealed, can not decrypt");
                    throw new MtoException("DecryptContainerItem: Item is sealed", VelrivikApiExceptionCode.SealedRight);
                }

                RemoteConsole.Log("Found rights decrypting");
                // Needs Operations.UserSensitiveData from a successful offline Login. The stored
                // user key turns the item's data rights into the key used to decrypt the value.
                var rightKeys = this.Operations.UserSensitiveData.UserKey.DecryptDataRight(rights);
                RemoteConsole.Log($"Found item rightKey{rightKeys?.ToString()}");

                // ValueMemo holds the encrypted value as Base64. Convert.FromBase64String throws
                // FormatException if the text is not valid Base64, and that happens before any
                // logbook entry is written.
                var password = MtoEncryption.Decrypt(rightKeys, Convert.FromBase64String(containerItem.ValueMemo)).GetText();

                // The read is logged only after decryption has succeeded, and only if the
                // container still exists locally. The reason text defaults to empty.
                var container = userDataAccess.ContainerManager.GetContainer(containerItem.ContainerId);
                if (container != null)
                {
                    userDataAccess.LogbookManager.AddLogbookEntry(MtoLogbookEvent.PasswordRead, container, reason);
                }

                return password;
            }
        }

        /// <summary>
        /// Strength is computed by a static helper and does not touch local data or the user
        /// session.
        /// </summary>
        public int CheckPasswordStrength(string password)
        {
            return PasswordManager.GetPasswordStrengthStatic(password);
        }

        public Task<MtoContainer> AddContainer(MtoContainer container, Guid? parentOrganisationUnitId)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.AddMtoContainer(container, parentOrganisationUnitId);
                }
            });
        }
        
        public Task<MtoContainer> UpdateContainer(MtoContainer container)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    // Reads the user key stored by the offline login and passes it to the manager
                    // with both flags set to true.
                    return userDataAccess.ContainerManager.UpdateContainer(container, this.Operations.UserSensitiveData.UserKey, true, true);
                }
            });
        }
        
        public Task<MtoContainer> InitializePasswordContainerWithBaseContainer(MtoContainer selectedForm)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.InitializePasswordContainerWithBaseContainer(selectedForm);
                }
            });
        }

        public Task DeleteContainer(MtoContainer container)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    userDataAccess.ContainerManager.DeleteContainer(container);
                }
            });
        }

        public Task ForceContainerResync(Guid containerId)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    // Forwards the resync request for one container id inside its own access
                    // scope.
                    userDataAccess.ContainerManager.ForceContainerResync(containerId);
                }
            });
        }

    }
}
