// Stand-in for the app's server: synchronisation (PROTOCOL.md "Sync, in short"). Changes from the server compare the
// client's keys with the rows the user may read; changes to the server are applied row by row with a result per
// transaction; migrated keys hand out the server's current keys. Answers longer than PageSize rows come in pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MtoEncryptionLibV2.MtoEncryption;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelrivikApi;
using VelrivikApi.Data;
using VelrivikApi.Data.DataKeys;
using VelrivikApi.Data.Enums;
using VelrivikApi.Synchronization;

namespace VelrivikServer
{
    internal static class Sync
    {
        /// <summary>One row the user may read: its class, identity (a second id for bindings and rights), time stamp and DTO.</summary>
        private class Row
        {
            public VelrivikEntityClass Class;
            public (Guid, Guid) Identity;
            public DateTime Stamp;
            public object Dto;
        }

        /// <summary>The VelrivikSyncServerChanges lists of each entity class ("Containers" → ContainersToAdd/ContainersToUpdate).</summary>
        private static readonly Dictionary<VelrivikEntityClass, string> Lists = new Dictionary<VelrivikEntityClass, string>
        {
            [VelrivikEntityClass.Container] = "Containers", [VelrivikEntityClass.ContainerItem] = "ContainerItems",
            [VelrivikEntityClass.Tag] = "Tags", [VelrivikEntityClass.OrganisationUnitUser] = "Users",
            [VelrivikEntityClass.OrganisationUnitGroup] = "Groups", [VelrivikEntityClass.Role] = "Roles", [VelrivikEntityClass.DataTag] = "DataTags",
            [VelrivikEntityClass.DataRight] = "DataRights", [VelrivikEntityClass.DataBinding] = "DataBindings",
            [VelrivikEntityClass.Policy] = "Policies", [VelrivikEntityClass.Option] = "Options",
            [VelrivikEntityClass.DataImage] = "DataImages", [VelrivikEntityClass.TemplateGroup] = "TemplateGroups"
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(ServerHost.JsonSettings);

        private static IEnumerable<Row> ReadableRows(Db db, UserRow user)
        {
            HashSet<Guid> readable = db.Readable(user);
            Row R(VelrivikEntityClass c, Guid id, DateTime stamp, object dto, Guid id2 = default) =>
                new Row { Class = c, Identity = (id, id2), Stamp = stamp, Dto = dto };

            yield return R(VelrivikEntityClass.OrganisationUnitUser, user.Id, user.Dto.TimeStampUtc, user.Dto);
            foreach (GroupRow g in db.Groups.Where(g => readable.Contains(g.Id)))
                yield return R(VelrivikEntityClass.OrganisationUnitGroup, g.Id, g.Dto.TimeStampUtc, g.Dto);
            foreach (GroupRow g in db.Groups.Where(g => readable.Contains(g.Role.Id)))
                yield return R(VelrivikEntityClass.Role, g.Role.Id, g.Role.TimeStampUtc, g.Role);
            foreach (VelrivikContainer c in db.Containers.Values.Where(c => readable.Contains(c.Id)))
                yield return R(VelrivikEntityClass.Container, c.Id, c.TimeStampUtc, c);
            foreach (VelrivikContainerItem i in db.Items.Values.Where(i => readable.Contains(i.Id)))
                yield return R(VelrivikEntityClass.ContainerItem, i.Id, i.TimeStampUtc, i);
            foreach (VelrivikDataRight r in db.Rights.Where(r => readable.Contains(r.DataId)))
                yield return R(VelrivikEntityClass.DataRight, r.DataId, r.TimeStampUtc, r, r.LegitimateId);
            foreach (VelrivikDataBinding b in db.Bindings.Where(b => readable.Contains(b.DataId) && readable.Contains(b.ParentDataId)))
                yield return R(VelrivikEntityClass.DataBinding, b.DataId, b.TimeStampUtc, b, b.ParentDataId);
            foreach (VelrivikDataTag t in db.DataTags.Where(t => readable.Contains(t.DataId)))
                yield return R(VelrivikEntityClass.DataTag, t.Id, t.TimeStampUtc, t);
            foreach (VelrivikTag t in db.Tags.Values)
                yield return R(VelrivikEntityClass.Tag, t.Id, t.TimeStampUtc, t);
            foreach (VelrivikPolicy p in db.Policies.Values)
                yield return R(VelrivikEntityClass.Policy, p.Id, p.TimeStampUtc, p);
            foreach (VelrivikOption o in db.Options)
                yield return R(VelrivikEntityClass.Option, o.Id, o.TimeStampUtc, o);
            foreach (VelrivikDataImage i in db.DataImages.Values)
                yield return R(VelrivikEntityClass.DataImage, i.Id, i.TimeStampUtc, i);
            foreach (VelrivikTemplateGroup t in db.TemplateGroups.Where(t => readable.Contains(t.OrganisationUnitId)))
                yield return R(VelrivikEntityClass.TemplateGroup, t.Id, t.TimeStampUtc, t);
        }

        private static (VelrivikEntityClass, (Guid, Guid)) KeyOf(VelrivikKey key)
        {
            switch (key)
            {
                case ObjectWithIdKey k: return (k.EntityClass, (k.Id, Guid.Empty));
                case DataBindingKey k: return (k.EntityClass, (k.DataId, k.ParentDataId));
                case DataRightKey k: return (k.EntityClass, (k.DataId, k.LegitimateId));
                case CredentialCheckKey k: return (k.EntityClass, (k.ContainerId, Guid.Empty));
                default: throw new Fault(VelrivikApiExceptionCode.Unspecified, "Unknown key type");
            }
        }

        /// <summary>
        /// Rows the client lacks are added, rows it holds older (or asks for again) are updated, and client rows the user
        /// may no longer read, or the server no longer has, are deleted. The deletions come with the first page.
        /// </summary>
        public static object Changes(ServerSettings settings, Session s, List<VelrivikKey> allClientKeys, List<VelrivikKey> requiredResyncKeys)
        {
            var client = (allClientKeys ?? new List<VelrivikKey>()).GroupBy(KeyOf).ToDictionary(g => g.Key, g => g.First());
            var resync = new HashSet<(VelrivikEntityClass, (Guid, Guid))>((requiredResyncKeys ?? new List<VelrivikKey>()).Select(KeyOf));
            List<Row> rows = ReadableRows(s.Db, s.User).ToList();
            Dictionary<Guid, DateTime> known = s.Db.KnownBy(s.User);

            var pages = new List<VelrivikSyncServerChanges> { NewPage() };
            int count = 0;
            foreach (Row row in rows)
            {
                var key = (row.Class, row.Identity);
                bool clientHasIt = client.TryGetValue(key, out VelrivikKey clientKey);
                bool send = !clientHasIt || clientKey.TimeStampUtc < row.Stamp || resync.Contains(key);
                if ((send || clientKey.TimeStampUtc == row.Stamp) && row.Dto is VelrivikData)
                    known[row.Identity.Item1] = row.Stamp;
                if (!send)
                    continue;
                if (count++ == settings.PageSize)
                {
                    pages.Add(NewPage());
                    count = 1;
                }
                string list = Lists[row.Class] + (clientHasIt ? "ToUpdate" : "ToAdd");
                ((IList)typeof(VelrivikSyncServerChanges).GetProperty(list).GetValue(pages.Last())).Add(row.Dto);
            }
            var rowKeys = new HashSet<(VelrivikEntityClass, (Guid, Guid))>(rows.Select(r => (r.Class, r.Identity)));
            pages[0].DataToDelete.AddRange(client.Where(c => !rowKeys.Contains(c.Key)).Select(c => c.Value));
            return Paged(s, pages, (page, id, more) =>
            {
                page.ChangesId = id;
                page.HasMoreResults = more;
            });
        }

        private static VelrivikSyncServerChanges NewPage()
        {
            var page = new VelrivikSyncServerChanges { DataToDelete = new List<VelrivikKey>() };
            foreach (var list in typeof(VelrivikSyncServerChanges).GetProperties().Where(p => p.Name.EndsWith("ToAdd") || p.Name.EndsWith("ToUpdate")))
                list.SetValue(page, Activator.CreateInstance(list.PropertyType));
            return page;
        }

        /// <summary>Returns the first page; the others are kept (as they are now) in the session under a new id.</summary>
        private static object Paged<T>(Session s, List<T> pages, Action<T, Guid, bool> setPaging)
        {
            Guid id = Guid.NewGuid();
            for (int i = 0; i < pages.Count; i++)
                setPaging(pages[i], id, i < pages.Count - 1);
            if (pages.Count > 1)
                s.Pages[id] = new Queue<object>(pages.Skip(1).Select(p => JToken.FromObject(p, Serializer)));
            return pages[0];
        }

        /// <summary>The next page of a paged answer; null when the session holds no more pages under that id.</summary>
        public static object NextPage(Session s, Guid id)
        {
            if (!s.Pages.TryGetValue(id, out Queue<object> pages))
                return null;
            object page = pages.Dequeue();
            if (pages.Count == 0)
                s.Pages.Remove(id);
            return page;
        }

        /// <summary>For each requested id the user may read and whose key is a current one: that key, encrypted for the user.</summary>
        public static object MigratedKeys(ServerSettings settings, Session s, VelrivikGetMigratedKeysArgs args)
        {
            Db db = s.Db;
            HashSet<Guid> readable = db.Readable(s.User);
            VelrivikGetMigratedDataKeyInstruction Instruction(Guid id, byte[] publicKey, byte[] key) => new VelrivikGetMigratedDataKeyInstruction
            {
                DataId = id, PublicKey = publicKey,
                DecryptionInstruction = new VelrivikDecryptionInstruction
                {
                    LegitimateId = s.User.Id, EncryptedKey = MtoEncryption.EncryptWithPublicKey(s.User.Dto.PublicKey, key)
                }
            };
            var all = new List<(int List, VelrivikGetMigratedDataKeyInstruction Instruction)>();
            all.AddRange((args.UserIdsWithOldKey ?? new List<Guid>()).Where(id => id == s.User.Id)
                .Select(id => (0, Instruction(id, s.User.Dto.PublicKey, s.User.PrivateKey))));
            all.AddRange(db.Groups.Where(g => readable.Contains(g.Role.Id) && (args.RoleIdsWithOldKey ?? new List<Guid>()).Contains(g.Role.Id))
                .Select(g => (1, Instruction(g.Role.Id, g.Role.PublicKey, g.RolePrivateKey))));
            all.AddRange(db.Groups.Where(g => readable.Contains(g.Id) && (args.GroupIdsWithOldKey ?? new List<Guid>()).Contains(g.Id))
                .Select(g => (2, Instruction(g.Id, g.Dto.PublicKey, g.PrivateKey))));
            all.AddRange((args.ContainerItemIdsWithOldKey ?? new List<Guid>())
                .Where(id => readable.Contains(id) && db.DataKeys.ContainsKey(id) && db.Items[id].EncryptionKeyType != ServerState.KeyTypeNormal)
                .Select(id => (3, Instruction(id, db.Items[id].PublicKey, db.DataKeys[id]))));

            var pages = all.Select((x, i) => (x, i)).GroupBy(x => x.i / settings.PageSize).Select(page => new VelrivikGetMigratedKeysResult
            {
                UserKeyInstructions = page.Where(p => p.x.List == 0).Select(p => p.x.Instruction).ToList(),
                RoleKeyInstructions = page.Where(p => p.x.List == 1).Select(p => p.x.Instruction).ToList(),
                GroupKeyInstructions = page.Where(p => p.x.List == 2).Select(p => p.x.Instruction).ToList(),
                ContainerItemKeyInstructions = page.Where(p => p.x.List == 3).Select(p => p.x.Instruction).ToList()
            }).ToList();
            if (pages.Count == 0)
                pages.Add(new VelrivikGetMigratedKeysResult
                {
                    UserKeyInstructions = new List<VelrivikGetMigratedDataKeyInstruction>(), RoleKeyInstructions = new List<VelrivikGetMigratedDataKeyInstruction>(),
                    GroupKeyInstructions = new List<VelrivikGetMigratedDataKeyInstruction>(), ContainerItemKeyInstructions = new List<VelrivikGetMigratedDataKeyInstruction>()
                });
            return Paged(s, pages, (page, id, more) =>
            {
                page.MigratedKeysId = id;
                page.HasMoreResults = more;
            });
        }

        /// <summary>Grants the rights a template group asked for on a new data object (and its items), with the data keys the creator holds.</summary>
        public static void ResolvePendingRights(Session s, Guid dataId)
        {
            Db db = s.Db;
            if (!db.PendingRights.TryGetValue(dataId, out List<Guid> legitimates))
                return;
            db.PendingRights.Remove(dataId);
            List<Guid> ids = db.Items.Values.Where(i => i.ContainerId == dataId).Select(i => i.Id).Prepend(dataId).ToList();
            foreach (Guid legitimateId in legitimates)
                foreach (Guid id in ids.Where(id => !db.Rights.Any(r => r.DataId == id && r.LegitimateId == legitimateId)))
                {
                    byte[] publicKey = db.PublicKeyOf(legitimateId);
                    byte[] rightKey = db.Rights.FirstOrDefault(r => r.DataId == id && r.LegitimateId == s.User.Id && r.RightKey != null)?.RightKey;
                    db.Rights.Add(new VelrivikDataRight
                    {
                        DataId = id, LegitimateId = legitimateId, LegitimatePublicKey = publicKey, Rights = VelrivikRights.RightAll,
                        RightKey = rightKey == null ? null : MtoEncryption.EncryptWithPublicKey(publicKey, MtoEncryption.Decrypt(s.User.PrivateKey, rightKey)),
                        HasRightKey = rightKey != null, TimeStampUtc = DateTime.UtcNow
                    });
                }
        }

        public static object ToServer(Session s, VelrivikSyncToServerArgs args)
        {
            var apply = new ToServerRun(s);
            foreach (VelrivikTag tag in args.Tags ?? new List<VelrivikTag>())
                apply.Tag(tag);
            foreach (VelrivikContainer container in args.Containers ?? new List<VelrivikContainer>())
                apply.Container(container);
            foreach (VelrivikLogbook entry in args.LogbookEntries ?? new List<VelrivikLogbook>())
            {
                // The client sends its whole logbook each time: an entry is stored once.
                entry.OrganisationUnit = null;
                s.Db.Logbook.RemoveAll(l => l.Id == entry.Id);
                s.Db.Logbook.Add(entry);
                apply.Ok(entry.TransactionId, VelrivikSyncOperation.Logging);
            }
            foreach (KeyValuePair<Guid, Guid> pair in args.TemplateGroupsForNewData ?? new Dictionary<Guid, Guid>())
            {
                VelrivikTemplateGroup group = s.Db.TemplateGroups.FirstOrDefault(t => t.Id == pair.Value);
                if (group != null)
                    s.Db.PendingRights[apply.ServerId(VelrivikEntityClass.Container, pair.Key)] = new List<Guid> { s.Db.LegitimateOf(group.OrganisationUnitId) };
            }
            return apply.Result;
        }

        /// <summary>One sync/toserver call: applies the rows sent, fills the id map and the protocol.</summary>
        private class ToServerRun
        {
            private readonly Session _s;
            private readonly Db _db;
            private readonly Dictionary<Guid, DateTime> _known;
            private readonly DateTime _now = DateTime.UtcNow;
            public readonly VelrivikSyncToServerResult Result = new VelrivikSyncToServerResult { IdMap = new VelrivikIdMap(), Protocol = new VelrivikSyncProtocol() };

            public ToServerRun(Session s)
            {
                _s = s;
                _db = s.Db;
                _known = s.Db.KnownBy(s.User);
            }

            private enum Kind { None, Add, Update, Delete }

            private static Kind KindOf(VelrivikSyncOperation op)
            {
                switch (op)
                {
                    case VelrivikSyncOperation.None: return Kind.None;
                    case VelrivikSyncOperation.Add: case VelrivikSyncOperation.TagAdd: case VelrivikSyncOperation.Create: return Kind.Add;
                    case VelrivikSyncOperation.Delete: case VelrivikSyncOperation.DeleteThenCheckConflict: case VelrivikSyncOperation.UserDelete: return Kind.Delete;
                    default: return Kind.Update;
                }
            }

            public void Ok(Guid transactionId, VelrivikSyncOperation executed, bool requireResync = false) =>
                Result.Protocol.Protocol[transactionId] = requireResync
                    ? new VelrivikTransactionResultSuccessRequireResync { ExecutedSyncOperation = executed }
                    : new VelrivikTransactionResultSuccess { ExecutedSyncOperation = executed };

            private void Error(Guid transactionId, VelrivikApiExceptionCode code, string message) =>
                Result.Protocol.Protocol[transactionId] = new VelrivikTransactionResultError { ExceptionCode = code, Message = message };

            public Guid ServerId(VelrivikEntityClass entityClass, Guid clientId) =>
                Result.IdMap.IdMap.TryGetValue(entityClass, out var map) && map.TryGetValue(clientId, out Guid serverId) ? serverId : clientId;

            /// <summary>A new row keeps the client's id unless the server has it already; then it gets a new one, in the id map.</summary>
            private Guid NewId(VelrivikEntityClass entityClass, Guid clientId, bool taken)
            {
                if (!taken && clientId != Guid.Empty)
                    return clientId;
                Guid serverId = Guid.NewGuid();
                if (!Result.IdMap.IdMap.ContainsKey(entityClass))
                    Result.IdMap.IdMap[entityClass] = new Dictionary<Guid, Guid>();
                Result.IdMap.IdMap[entityClass][clientId] = serverId;
                return serverId;
            }

            /// <summary>A change based on an older state than the server's: the row changed since this user's client last had it.</summary>
            private bool IsStale(VelrivikSyncOperation op, Guid id, DateTime serverStamp) =>
                (op == VelrivikSyncOperation.UpdateThenCheckConflict || op == VelrivikSyncOperation.DeleteThenCheckConflict)
                && _known.TryGetValue(id, out DateTime known) && known != serverStamp;

            private static bool AddsIfMissing(VelrivikSyncOperation op) =>
                op == VelrivikSyncOperation.AddOrUpdate || op == VelrivikSyncOperation.AddOrUpdateIfTimestampNewer
                || op == VelrivikSyncOperation.Set || op == VelrivikSyncOperation.ForceUpdate;

            /// <summary>Stores the row as sent, without its nested rows, under the server id and the client's time stamp.</summary>
            private T Store<T>(T data, Guid id) where T : VelrivikData
            {
                data.Id = id;
                data.ParentDataBindings = data.ChildDataBindings = null;
                data.DataRights = null;
                data.DataTags = null;
                data.LogbookEntries = null;
                data.ChangedOrganisationUnit = null;
                data.ChangedOrganisationUnitId = _s.User.Id;
                data.SyncOperation = VelrivikSyncOperation.None;
                if (data.TimeStampUtc == default)
                    data.TimeStampUtc = _now;
                _known[id] = data.TimeStampUtc;
                return data;
            }

            /// <summary>
            /// Applies one data row: add, update or delete, with the right the user needs on it (or on its container)
            /// and the conflict check. Returns the row's server id where the row exists afterwards, else null.
            /// </summary>
            private Guid? Apply<T>(T data, VelrivikEntityClass entityClass, Dictionary<Guid, T> rows, Guid rightsOn, Action<Guid> delete) where T : VelrivikData
            {
                VelrivikSyncOperation op = data.SyncOperation;
                Kind kind = KindOf(op);
                rows.TryGetValue(data.Id, out T existing);
                if (kind == Kind.None)
                    return existing?.Id;
                if (kind == Kind.Add || (existing == null && AddsIfMissing(op)))
                {
                    // A new container gets an id of the server's: the client's is temporary (the client swaps it in its
                    // store and then asks for the container's pending rights).
                    Guid id = NewId(entityClass, data.Id, existing != null || entityClass == VelrivikEntityClass.Container);
                    rows[id] = Store(data, id);
                    Ok(data.TransactionId, VelrivikSyncOperation.Create);
                    return id;
                }
                if (existing == null)
                {
                    if (kind == Kind.Delete)
                        Ok(data.TransactionId, VelrivikSyncOperation.Delete);
                    else
                        Error(data.TransactionId, VelrivikApiExceptionCode.Unspecified, $"{entityClass} {data.Id} does not exist on the server");
                    return null;
                }
                if (rightsOn != Guid.Empty && !_db.Has(_s.User, rightsOn, kind == Kind.Delete ? VelrivikRights.RightDelete : VelrivikRights.RightWrite))
                {
                    Error(data.TransactionId, VelrivikApiExceptionCode.AccessDenied, $"No right to change {entityClass} {data.Id}");
                    return existing.Id;
                }
                if (IsStale(op, existing.Id, existing.TimeStampUtc))
                {
                    Error(data.TransactionId, VelrivikApiExceptionCode.Unspecified,
                        $"Conflict: {entityClass} {data.Id} was changed on the server at {existing.TimeStampUtc:O}");
                    return existing.Id;
                }
                if (kind == Kind.Delete)
                {
                    delete(existing.Id);
                    _known.Remove(existing.Id);
                    Ok(data.TransactionId, VelrivikSyncOperation.Delete);
                    return null;
                }
                rows[existing.Id] = Store(data, existing.Id);
                Ok(data.TransactionId, VelrivikSyncOperation.Update);
                return existing.Id;
            }

            public void Tag(VelrivikTag tag)
            {
                // A new tag with the name of a server tag is that tag.
                VelrivikTag sameName = _db.Tags.Values.FirstOrDefault(t => string.Equals(t.Name, tag.Name, StringComparison.OrdinalIgnoreCase));
                if (KindOf(tag.SyncOperation) == Kind.Add && sameName != null)
                {
                    Result.IdMap.IdMap.TryAdd(VelrivikEntityClass.Tag, new Dictionary<Guid, Guid>());
                    Result.IdMap.IdMap[VelrivikEntityClass.Tag][tag.Id] = sameName.Id;
                    Ok(tag.TransactionId, VelrivikSyncOperation.Create, requireResync: true);
                    return;
                }
                Apply(tag, VelrivikEntityClass.Tag, _db.Tags, Guid.Empty, id =>
                {
                    _db.Tags.Remove(id);
                    _db.DataTags.RemoveAll(t => t.TagId == id);
                });
            }

            public void Container(VelrivikContainer container)
            {
                Guid clientId = container.Id;
                bool isNew = KindOf(container.SyncOperation) == Kind.Add;
                List<VelrivikContainerItem> items = container.Items ?? new List<VelrivikContainerItem>();
                List<VelrivikDataRight> rights = container.DataRights ?? new List<VelrivikDataRight>();
                List<VelrivikDataTag> dataTags = container.DataTags ?? new List<VelrivikDataTag>();
                List<VelrivikDataBinding> bindings = container.ParentDataBindings ?? new List<VelrivikDataBinding>();
                container.Items = null;
                container.BaseContainer = null;
                Guid? id = Apply(container, VelrivikEntityClass.Container, _db.Containers, isNew ? Guid.Empty : clientId, DeleteContainer);
                if (id == null)
                    return;

                Rights(rights, clientId, id.Value, isNew);
                foreach (VelrivikContainerItem item in items)
                {
                    Guid itemClientId = item.Id;
                    List<VelrivikDataRight> itemRights = item.DataRights ?? new List<VelrivikDataRight>();
                    item.ContainerId = id.Value;
                    item.Container = null;
                    item.BaseContainerItem = null;
                    bool itemIsNew = KindOf(item.SyncOperation) == Kind.Add;
                    Guid? itemId = Apply(item, VelrivikEntityClass.ContainerItem, _db.Items, itemIsNew ? Guid.Empty : id.Value, DeleteItem);
                    if (itemId != null)
                        Rights(itemRights, itemClientId, itemId.Value, isNew || itemIsNew);
                }
                foreach (VelrivikDataTag dataTag in dataTags)
                {
                    Kind kind = KindOf(dataTag.SyncOperation);
                    _db.DataTags.RemoveAll(t => t.Id == dataTag.Id);
                    if (kind == Kind.Add || kind == Kind.Update)
                    {
                        dataTag.Id = NewId(VelrivikEntityClass.DataTag, dataTag.Id, _db.DataTags.Any(t => t.Id == dataTag.Id));
                        dataTag.DataId = id.Value;
                        dataTag.TagId = ServerId(VelrivikEntityClass.Tag, dataTag.TagId);
                        dataTag.Tag = null;
                        dataTag.OrganisationUnit = null;
                        _db.DataTags.Add(dataTag);
                    }
                    if (kind != Kind.None)
                        Ok(dataTag.TransactionId, kind == Kind.Delete ? VelrivikSyncOperation.Delete : kind == Kind.Add ? VelrivikSyncOperation.Create : VelrivikSyncOperation.Update);
                }
                foreach (VelrivikDataBinding binding in bindings)
                {
                    Kind kind = KindOf(binding.SyncOperation);
                    _db.Bindings.RemoveAll(b => b.DataId == id.Value && b.ParentDataId == binding.ParentDataId);
                    if (kind == Kind.Add || kind == Kind.Update)
                    {
                        binding.DataId = id.Value;
                        binding.Data = binding.ParentData = null;
                        _db.Bindings.Add(binding);
                    }
                    if (kind != Kind.None)
                        Ok(binding.TransactionId, kind == Kind.Delete ? VelrivikSyncOperation.Delete : kind == Kind.Add ? VelrivikSyncOperation.Create : VelrivikSyncOperation.Update);
                }
            }

            /// <summary>Rights come with new data only; on existing data they need the right to change rights.</summary>
            private void Rights(List<VelrivikDataRight> rights, Guid clientDataId, Guid dataId, bool isNewData)
            {
                foreach (VelrivikDataRight right in rights)
                {
                    Kind kind = KindOf(right.SyncOperation);
                    if (kind == Kind.None)
                        continue;
                    if (!isNewData && !_db.Has(_s.User, dataId, VelrivikRights.RightRight))
                    {
                        Error(right.TransactionId, VelrivikApiExceptionCode.AccessDenied, $"No right to change the rights of {dataId}");
                        continue;
                    }
                    right.DataId = right.DataId == clientDataId ? dataId : right.DataId;
                    _db.Rights.RemoveAll(r => r.DataId == right.DataId && r.LegitimateId == right.LegitimateId);
                    if (kind != Kind.Delete)
                    {
                        right.Data = right.Legitimate = null;
                        right.Seal = null;
                        right.LegitimatePublicKey = right.LegitimatePublicKey ?? _db.PublicKeyOf(right.LegitimateId);
                        right.TimeStampUtc = right.TimeStampUtc == default ? _now : right.TimeStampUtc;
                        _db.Rights.Add(right);
                    }
                    Ok(right.TransactionId, kind == Kind.Delete ? VelrivikSyncOperation.Delete : VelrivikSyncOperation.Update);
                }
            }

            private void DeleteContainer(Guid id)
            {
                foreach (Guid itemId in _db.Items.Values.Where(i => i.ContainerId == id).Select(i => i.Id).ToList())
                    DeleteItem(itemId);
                _db.Containers.Remove(id);
                _db.Rights.RemoveAll(r => r.DataId == id);
                _db.Bindings.RemoveAll(b => b.DataId == id || b.ParentDataId == id);
                _db.DataTags.RemoveAll(t => t.DataId == id);
            }

            private void DeleteItem(Guid id)
            {
                _db.Items.Remove(id);
                _db.DataKeys.Remove(id);
                _db.Rights.RemoveAll(r => r.DataId == id);
            }
        }
    }
}
