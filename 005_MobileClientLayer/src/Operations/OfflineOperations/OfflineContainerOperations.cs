using AppUtils.Exceptions;
using MobileClientLayer.Operations.Interfaces;
using JalrotorEncryptionLibV2.JalrotorEncryption;
using OfflineAccessDataLayer.Database.JalrotorEntity;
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

        public Task<int> GetContainerCount(JalrotorContainerType containerType, ContainerListFilter filter)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainerCount(containerType, filter);
                }
            });
        }

        public Task<JalrotorContainer> GetContainer(Guid id)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.GetContainer(id);
                }
            });
        }

        public Task<IList<JalrotorContainer>> GetContainerList(JalrotorContainerType containerType, ContainerListFilter filter)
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
        /// Runs synchronously and needs a prior offline Login, because it reads the user context
        /// and user key.
        /// </summary>
        public string DecryptContainerItem(JalrotorContainerItem containerItem, string reason = "", bool checkPasswordProtection = true)
        {
            using (var userDataAccess = UserDataAccess)
            {
                if (userDataAccess.UserContext.User.RestrictiveUser)
                    throw new JalrotorException("DecryptContainerItem: Restrictive user cant get secret values", VelrivikApiExceptionCode.ReadAccessDenied);

                var rightManager = userDataAccess.RightManager;
                RemoteConsole.Log("Getting RightsOnContainerItem");
                // An empty rights list means the user cannot read the item at all.
                var rights = rightManager.GetLegitimateDataRights(containerItem.Id, false, false).ToList();
                if (!rights.Any())
                {
                    RemoteConsole.Log("Getting No rights found");
                    throw new JalrotorException("DecryptContainerItem", VelrivikApiExceptionCode.ReadRightNotFound);
                }

                if (checkPasswordProtection)
                {
                    // Protection blocks decryption only if every right is protected; one
                    // unprotected right is enough. For example, with rights {protected,
                    // unprotected}, decryption proceeds.
                    if (rights.All(r => r.SecuredData))
                    {
                        RemoteConsole.Log("Password is protected, can not decrypt");
                        throw new JalrotorException("DecryptContainerItem: Item is protected", VelrivikApiExceptionCode.PwProtectedAndCallerIsNotOwner);
                    }
                }

                // Sealing is checked the same way: all rights must be sealed to block, and
                // checkPasswordProtection does not skip it.
                if (rights.All(r => r.SealId.HasValue))
                {
                    RemoteConsole.Log("Password is sealed, can not decrypt");
                    throw new JalrotorException("DecryptContainerItem: Item is sealed", VelrivikApiExceptionCode.SealedRight);
                }

                RemoteConsole.Log("Found rights decrypting");
                var rightKeys = this.Operations.UserSensitiveData.UserKey.DecryptDataRight(rights);
                RemoteConsole.Log($"Found item rightKey{rightKeys?.ToString()}");

                // ValueMemo must be Base64; otherwise FormatException is thrown before any logbook
                // entry.
                var password = JalrotorEncryption.Decrypt(rightKeys, Convert.FromBase64String(containerItem.ValueMemo)).GetText();

                // The read is logged only if the parent container is found; otherwise the password
                // is still returned but not recorded.
                var container = userDataAccess.ContainerManager.GetContainer(containerItem.ContainerId);
                if (container != null)
                {
                    userDataAccess.LogbookManager.AddLogbookEntry(JalrotorLogbookEvent.PasswordRead, container, reason);
                }

                return password;
            }
        }

        public int CheckPasswordStrength(string password)
        {
            return PasswordManager.GetPasswordStrengthStatic(password);
        }

        public Task<JalrotorContainer> AddContainer(JalrotorContainer container, Guid? parentOrganisationUnitId)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.AddJalrotorContainer(container, parentOrganisationUnitId);
                }
            });
        }
        
        public Task<JalrotorContainer> UpdateContainer(JalrotorContainer container)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    // Updates need the session user key, so Login must have run first.
                    return userDataAccess.ContainerManager.UpdateContainer(container, this.Operations.UserSensitiveData.UserKey, true, true);
                }
            });
        }
        
        public Task<JalrotorContainer> InitializePasswordContainerWithBaseContainer(JalrotorContainer selectedForm)
        {
            return Task.Run(() =>
            {
                using (var userDataAccess = UserDataAccess)
                {
                    return userDataAccess.ContainerManager.InitializePasswordContainerWithBaseContainer(selectedForm);
                }
            });
        }

        public Task DeleteContainer(JalrotorContainer container)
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
                    userDataAccess.ContainerManager.ForceContainerResync(containerId);
                }
            });
        }

    }
}
