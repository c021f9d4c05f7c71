// Stand-in for the app's server: its in-memory state, made at start from the seed. The server makes every key the
// client expects with the encryption stand-in: a key pair per user, group and group's role (a user's private key stored
// under the user's password), a data key per container for its secret values, and right keys encrypted for each
// legitimate. The legitimates are the users and roles: what goes to a group goes to the group's role, which each member
// holds (the client opens data with its own key and its roles' keys only).
// Rows are kept as the VelrivikApi DTOs the client receives, without nested collections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using MtoEncryptionLibV2.MtoEncryption;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;

namespace VelrivikServer
{
    public class ServerState
    {
        /// <summary>Every request works on the state under this lock.</summary>
        public readonly object Lock = new object();
        public readonly List<Db> Databases = new List<Db>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<Guid, PendingLogin> PendingLogins = new Dictionary<Guid, PendingLogin>();

        /// <summary>Key types of MtoEncryptionLibV2.Keys.MtoKeyType, as the DTOs carry them.</summary>
        internal const int KeyTypeNormal = 0, KeyTypeSymmetric = 1, KeyTypeRsa2048 = 2;
        private static readonly string[] SecretItemTypes = { "Password", "SecurePassword", "Secret" };

        public static ServerState Load(string seedPath)
        {
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath));
            var state = new ServerState();
            DateTime now = DateTime.UtcNow;
            foreach (SeedDatabase seedDb in seed.Databases)
                state.Databases.Add(MakeDatabase(seedDb, now));
            return state;
        }

        /// <summary>The same name gives the same id at every start, so a client's rows stay the server's rows.</summary>
        internal static Guid IdOf(params string[] parts)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", parts))));
        }

        private static Db MakeDatabase(SeedDatabase s, DateTime now)
        {
            var db = new Db { Name = s.Name, Id = IdOf(s.Name), Active = s.Active, EncryptionVersion = s.EncryptionVersion };
            IMtoEncryptionCollection crypto = s.EncryptionVersion.ToMtoEncryptionVersion().CreateEncryptionCollection();
            foreach (SeedUser u in s.Users)
            {
                var keys = crypto.GenerateKeyPair();
                var user = new UserRow
                {
                    Password = u.Password, TotpSecret = u.TotpSecret, PrivateKey = keys.DecryptionKey,
                    Dto = new VelrivikOrganisationUnitUser
                    {
                        Id = IdOf(s.Name, "user", u.UserName), UserName = u.UserName, FirstName = u.FirstName, LastName = u.LastName,
                        PublicKey = keys.EncryptionKey, EncryptionKeyType = KeyTypeRsa2048, HasToChangePasswordOnNextLogin = u.MustChangePassword,
                        LastPasswordChangeUtc = now, TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
                    }
                };
                db.Users.Add(user);
                db.Rights.Add(new VelrivikDataRight
                {
                    DataId = user.Id, LegitimateId = user.Id, LegitimatePublicKey = keys.EncryptionKey, Rights = VelrivikRights.RightAll,
                    RightKey = MtoEncryption.EncryptWithPassword(Encoding.UTF8.GetBytes(u.Password), keys.DecryptionKey), HasRightKey = true,
                    OwnerRight = true, TimeStampUtc = now
                });
            }
            foreach (SeedGroup g in s.Groups)
            {
                var keys = crypto.GenerateKeyPair();
                var roleKeys = crypto.GenerateKeyPair();
                var group = new GroupRow
                {
                    PrivateKey = keys.DecryptionKey, Members = g.Members.Select(m => db.User(m).Id).ToList(),
                    Dto = new VelrivikOrganisationUnitGroup
                    {
                        Id = IdOf(s.Name, "group", g.Name), GroupName = g.Name, PublicKey = keys.EncryptionKey, EncryptionKeyType = KeyTypeRsa2048,
                        TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
                    },
                    // Its own id: the client keeps groups and roles in one table.
                    RolePrivateKey = roleKeys.DecryptionKey,
                    Role = new VelrivikRole
                    {
                        Id = IdOf(s.Name, "role", g.Name), RoleName = g.Name, PublicKey = roleKeys.EncryptionKey, EncryptionKeyType = KeyTypeRsa2048,
                        TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
                    }
                };
                db.Groups.Add(group);
                // The group's private key reaches each member as a right key under the member's public key; members may
                // add data to the group (the client's add and move check the append right on a unit other than the user).
                foreach (UserRow member in group.Members.Select(id => db.User(id)))
                    db.Rights.Add(new VelrivikDataRight
                    {
                        DataId = group.Id, LegitimateId = member.Id, LegitimatePublicKey = member.Dto.PublicKey, Rights = VelrivikRights.RightRead | VelrivikRights.RightAppend,
                        RightKey = MtoEncryption.EncryptWithPublicKey(member.Dto.PublicKey, keys.DecryptionKey), HasRightKey = true, TimeStampUtc = now
                    });
                // So is the private key of the group's role (the legitimate of what goes to the group).
                foreach (UserRow member in group.Members.Select(id => db.User(id)))
                    db.Rights.Add(new VelrivikDataRight
                    {
                        DataId = group.Role.Id, LegitimateId = member.Id, LegitimatePublicKey = member.Dto.PublicKey, Rights = VelrivikRights.RightRead,
                        RightKey = MtoEncryption.EncryptWithPublicKey(member.Dto.PublicKey, roleKeys.DecryptionKey), HasRightKey = true, TimeStampUtc = now
                    });
                foreach (UserRow member in group.Members.Select(id => db.User(id)))
                    db.Bind(member.Id, VelrivikEntityObjectType.OrganisationUnitUser, group.Id, VelrivikEntityObjectType.OrganisationUnitGroup, now);
            }
            foreach (SeedGroup g in s.Groups.Where(g => g.Parent != null))
                db.Bind(db.Group(g.Name).Id, VelrivikEntityObjectType.OrganisationUnitGroup, db.Group(g.Parent).Id, VelrivikEntityObjectType.OrganisationUnitGroup, now);
            // Every database has the system tag that marks a user's favourites.
            foreach (SeedTag t in s.Tags.Prepend(new SeedTag { Name = "SysTagFavorite", SystemTag = true }))
                db.Tags[IdOf(s.Name, "tag", t.Name)] = new VelrivikTag
                {
                    Id = IdOf(s.Name, "tag", t.Name), Name = t.Name, Color = t.Color, SystemTag = t.SystemTag, TimeStampUtc = now,
                    DataStates = VelrivikDataStates.Valid
                };
            foreach (SeedContainer c in s.Containers)
                AddContainer(db, crypto, c, now);
            foreach (SeedPolicy p in s.Policies)
            {
                p.Id = IdOf(s.Name, "policy", p.Category);
                p.TimeStampUtc = now;
                db.Policies[p.Category] = JsonConvert.DeserializeObject<VelrivikPolicy>(JsonConvert.SerializeObject(p));
            }
            // DatabaseId is the database's own id; the other options come from the seed.
            foreach (KeyValuePair<string, JToken> o in new Dictionary<string, JToken>(s.Options) { ["DatabaseId"] = db.Id.ToString() })
            {
                VelrivikOption option = o.Value.Type == JTokenType.Boolean ? new VelrivikOptionBoolean { ValueBoolean = (bool)o.Value }
                    : o.Value.Type == JTokenType.Integer ? new VelrivikOptionInteger { ValueInteger = (int)o.Value }
                    : (VelrivikOption)new VelrivikOptionString { ValueString = (string)o.Value };
                option.Id = IdOf(s.Name, "option", o.Key);
                option.Name = o.Key;
                option.Category = "User";
                option.Group = o.Key.StartsWith("UserRightOption") ? VelrivikOptionGroup.OptionGroupUserRights : VelrivikOptionGroup.OptionGroupSystem;
                option.TimeStampUtc = now;
                db.Options.Add(option);
            }
            foreach (SeedTemplateGroup t in s.TemplateGroups)
                db.TemplateGroups.Add(new VelrivikTemplateGroup
                {
                    Id = IdOf(s.Name, "templategroup", t.Name), Name = t.Name, OrganisationUnitId = db.OrganisationUnitId(t.OrganisationUnit),
                    ParentGroupId = t.Parent == null ? (Guid?)null : IdOf(s.Name, "templategroup", t.Parent), TimeStampUtc = now
                });
            foreach (SeedDataImage i in s.DataImages)
            {
                Guid id = IdOf(s.Name, "dataimage", i.Name);
                db.DataImages[id] = new VelrivikDataImage
                {
                    Id = id, Name = i.Name, SearchValue = i.SearchValue, IconSize = i.Icon?.Length ?? 0, LogoSize = i.Logo?.Length ?? 0,
                    TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
                };
                db.ImageBytes[id] = (i.Icon, i.Logo);
            }
            return db;
        }

        private static void AddContainer(Db db, IMtoEncryptionCollection crypto, SeedContainer c, DateTime now)
        {
            Guid id = IdOf(db.Name, "container", c.Name);
            VelrivikContainer form = c.Form == null ? null : db.Containers[IdOf(db.Name, "container", c.Form)];
            db.Containers[id] = new VelrivikContainer
            {
                Id = id, Name = c.Name, Description = c.Description, BaseContainerId = form?.Id, ValidTimeStampUtc = c.ValidUntil?.ToUniversalTime(),
                ContainerType = (VelrivikContainerType)Enum.Parse(typeof(VelrivikContainerType), c.ContainerType),
                TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
            };
            Guid parentId = db.OrganisationUnitId(c.Parent);
            db.Bind(id, VelrivikEntityObjectType.Container, parentId, db.Users.Any(u => u.Id == parentId)
                ? VelrivikEntityObjectType.OrganisationUnitUser : VelrivikEntityObjectType.OrganisationUnitGroup, now);
            List<(Guid Id, byte[] PublicKey, VelrivikRights Rights)> legitimates = (c.Rights ?? new List<string> { c.Parent }).Select(entry =>
            {
                string[] parts = entry.Split(':');
                Guid legitimateId = db.LegitimateOf(db.OrganisationUnitId(parts[0]));
                return (legitimateId, db.PublicKeyOf(legitimateId), parts.Length > 1 ? Enum.Parse<VelrivikRights>(parts[1]) : VelrivikRights.RightAll);
            }).ToList();
            foreach (var legitimate in legitimates)
                db.Rights.Add(new VelrivikDataRight
                {
                    DataId = id, LegitimateId = legitimate.Id, LegitimatePublicKey = legitimate.PublicKey, Rights = legitimate.Rights,
                    TimeStampUtc = now
                });
            // One data key per container for its secret values: AES from encryption version 1 on, an RSA pair before.
            var dataKey = crypto.GenerateDataKey();
            byte[] itemPublicKey = crypto.AreDataKeysAsymmetric() ? dataKey.EncryptionKey : null;
            for (int position = 0; position < c.Items.Count; position++)
            {
                SeedItem i = c.Items[position];
                bool secret = SecretItemTypes.Contains(i.Type);
                VelrivikContainerItem baseItem = form == null ? null : db.Items.GetValueOrDefault(IdOf(db.Name, "item", form.Name, i.Name));
                var item = new VelrivikContainerItem
                {
                    Id = IdOf(db.Name, "item", c.Name, i.Name), ContainerId = id, Name = i.Name, Position = position,
                    ContainerItemType = (VelrivikContainerItemType)Enum.Parse(typeof(VelrivikContainerItemType), i.Type),
                    BaseContainerItemId = baseItem?.Id, Mandatory = baseItem?.Mandatory ?? i.Mandatory, MaxLength = baseItem?.MaxLength ?? i.MaxLength,
                    SecretValueRequiredReason = baseItem?.SecretValueRequiredReason ?? i.SecretValueRequiredReason,
                    ListItems = i.Choices, AdditionalData = i.Choices == null ? null : SerializedChoices(i.Choices),
                    TimeStampUtc = now, DataStates = VelrivikDataStates.Valid
                };
                if (secret)
                {
                    // As the client stores a secret: the cipher (base64) in ValueMemo, a placeholder in Value.
                    MtoEncryptedData encrypted = crypto.EncryptData(Encoding.UTF8.GetBytes(i.Value ?? ""), itemPublicKey, () => dataKey.DecryptionKey);
                    item.ValueMemo = Convert.ToBase64String(encrypted.EncryptedValue);
                    item.Value = Guid.NewGuid().ToString();
                    item.PublicKey = itemPublicKey;
                    item.EncryptionKeyType = itemPublicKey == null ? KeyTypeSymmetric : KeyTypeNormal;
                    db.DataKeys[item.Id] = dataKey.DecryptionKey;
                }
                else if (item.ContainerItemType == VelrivikContainerItemType.SingleLineDate)
                    item.ValueDateUtc = i.Value == null ? (DateTime?)null : DateTime.SpecifyKind(DateTime.Parse(i.Value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                else if (item.ContainerItemType == VelrivikContainerItemType.Toggle)
                    item.ValueBool = i.Value == null ? (bool?)null : bool.Parse(i.Value);
                else
                    item.Value = i.Value;
                db.Items[item.Id] = item;
                foreach (var legitimate in legitimates)
                    db.Rights.Add(new VelrivikDataRight
                    {
                        DataId = item.Id, LegitimateId = legitimate.Id, LegitimatePublicKey = legitimate.PublicKey, Rights = legitimate.Rights,
                        RightKey = secret ? MtoEncryption.EncryptWithPublicKey(legitimate.PublicKey, dataKey.DecryptionKey) : null, HasRightKey = secret,
                        TimeStampUtc = now
                    });
            }
            foreach (string tag in c.Tags)
                db.DataTags.Add(new VelrivikDataTag { Id = IdOf(db.Name, "datatag", c.Name, tag), DataId = id, TagId = IdOf(db.Name, "tag", tag), TimeStampUtc = now });
        }

        /// <summary>A choice item's choices as the client's store keeps them in AdditionalData: a BinaryFormatter-serialized List of strings, base64.</summary>
        private static string SerializedChoices(List<string> choices)
        {
            using var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(stream, choices);
#pragma warning restore SYSLIB0011
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    public class Db
    {
        public Guid Id;
        public string Name;
        public bool Active;
        public int EncryptionVersion;
        public readonly List<UserRow> Users = new List<UserRow>();
        public readonly List<GroupRow> Groups = new List<GroupRow>();
        public readonly Dictionary<Guid, VelrivikContainer> Containers = new Dictionary<Guid, VelrivikContainer>();
        public readonly Dictionary<Guid, VelrivikContainerItem> Items = new Dictionary<Guid, VelrivikContainerItem>();
        /// <summary>The plain data key (AES key or RSA private key) of each secret item whose key the server made.</summary>
        public readonly Dictionary<Guid, byte[]> DataKeys = new Dictionary<Guid, byte[]>();
        public readonly List<VelrivikDataRight> Rights = new List<VelrivikDataRight>();
        public readonly List<VelrivikDataBinding> Bindings = new List<VelrivikDataBinding>();
        public readonly List<VelrivikDataTag> DataTags = new List<VelrivikDataTag>();
        public readonly Dictionary<Guid, VelrivikTag> Tags = new Dictionary<Guid, VelrivikTag>();
        public readonly Dictionary<string, VelrivikPolicy> Policies = new Dictionary<string, VelrivikPolicy>();
        public readonly List<VelrivikOption> Options = new List<VelrivikOption>();
        public readonly List<VelrivikTemplateGroup> TemplateGroups = new List<VelrivikTemplateGroup>();
        public readonly Dictionary<Guid, VelrivikDataImage> DataImages = new Dictionary<Guid, VelrivikDataImage>();
        public readonly Dictionary<Guid, (byte[] Icon, byte[] Logo)> ImageBytes = new Dictionary<Guid, (byte[] Icon, byte[] Logo)>();
        public readonly List<VelrivikLogbook> Logbook = new List<VelrivikLogbook>();
        /// <summary>Legitimates that get all rights on a new data object once the client resolves its pending rights.</summary>
        public readonly Dictionary<Guid, List<Guid>> PendingRights = new Dictionary<Guid, List<Guid>>();
        /// <summary>Per user: the time stamp of each row as the user's client last received or sent it (conflict check).</summary>
        public readonly Dictionary<Guid, Dictionary<Guid, DateTime>> Known = new Dictionary<Guid, Dictionary<Guid, DateTime>>();

        public UserRow User(string userName) => Users.First(u => string.Equals(u.Dto.UserName, userName, StringComparison.OrdinalIgnoreCase));
        public UserRow User(Guid id) => Users.First(u => u.Id == id);
        public GroupRow Group(string name) => Groups.First(g => g.Dto.GroupName == name);
        public Guid OrganisationUnitId(string name) => Users.FirstOrDefault(u => u.Dto.UserName == name)?.Id ?? Group(name).Id;
        public byte[] PublicKeyOf(Guid legitimateId) => Users.FirstOrDefault(u => u.Id == legitimateId)?.Dto.PublicKey ?? Groups.FirstOrDefault(g => g.Role.Id == legitimateId)?.Role.PublicKey;
        /// <summary>The legitimate that holds what goes to an organisation unit: a user itself, a group its role.</summary>
        public Guid LegitimateOf(Guid organisationUnitId) => Groups.FirstOrDefault(g => g.Id == organisationUnitId)?.Role.Id ?? organisationUnitId;
        public VelrivikDataRight SelfRight(UserRow user) => Rights.First(r => r.DataId == user.Id && r.LegitimateId == user.Id);
        public Dictionary<Guid, DateTime> KnownBy(UserRow user) => Known.TryGetValue(user.Id, out var known) ? known : Known[user.Id] = new Dictionary<Guid, DateTime>();

        public void Bind(Guid dataId, VelrivikEntityObjectType dataType, Guid parentId, VelrivikEntityObjectType parentType, DateTime now)
        {
            Bindings.Add(new VelrivikDataBinding { DataId = dataId, DataType = dataType, ParentDataId = parentId, ParentDataType = parentType, TimeStampUtc = now });
        }

        /// <summary>The user, the groups the user belongs to and their roles.</summary>
        public HashSet<Guid> LegitimatesOf(UserRow user) => new HashSet<Guid>(Groups.Where(g => g.Members.Contains(user.Id)).SelectMany(g => new[] { g.Id, g.Role.Id })) { user.Id };

        public bool Has(UserRow user, Guid dataId, VelrivikRights rights)
        {
            HashSet<Guid> legitimates = LegitimatesOf(user);
            return Rights.Any(r => r.DataId == dataId && (r.Rights & rights) == rights && legitimates.Contains(r.LegitimateId));
        }

        /// <summary>What the user may read: the user, the user's groups and roles, the containers with a read right and their items.</summary>
        public HashSet<Guid> Readable(UserRow user)
        {
            var readable = LegitimatesOf(user);
            foreach (Guid containerId in Containers.Keys.Where(id => Has(user, id, VelrivikRights.RightRead)).ToList())
            {
                readable.Add(containerId);
                readable.UnionWith(Items.Values.Where(i => i.ContainerId == containerId).Select(i => i.Id));
            }
            return readable;
        }
    }

    public class UserRow
    {
        public VelrivikOrganisationUnitUser Dto;
        public string Password;
        public string TotpSecret;
        public byte[] PrivateKey;
        public int FailedLogins;
        public DateTime? LockedUntilUtc;
        public Guid Id => Dto.Id;
    }

    public class GroupRow
    {
        public VelrivikOrganisationUnitGroup Dto;
        public byte[] PrivateKey;
        public List<Guid> Members;
        public VelrivikRole Role;
        public byte[] RolePrivateKey;
        public Guid Id => Dto.Id;
    }

    public class Session
    {
        public string Token;
        public Db Db;
        public UserRow User;
        public DateTime LastUseUtc;
        /// <summary>The pages of a sync/changes or sync/migratedkeys answer still to be fetched, by ChangesId/MigratedKeysId.</summary>
        public readonly Dictionary<Guid, Queue<object>> Pages = new Dictionary<Guid, Queue<object>>();
    }

    public class PendingLogin
    {
        public Db Db;
        public UserRow User;
        public DateTime ExpiresUtc;
    }
}
