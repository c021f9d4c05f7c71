// Stand-in for the managers of the server API client library's client object (the library is not in the repo and
// no registry serves it): each method is one server call; the routes and JSON shapes are in PROTOCOL.md.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelrivikApi.Data;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;

namespace VelrivikApi.Managers
{
    public class SynchronizationManager
    {
        private readonly VelrivikApi _api;

        internal SynchronizationManager(VelrivikApi api)
        {
            _api = api;
        }

        /// <summary>First page of the changes the client lacks, given the keys of every client row and of those to send again.</summary>
        public Task<VelrivikSyncServerChanges> GetChangesFromServer(List<VelrivikKey> allClientKeys, List<VelrivikKey> requiredResyncKeys)
        {
            return _api.Post<VelrivikSyncServerChanges>("sync/changes", new { AllClientKeys = allClientKeys, RequiredResyncKeys = requiredResyncKeys });
        }

        /// <summary>The next page; null when the server no longer holds the changes.</summary>
        public Task<VelrivikSyncServerChanges> GetNextChanges(Guid changesId)
        {
            return _api.Post<VelrivikSyncServerChanges>("sync/nextchanges", new { ChangesId = changesId });
        }

        public Task<VelrivikSyncToServerResult> SyncToServer(VelrivikSyncToServerArgs args)
        {
            return _api.Post<VelrivikSyncToServerResult>("sync/toserver", args);
        }

        public Task<VelrivikGetMigratedKeysResult> GetMigratedKeys(VelrivikGetMigratedKeysArgs args)
        {
            return _api.Post<VelrivikGetMigratedKeysResult>("sync/migratedkeys", args);
        }

        /// <summary>The next page; null when the server no longer holds the result.</summary>
        public Task<VelrivikGetMigratedKeysResult> GetNextMigratedKeys(Guid migratedKeysId)
        {
            return _api.Post<VelrivikGetMigratedKeysResult>("sync/nextmigratedkeys", new { MigratedKeysId = migratedKeysId });
        }
    }

    public class OptionManager
    {
        private readonly VelrivikApi _api;

        internal OptionManager(VelrivikApi api)
        {
            _api = api;
        }

        /// <summary>The logged-in user's option of that name; null where it has none.</summary>
        public Task<T> GetUserOption<T>(string name) where T : VelrivikOption
        {
            return _api.Post<T>("option/user", new { Name = name });
        }
    }

    public class OrganisationUnitManager
    {
        private readonly VelrivikApi _api;

        internal OrganisationUnitManager(VelrivikApi api)
        {
            _api = api;
        }

        public Task<bool> DoesCurrentUserNeedToChangePassword()
        {
            return _api.Post<bool>("user/needspasswordchange", new { });
        }

        /// <summary>The server re-encrypts the user's private key with the new password; the client keeps its opened key.</summary>
        public Task ChangeCurrentOrganisationUnitUserPassword(string oldPassword, string newPassword)
        {
            return _api.Post<object>("user/changepassword", new { OldPassword = oldPassword, NewPassword = newPassword });
        }
    }

    public class PolicyManager
    {
        private readonly VelrivikApi _api;

        internal PolicyManager(VelrivikApi api)
        {
            _api = api;
        }

        public Task<VelrivikPolicy> GetCategoryPolicy(VelrivikPolicyCategory category)
        {
            return _api.Post<VelrivikPolicy>("policy/category", new { Category = category });
        }
    }

    public class DataBindingManager
    {
        private readonly VelrivikApi _api;

        internal DataBindingManager(VelrivikApi api)
        {
            _api = api;
        }

        /// <summary>The bindings of a data object, only those to parents of the given type where one is given.</summary>
        public async Task<IEnumerable<VelrivikDataBinding>> GetDataBindingsByData(Guid dataId, VelrivikEntityObjectType? parentType)
        {
            return await _api.Post<List<VelrivikDataBinding>>("databinding/bydata", new { DataId = dataId, ParentType = parentType });
        }
    }

    public class DataImageManager
    {
        private readonly VelrivikApi _api;

        internal DataImageManager(VelrivikApi api)
        {
            _api = api;
        }

        public async Task<IList<VelrivikDataImage>> GetDataImageList(VelrivikListFilter filter)
        {
            return await _api.Post<List<VelrivikDataImage>>("dataimage/list", filter);
        }

        public Task<byte[]> GetDataImageIcon(Guid id)
        {
            return _api.Post<byte[]>("dataimage/icon", new { Id = id });
        }

        public Task<byte[]> GetDataImageLogo(Guid id)
        {
            return _api.Post<byte[]>("dataimage/logo", new { Id = id });
        }
    }

    public class PendingRightManager
    {
        private readonly VelrivikApi _api;

        internal PendingRightManager(VelrivikApi api)
        {
            _api = api;
        }

        /// <summary>Lets the server grant the rights that wait on a data object the client has just created.</summary>
        public Task ResolvePendingDataRightTasksByDataId(Guid dataId)
        {
            return _api.Post<object>("pendingright/resolve", new { DataId = dataId });
        }
    }

    /// <summary>
    /// Server push of changes. The events are raised only over a realtime channel, which this stand-in does not
    /// open (AuthenticationManagerV2.IsRealtimeConnected() is false), so they are never raised.
    /// </summary>
    public class RealtimeEventManager
    {
#pragma warning disable CS0067
        public event EventHandler<object> GroupChanged;
        public event EventHandler<object> ContainerChanged;
        public event EventHandler<object> DataBindingChanged;
        public event EventHandler<object> RoleChanged;
        public event EventHandler<object> UserChanged;
#pragma warning restore CS0067
    }
}
