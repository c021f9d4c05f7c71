/*
 * Manages containers and their items in the local store: reading them with items, tags and
 * bindings, turning list filters into database queries, and adding, updating and deleting them
 * inside repository transactions. Add and update share one pipeline: renumber item positions,
 * encrypt secret values and collect one key per secret item name, run CheckContainer, move memo,
 * URL, list and secret values into their storage fields, write the rows and data rights,
 * re-encrypt the collected keys for each legitimate right, then reload through GetContainer. Reads
 * reverse the storage form: FillContainerItems orders items, restores Value from ValueMemo,
 * decodes list items and computes quality, and FillContainers then adds the favorite flag, names
 * and info text. Search composes IQueryable sets with Join, Union, Intersect and Except, so the
 * whole filter runs as one query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using AppUtils;
using AppUtils.Exceptions;
using AppUtils.Extensions;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using VelrivikApi;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Handler;
using OfflineAccessDataLayer.Sync;
using OfflineAccessDataLayer.UserContext;
using OfflineAccessDataLayer.Utils;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>
    /// Keeps no per-call state of its own. It works on the repository and user context handed to
    /// the base constructor, and reads UserContext.UserId to stamp the changing unit on new rows
    /// and to decide favorites and private-data checks.
    /// </summary>
    public class ContainerManager : BaseManager
    {
        /// <summary>
        /// These item types keep their full text in ValueMemo. When an item is saved, Value is
        /// copied into ValueMemo; Value then becomes Truncate(450) of it for a URL and null for a
        /// memo. On read, FillContainerItems copies ValueMemo back into Value. CheckContainerItem
        /// uses the same array to exempt these types from the 450-character Value limit.
        /// </summary>
        public readonly MtoContainerItemType[] ValueMemoTypes = new[]
                                                                {
                                                                    MtoContainerItemType.ContainerItemMemo,
                                                                    MtoContainerItemType.ContainerItemUrl
                                                                };

        /// <summary>The date range a SQL Server datetime column holds (messages below name it).</summary>
        public static readonly DateTime SqlMinDate = new DateTime(1753, 1, 2);
        public static readonly DateTime SqlMaxDate = new DateTime(9999, 12, 31);

        /// <summary>
        /// Only forwards the repository and user context; the base class keeps them for the
        /// DataRepository, Repository and UserContext members used below.
        /// </summary>
        public ContainerManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        {
        }


        /// <summary>
        /// Returns one entry per container, keyed by container Id, for each container that passes
        /// the list filter and has a sync error. The error can sit on the container itself, on an
        /// item or an item's right, on a container right, on a data tag or the tag behind it, or on
        /// a parent or child binding. The related collections are eagerly loaded, so they are
        /// filled when each SyncErrorRootContainer is built from the loaded entity.
        /// </summary>
        public Dictionary<Guid, SyncErrorRootContainer> GetContainerSyncErrors(ContainerListFilter filter)
        {
            // Reuses the list query, including its First limit. The Take is already applied when
            // the error predicate is added, so with First = 50 only errored containers among those
            // 50 rows are returned, not the first 50 errored containers.
            var query = BuildQueryForContainerFilter(filter);

            // Kept as an expression tree rather than a delegate so the nested Any calls are
            // translated into subqueries by the query provider. The Tag check reaches through each
            // data tag's navigation property.
            System.Linq.Expressions.Expression<Func<MtoContainer, bool>> exp
                = x => x.HadErrorWhileSyncToServer ||
                       x.Items.Any(y => y.HadErrorWhileSyncToServer ||
                                        y.DataRights.Any(z => z.HadErrorWhileSyncToServer)) ||
                       x.DataRights.Any(y => y.HadErrorWhileSyncToServer)          ||
                       x.DataTags.Any(y => y.HadErrorWhileSyncToServer ||
                                           y.Tag.HadErrorWhileSyncToServer)    ||
                       x.ParentDataBindings.Any(y => y.HadErrorWhileSyncToServer) ||
                       x.ChildDataBindings.Any(y => y.HadErrorWhileSyncToServer);


            query = query.Where(exp)
                         .Include(x => x.DataRights)
                         .Include(x => x.ParentDataBindings)
                         .Include(x => x.ChildDataBindings)
                         .Include(x => x.DataTags)
                         .Include(x => x.Items)
                         .ThenInclude(y => y.DataRights);

            // ToList runs the query first, and the dictionary is built in memory from the loaded
            // entities.
            return query.ToList()
                        .ToDictionary(x => x.Id,
                                      x => new SyncErrorRootContainer(x));
        }
        /// <summary>
        /// Writes containerType into the caller's filter object, so the filter keeps that type
        /// after the call. A nonzero filter.First caps the count: with First = 20 and 35 matches
        /// the result is 20.
        /// </summary>
        public int GetContainerCount(MtoContainerType containerType, ContainerListFilter filter)
        {
            filter.ContainerType = containerType;

            // The list's own query, so a search narrows the count as it narrows the list.
            return BuildQueryForContainerFilter(filter).Count();
        }

        /// <summary>
        /// Loads one container with its items, data tags and parent bindings, and returns null when
        /// no row has this id. The result then goes through the same two fill steps as list
        /// entries, so a single container has the same shape as one from GetContainerList.
        /// </summary>
        public MtoContainer GetContainer(Guid id)
        {
            MtoContainer container
                = DataRepository.Query<MtoContainer>()
                                .Where(cont => cont.Id == id)
                                .Include(x => x.Items)
                                .Include(x => x.DataTags)
                                .Include(x => x.ParentDataBindings)
                                .Take(1)
                                .FirstOrDefault();

            if (container == null)
            {
                return null;
            }

            // Items can be null when no collection was loaded. In that case the container keeps
            // its null Items, which both fill helpers tolerate.
            List<MtoContainerItem> items = container.Items ?? new List<MtoContainerItem>();

            // Do NOT try to get the exact server values from server because this container
            // could be altered on client only and NOT saved there. Thus the client always should
            // return the local values.

            if (items.IsAny())
            {
                // Swaps the loaded collection for a plain list copy. FillContainerItems replaces
                // it again with a list ordered by Position.
                container.Items = items.ToList();
            }

            // Both helpers take a list. The container in it is the same instance that is returned,
            // so every change they make shows on the result.
            List<MtoContainer> containers = new List<MtoContainer>
                                            {
                                                container
                                            };

            // Must run before FillContainers. GetContainerName and GetContainerInfo read
            // item.Value, which this step restores from ValueMemo for memo and URL items.
            FillContainerItems(ref containers);

            FillContainers(containers);


            return container;
        }

        /// <summary>
        /// Builds an unsaved password container from a form. The container gets a new id, the
        /// current user as changing unit and the form as base container, and each form item is
        /// copied into a new item with its own new id. Nothing is written to the repository here,
        /// and the form's items must already be loaded on selectedForm.
        /// </summary>
        public MtoContainer InitializePasswordContainerWithBaseContainer(MtoContainer selectedForm)
        {
            MtoContainer newContainer = InitializeContainer(MtoContainerType.ContainerPassword);
            newContainer.BaseContainerId = selectedForm.Id;
            newContainer.Info
                = new MtoContainerInfo
                  {
                      BaseContainerName = selectedForm.DataName()
                  };

            List<MtoContainerItem> templateItems = selectedForm.Items;

            if (!templateItems.IsAny())
            {
                // A null or empty item list counts as no items, because IsAny is the test.
                throw new MissingMemberException("No Items in form available.");
            }

            newContainer.Items = new List<MtoContainerItem>();

            // The copies are made in Position order, and the positions themselves are copied.
            // AddMtoContainer renumbers items 0..n-1 in list order, so if the form's positions
            // have gaps, those gaps close there.
            foreach (MtoContainerItem item in templateItems.ToList()
                                                           .OrderBy(i => i.Position))
            {
                MtoContainerItem newContainerItem = InitializeContainerItem(item.ContainerItemType);

                newContainerItem.Name                          = item.Name;
                newContainerItem.Description                   = item.Description;
                newContainerItem.Value                         = item.Value;
                newContainerItem.ValueMemo                     = item.ValueMemo;
                newContainerItem.ValueDateUtc                  = item.ValueDateUtc;
                newContainerItem.ValueBool                     = item.ValueBool;
                newContainerItem.ValueInt                      = item.ValueInt;
                newContainerItem.ValueDecimal                  = item.ValueDecimal;
                newContainerItem.Position                      = item.Position;
                // Links each copy to its template item. CheckContainerItems follows this link only
                // for containers of type ContainerDefault, so for this password container it is
                // stored but not used in validation.
                newContainerItem.BaseContainerItemId           = item.Id;
                newContainerItem.AllowOnlyGeneratedPasswords   = item.AllowOnlyGeneratedPasswords;
                newContainerItem.SecretValueRequiredReason     = item.SecretValueRequiredReason;
                newContainerItem.AllowedChars                  = item.AllowedChars;
                newContainerItem.Mandatory                     = item.Mandatory;
                newContainerItem.MaxLength                     = item.MaxLength;
                newContainerItem.MinLength                     = item.MinLength;
                newContainerItem.Regex                         = item.Regex;
                newContainerItem.PolicyId                      = item.PolicyId;
                // The Policy object is copied along with PolicyId. AddMtoContainer clears Policy
                // before saving and keeps only PolicyId.
                newContainerItem.Policy                        = item.Policy;
                newContainerItem.AdditionalData                = item.AdditionalData;
                newContainerItem.CheckPolicy                   = item.CheckPolicy;

                // A list item arrives with only AdditionalData, so decoding fills ListItems for
                // editing. Memo and URL copies show the full ValueMemo as Value. Unlike
                // FillContainerItems, a URL copy takes ValueMemo here even when it is blank.
                if (item.ContainerItemType == MtoContainerItemType.ContainerItemList)
                {
                    DeserializeListItem(ref newContainerItem);
                }
                else if (ValueMemoTypes.Contains(item.ContainerItemType))
                {
                    newContainerItem.Value = item.ValueMemo;
                }

                newContainer.Items.Add(newContainerItem);
            }

            return newContainer;
        }

        /// <summary>
        /// Stores a new container with its items and returns the reloaded stored version. All
        /// permission and plausibility checks throw before the transaction starts. Only
        /// ContainerPassword, ContainerFormular and ContainerDocument are accepted; any other type,
        /// ContainerDefault included, throws ArgumentOutOfRangeException.
        /// </summary>
        public MtoContainer AddMtoContainer(MtoContainer newContainer, Guid? parentOrganisationUnitId)
        {
            // A null or empty parent skips both checks below. A parent equal to the current user
            // id is gated by the UserRightOptionCanUsePrivateData option, which defaults to false.
            // Any other id is gated by the append right on that object.
            if (parentOrganisationUnitId != null &&
                parentOrganisationUnitId   != Guid.Empty)
            {
                if (parentOrganisationUnitId != UserContext.UserId)
                {
                    // This only allowed in Sharing scenrios
                    using (RightManager rightManager = RightManager)
                    {
                        rightManager.VerifyObjectRight(parentOrganisationUnitId.GetValueOrDefault(), Rights.RightAppend);
                    }
                }
                else
                {
                    using (OptionManager privateDataOptionManager = OptionManager)
                    {
                        if (!privateDataOptionManager.GetUserOptionBool("UserRightOptionCanUsePrivateData", false))
                        {
                            throw new MtoExceptionPlausibility("AddMtoContainer: No add right", VelrivikApiExceptionCode.PLAUSI_UIOPTION_CANT_USE_PRIVATE_DATA);
                        }
                    }
                }
            }

            // Each add option defaults to true, so a user without a stored option may add that
            // type.
            OptionManager optionManager = OptionManager;

            switch (newContainer.ContainerType)
            {
                case MtoContainerType.ContainerPassword:
                    if (!optionManager.GetUserOptionBool("UserRightOptionCanAddPassword", true))
                    {
                        throw new MtoExceptionPlausibility("AddMtoContainer: No add right", VelrivikApiExceptionCode.PLAUSI_UIOPTION_NO_ADD_RIGHT);
                    }

                    break;
                case MtoContainerType.ContainerFormular:
                    if (!optionManager.GetUserOptionBool("UserRightOptionCanAddFormular", true))
                    {
                        throw new MtoExceptionPlausibility("AddMtoContainer: No add right", VelrivikApiExceptionCode.PLAUSI_UIOPTION_NO_ADD_RIGHT);
                    }

                    break;
                case MtoContainerType.ContainerDocument:
                    if (!optionManager.GetUserOptionBool("UserRightOptionCanAddDocument", true))
                    {
                        throw new MtoExceptionPlausibility("AddMtoContainer: No add right", VelrivikApiExceptionCode.PLAUSI_UIOPTION_NO_ADD_RIGHT);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Renumbers before validation, so CheckContainer's duplicate-position test cannot fail
            // on positions the caller supplied. For example, positions 3, 3, 7 become 0, 1, 2.
            SetItemPosition(newContainer);

            // Maps item Name to the key returned by EncryptItemValue. Because names are the keys,
            // two secret items with the same name make Add throw ArgumentException before
            // CheckContainer can report the duplicate name.
            Dictionary<string, byte[]> itemToKeyMap = new Dictionary<string, byte[]>();

            // Called once for the container here. Each secret item gets the same call after its
            // value is encrypted.
            EncryptionManager.AutodetectAndSetEncryptionKeyType(newContainer);

            if (newContainer.Items.IsAny())
            {
                // Items flagged NoPermission are dropped here and are never saved, validated or
                // given rights.
                newContainer.Items
                            = newContainer.Items
                                          .Where(i => !i.NoPermission)
                                          .ToList();

                foreach (MtoContainerItem item in newContainer.Items)
                {
                    item.PublicKey = null;

                    if (item.IsSecret())
                    {
                        // A secret item without a password is encrypted as the empty string, so
                        // every kept secret item gets an entry in the key map.
                        if (item.PasswordValue == null)
                        {
                            item.PasswordValue = "";
                        }

                        // userKey is null, so the key callback in EncryptItemValue returns null
                        // instead of asking RightManager for an existing right key.
                        byte[] encryptedKey = EncryptItemValue(item, Encoding.UTF8.GetBytes(item.PasswordValue), null);

                        itemToKeyMap.Add(item.Name, encryptedKey);
                        EncryptionManager.AutodetectAndSetEncryptionKeyType(item);
                    }
                }
            }

            // Validation runs after encryption but before the storage conversion below. The
            // 450-character Value limit therefore applies to plain items as the caller sent them.
            CheckContainer(newContainer);

            // Only the navigation object is tested. If the caller set ChangedOrganisationUnitId
            // without the object, that id is replaced by the current user.
            if (newContainer.ChangedOrganisationUnit == null)
            {
                newContainer.ChangedOrganisationUnitId = UserContext.UserId;
            }

            newContainer.TimeStampUtc = DateTime.UtcNow;

            if (newContainer.Items.IsAny())
            {
                foreach (MtoContainerItem item in newContainer.Items)
                {
                    // itemTmp copies the foreach variable because C# does not allow the iteration
                    // variable to be passed by ref. The call encodes ListItems into
                    // AdditionalData.
                    if (item.ContainerItemType == MtoContainerItemType.ContainerItemList)
                    {
                        MtoContainerItem itemTmp = item;
                        SerializeListItem(ref itemTmp);
                    }

                    // For a URL item, ValueMemo keeps the full text and Value becomes
                    // Truncate(450) of it. A memo item ends with Value null. A secret item moves
                    // whatever Value holds into ValueMemo and gets a fresh GUID string as Value.
                    if (ValueMemoTypes.Contains(item.ContainerItemType) || item.IsSecret())
                    {
                        item.ValueMemo = item.Value;

                        item.Value = item.ContainerItemType ==
                                     MtoContainerItemType.ContainerItemUrl
                                       ? item.ValueMemo.Truncate(450)
                                       : item.IsSecret()
                                           ? Guid.NewGuid()
                                                 .ToString()
                                           : null;
                    }

                    // Clears the back reference and the policy object before the container graph
                    // is added; PolicyId stays set. Every saved item is marked Added and active.
                    item.Container       = null;
                    item.DataStates      = DataStates.StateActive;
                    item.EntityState     = MtoEntityState.Added;
                    item.Policy          = null;
                }
            }

            // Save tags in a list to synchronize them to the server AFTER adding the container
            List<JalrotorDataTag> tags = newContainer.DataTags;
            // All other navigation collections and the base container object are cleared before
            // Add. Bindings and rights are created explicitly inside the transaction below.
            newContainer.DataTags = null;
            newContainer.ParentDataBindings = null;
            newContainer.ChildDataBindings = null;
            newContainer.DataRights = null;
            newContainer.BaseContainer = null;

            newContainer.EntityState = MtoEntityState.Added;
            newContainer.DataStates  = DataStates.StateActive;

            try
            {
                // Every write from here to Commit shares one transaction. Any exception rolls it
                // back and is rethrown unchanged.
                DataRepository.BeginTransaction();
                DataRepository.Add(newContainer);

                // Unlike the permission check above, only null is tested here, so a parent of
                // Guid.Empty still gets a binding.
                if (parentOrganisationUnitId != null)
                {
                    using (BindingManager bindingManager = BindingManager)
                    {
                        bindingManager.AddOrganisationUnitDataBinding(newContainer.Id,
                                                                      newContainer.DataType(),
                                                                      parentOrganisationUnitId.Value);
                    }
                }

                // Must come before SavePasswordItemDataRight, which reads each secret item's
                // legitimate rights to re-encrypt its key. An item with no rights yet would get no
                // key stored.
                using (RightManager rightManager = RightManager)
                {
                    // Root container
                    rightManager.AddInternalCurrentConnectionDataRight(newContainer, null);

                    // Container items
                    if (newContainer.Items.IsAny())
                    {
                        foreach (MtoContainerItem item in newContainer.Items)
                        {
                            rightManager.AddInternalCurrentConnectionDataRight(item, null);
                        }
                    }
                }

                // Each collected key is matched to its secret item by name and re-encrypted for
                // every legitimate right that has a public key.
                SavePasswordItemDataRight(itemToKeyMap, newContainer);

                // Synchronize the tags AFTER adding the container, otherwise there is a foreign key (FK_Tags_DataId) exception because the container id is not existing yet.
                using (TagManager tagManager = TagManager)
                {
                    tagManager.SynchronizeDataTags(tags, newContainer);
                }

                DataRepository.Commit();
            }
            catch (Exception e)
            {
                DataRepository.Rollback();
                throw;
            }

            // Reloads so the caller gets the stored shape: items ordered by position, memo values
            // restored to Value, and Info filled.
            return GetContainer(newContainer.Id);
        }


        /// <summary>
        /// With a single argument C# picks this overload over the one with an optional parameter,
        /// so a one-argument call always loads all five collections.
        /// </summary>
        public List<MtoContainer> GetAllContainersWithNavigationProperties(MtoContainerType containerType)
        {
            return DataRepository.Get<MtoContainer>(c => c.ContainerType == containerType,
                                                    NavigationProperties<MtoContainer>.With(c => c.Items)
                                                                                      .And(c => c.ParentDataBindings)
                                                                                      .And(c => c.ChildDataBindings)
                                                                                      .And(c => c.DataRights)
                                                                                      .And(c => c.DataTags));
        }
        /// <summary>
        /// Passes navigationProperties through unchanged. When it is null, the result loads
        /// whatever the repository's Get loads without navigation properties.
        /// </summary>
        public List<MtoContainer> GetAllContainersWithNavigationProperties(MtoContainerType containerType, NavigationProperties<MtoContainer> navigationProperties = null)
        {
            return DataRepository.Get<MtoContainer>(c => c.ContainerType == containerType, navigationProperties);
        }

        /// <summary>
        /// Sets the type on the caller's filter, builds the filtered query and loads it with both
        /// fill steps, FillContainers included.
        /// </summary>
        public IList<MtoContainer> GetContainerList(MtoContainerType containerType, ContainerListFilter filter)
        {
            filter.ContainerType = containerType;

            IQueryable<MtoContainer> q = BuildQueryForContainerFilter(filter);

            return GetContainerList(q, true);
        }
        /// <summary>
        /// Combines three parts into one deferred query: DataManager's generic list expression,
        /// ListFilterHandler's container expression, and the intersection of all content-group
        /// queries. Expand inlines the LinqKit predicate so the provider can translate it. Groups
        /// are ANDed with each other through Intersect, and a group that yields null, meaning no
        /// active search entries, adds no restriction.
        /// </summary>
        public IQueryable<MtoContainer> BuildQueryForContainerFilter(ContainerListFilter filter)
        {
            var exp = this.DataManager.GetListExpression<MtoContainer>(filter);

            exp = exp.And(ListFilterHandler.GetAdditionalExpressionForContainer(filter, this.UserContext.UserId))
                     .Expand();
            IQueryable<MtoContainer> containerQuery = null;

            foreach (var filterContentGroup in filter.FilterGroups.OfType<ListFilterGroupContent>())
            {
                var groupContainer    = QueryFilterContentGroup(filter, filterContentGroup);
                if (groupContainer != null)
                {
                    if (containerQuery == null)
                    {
                        containerQuery = groupContainer;
                    }
                    else
                    {
                        containerQuery = containerQuery.Intersect(groupContainer);
                    }
                }
            }

            // Without any content group, the expression runs over all containers. Otherwise it
            // narrows the intersected group result.
            if (containerQuery == null)
            {
                containerQuery = this.Repository.QueryWhere(exp);
            }
            else
            {
                containerQuery = containerQuery.Where(exp);
            }

            
            // Take comes after every filter. With First = 20 and 35 matches the query yields 20
            // rows; First = 0 returns all 35.
            if (filter.First != 0)
            {
                containerQuery = containerQuery.Take(filter.First);
            }

            return containerQuery;
        }

        /// <summary>
        /// Turns one search entry into a container query. For ContainerDefault it joins containers
        /// to items whose Value equals the term (exact) or contains it ignoring case, skipping
        /// password and password-memo items, and can union in containers whose tag names match. The
        /// item join alone yields one row per matching item; only Union and the callers' set
        /// operators remove repeats.
        /// </summary>
        public IQueryable<MtoContainer> QueryFilterContent(ContainerListFilter filter, ListFilterObjectContent filterObj)
        {
            IQueryable<MtoContainer> result = null;

            // Lowercased once, and the query lowercases the column, so the inexact search ignores
            // case on both sides. For example, "Mail" matches "GMAIL.com". Search must not be
            // null, because it is lowercased before any branch.
            string lowerSearch = filterObj.Search.ToLower();
            if (filter.ContainerType == MtoContainerType.ContainerDefault)
            {
                if (filterObj.ExactSearch)
                {
                    // Exact search compares Value with the raw term using '=', so its case
                    // handling follows the database's comparison rules.
                    result
                        = DataRepository.Query<MtoContainer>()
                                        .Join(DataRepository.Query<MtoContainerItem>()
                                                            .Where(x =>
                                                                       x.ContainerItemType != MtoContainerItemType.ContainerItemPassword &&
                                                                       x.ContainerItemType != MtoContainerItemType.ContainerItemPasswordMemo &&
                                                                       x.Value == filterObj.Search),
                                              container => container.Id,
                                              containerItem => containerItem.ContainerId,
                                              (container, containerItem) => container);

                    if (filterObj.SearchTags)
                    {
                        // Joins containers to their tag links by DataId, then to tags by TagId,
                        // and keeps only the container. The favorite system tag is excluded by
                        // name, so searching for SysTagFavorite never matches through tags.
                        result = result.Union(DataRepository.Query<MtoContainer>()
                                                  .Join(DataRepository.Query<JalrotorDataTag>(),
                                                        container => container.Id,
                                                        dataTag => dataTag.DataId,
                                                        (container, dataTag) => new{ container, dataTag })
                                                  .Join(DataRepository.Query<MtoTag>()
                                                                      .Where(x => x.Name == filterObj.Search        &&
                                                                                  x.Name != "SysTagFavorite"),
                                                        x => x.dataTag.TagId,
                                                        tag => tag.Id,
                                                        (h, tag) => h.container));
                    }
                }
                else
                {
                    result
                        = DataRepository.Query<MtoContainer>()
                                        .Join(DataRepository.Query<MtoContainerItem>()
                                                            .Where(x =>
                                                                       x.ContainerItemType !=
                                                                       MtoContainerItemType.ContainerItemPassword &&
                                                                       x.ContainerItemType !=
                                                                       MtoContainerItemType.ContainerItemPasswordMemo &&
                                                                       x.Value.ToLower()
                                                                        .Contains(lowerSearch)),
                                              container => container.Id,
                                              containerItem => containerItem.ContainerId,
                                              (container, containerItem) => container);

                    if (filterObj.SearchTags)
                    {
                        result = result.Union(DataRepository.Query<MtoContainer>()
                                                  .Join(DataRepository.Query<JalrotorDataTag>(),
                                                        container => container.Id,
                                                        dataTag => dataTag.DataId,
                                                        (container, dataTag) => new{ container, dataTag })
                                                  .Join(DataRepository.Query<MtoTag>()
                                                                      .Where(x => x.Name.ToLower()
                                                                                   .Contains(lowerSearch) &&
                                                                                  x.Name != "SysTagFavorite"),
                                                        x => x.dataTag.TagId,
                                                        tag => tag.Id,
                                                        (h, tag) => h.container));
                    }
                }
            }
            else
            {
                // Containers of a specific type match on Name only; an inexact search is a
                // case-insensitive Contains.
                result = filterObj.ExactSearch
                        ? DataRepository.Query<MtoContainer>()
                                        .Where(x => x.Name == filterObj.Search)
                        : DataRepository.Query<MtoContainer>()
                                        .Where(x => x.Name.ToLower().Contains(lowerSearch));
            }

            return result;
        }


        /// <summary>
        /// Builds one query from a group's search entries. An entry with FilterActive false is
        /// skipped. An entry with FilterActive true contributes the containers its search matches.
        /// An entry with FilterActive null contributes all containers except those matches. The
        /// per-entry sets are combined with Intersect when AndLinkedGroup is set, otherwise with
        /// Union.
        /// </summary>
        public IQueryable<MtoContainer> QueryFilterContentGroup(ContainerListFilter filter, ListFilterGroupContent contentGroup)
        {
            if (contentGroup.SearchList == null || !contentGroup.SearchList.Any())
            {
                // Null here, and also when every entry is skipped, tells
                // BuildQueryForContainerFilter that this group adds no restriction.
                return null;
            }

            IQueryable<MtoContainer> result = null;
            foreach (var containerFilterContent in contentGroup.SearchList)
            {
                if (containerFilterContent.FilterActive != null && !containerFilterContent.FilterActive.Value)
                {
                    continue;
                }

                bool orConnectedFilter = containerFilterContent.FilterActive == null;

                IQueryable<MtoContainer> queryForOneColumn = null;

                var query = QueryFilterContent(filter, containerFilterContent);

                if (orConnectedFilter)
                {
                    // Example: in an AND group with entry A active and entry B null, the result is
                    // matches(A) intersected with (all containers minus matches(B)).
                    queryForOneColumn = Repository.Query<MtoContainer>().Except(query);
                }
                else
                {
                    queryForOneColumn = query;
                }

                if (result == null)
                {
                    result = queryForOneColumn;
                }
                else if (contentGroup.AndLinkedGroup)
                {
                    result = queryForOneColumn.Intersect(result);
                }
                else
                {
                    result = queryForOneColumn.Union(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Encrypts decryptedRightKey once for each legitimate right of the item that has a public
        /// key, and stores the result under that right's legitimate id. It returns without writing
        /// when the item or the rights list is null. A right without a public key, or a null key,
        /// leaves that right unchanged.
        /// </summary>
        public void EncryptRightKeys(MtoContainerItem item, byte[] decryptedRightKey)
        {
            if (item == null)
            {
                return;
            }

            using (RightManager rightManager = RightManager)
            {
                IEnumerable<MtoDataRight> rights = rightManager.GetLegitimateDataRights(item.Id, false, false);

                if (rights == null)
                {
                    return;
                }

                foreach (MtoDataRight right in rights)
                {
                    if (right.LegitimatePublicKey != null)
                    {
                        byte[] re2 = EncryptDataRightKey(decryptedRightKey, right.LegitimatePublicKey);

                        if (re2 != null)
                        {
                            rightManager.UpdateLegitimateDataRightKey(item.Id, right.LegitimateId, re2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the key with one public key. A null key gives null, and EncryptRightKeys then
        /// skips the update.
        /// </summary>
        private byte[] EncryptDataRightKey(byte[] decryptedRightKey, byte[] legitimateKey)
        {
            if (decryptedRightKey != null)
            {
                return EncryptionManager.EncryptWithPublicKey(legitimateKey, decryptedRightKey);
            }

            return null;
        }

        /// <summary>
        /// Applies the incoming container to the stored one in one transaction. Stored active items
        /// that are absent from the incoming list are deleted, incoming items with known ids are
        /// updated, and new ids are added, each with a current-connection data right. Secret values
        /// that changed, and all new secrets, are encrypted, and their keys are re-encrypted for
        /// each legitimate right. The container row is written last and the fresh state is
        /// reloaded.
        /// </summary>
        public MtoContainer UpdateContainer(MtoContainer container, KeyStore.UserKey userKey, bool checkRight = true, bool resetTimeStamp = true)
        {
            // Loaded through GetContainer, so only the ids of the stored items matter below. A
            // null result, meaning no such container, throws ArgumentException.
            MtoContainer currentContainer = GetContainer(container.Id);

            if (currentContainer == null)
            {
                throw new ArgumentException("UpdateContainer: Container not found");
            }

            // Renumbers before CheckContainer runs, as in AddMtoContainer.
            SetItemPosition(container);

            // Example: stored {A, B, C} and incoming {B, C, D} give D to add, B and C to update,
            // and A to remove. NoPermission items are neither added nor updated.
            List<MtoContainerItem> itemsToAdd =
                container.Items?.Where(i => !i.NoPermission &&
                                                         currentContainer.Items.All(c => c.Id != i.Id)
                                               )
                         .ToList() ??
                new List<MtoContainerItem>();

            List<MtoContainerItem> itemsToUpdate =
                container.Items?.Where(i => !i.NoPermission &&
                                                                         currentContainer.Items.Any(c => c.Id == i.Id)
                                               )
                         .ToList() ??
                new List<MtoContainerItem>();

            // This test compares against every incoming item, NoPermission ones included, so a
            // stored item the caller cannot see is kept. container.Items must be non-null whenever
            // the stored container has active items.
            List<MtoContainerItem> itemsToRemove =
                currentContainer.Items?.Where(c => c.DataStates == DataStates.StateActive &&
                                                   container.Items.All(i => i.Id != c.Id)
                                            )
                         .ToList() ??
                new List<MtoContainerItem>();

            try
            {
                DataRepository.BeginTransaction();
                using (DataManager dataManager = DataManager)
                {
                    bool hasChanged = false;

                    // Deletions run first, and each result is ORed into hasChanged, which later
                    // decides whether the container timestamp moves.
                    foreach (MtoContainerItem currentItem in itemsToRemove)
                    {
                        hasChanged |= dataManager.DeleteData(currentItem, true, resetTimeStamp);
                    }

                    // Validates the incoming container. Its duplicate-name test combines stored
                    // active rows with incoming items whose EntityState is Added.
                    CheckContainer(container);

                    Dictionary<string, byte[]> itemToKeyMap = new Dictionary<string, byte[]>();

                    foreach (MtoContainerItem item in itemsToUpdate)
                    {
                        EncryptionManager.AutodetectAndSetEncryptionKeyType(item);

                        // Only a non-null password flagged as changed is re-encrypted. The
                        // caller's userKey lets the callback fetch the item's current right key,
                        // and a null result stores no key for that item.
                        if (item.PasswordValue != null && item.IsPasswordValueChanged)
                        {
                            byte[] encryptedKey = EncryptItemValue(item, Encoding.UTF8.GetBytes(item.PasswordValue), userKey);

                            if (encryptedKey != null)
                            {
                                itemToKeyMap.Add(item.Name, encryptedKey);
                            }
                        }

                        // Runs in update mode, so for a secret item the incoming Value is compared
                        // with the stored row.
                        PrepareContainerItem(item, true);

                        item.Container = null;

                        hasChanged |= dataManager.UpdateData(item, true, checkRight, true, resetTimeStamp);
                    }

                    foreach (MtoContainerItem item in itemsToAdd)
                    {
                        EncryptionManager.AutodetectAndSetEncryptionKeyType(item);

                        // Every new secret item is encrypted, with an empty password when none is
                        // given and without a userKey, just as in AddMtoContainer.
                        if (item.IsSecret())
                        {
                            if (item.PasswordValue == null)
                            {
                                item.PasswordValue = "";
                            }
                            byte[] encryptedKey = EncryptItemValue(item, Encoding.UTF8.GetBytes(item.PasswordValue), null);
                            itemToKeyMap.Add(item.Name, encryptedKey);
                        }

                        PrepareContainerItem(item, false);

                        // The item is bound to this container. The timestamp moves only when
                        // resetTimeStamp is true, but the changing unit always becomes the current
                        // user.
                        item.ContainerId = container.Id;

                        if (resetTimeStamp)
                        {
                            item.TimeStampUtc = DateTime.UtcNow;
                        }
                        item.ChangedOrganisationUnitId = UserContext.UserId;
                        item.EntityState = MtoEntityState.Added;

                        DataRepository.Add(item);

                        // The right is created right after Add, so SavePasswordItemDataRight finds
                        // a legitimate right for the new item later in the same transaction.
                        using (RightManager rightManager = RightManager)
                        {
                            rightManager.AddInternalCurrentConnectionDataRight(item, null);
                        }

                        hasChanged = true;
                    }

                    // Runs after all adds and updates, so every secret item already has its
                    // rights. It looks items up by name in container.Items, which is why Items is
                    // cleared only afterwards.
                    if (itemToKeyMap.Any())
                    {
                        SavePasswordItemDataRight(itemToKeyMap, container);
                    }

                    // Cleared before the container row is passed to UpdateData; the reload after
                    // Commit fills it again.
                    container.Items = null;

                    // Example: with resetTimeStamp true but nothing deleted, updated or added,
                    // TimeStampUtc keeps the value the caller sent.
                    if (resetTimeStamp && hasChanged)
                    {
                        container.TimeStampUtc = DateTime.UtcNow;
                    }
                    hasChanged |= dataManager.UpdateData(container, false, checkRight, true, resetTimeStamp);
                }

                DataRepository.Commit();

                // The reload reads the committed state through the same path as GetContainer.
                container = GetContainer(container.Id);

                return container;
            }
            catch (Exception)
            {
                DataRepository.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Deletes every item row of the container, then the container itself, in one transaction.
        /// Items are read from the repository by ContainerId rather than taken from
        /// container.Items, so rows the caller never loaded are included too. Each item's PolicyId
        /// is set to null before that item is passed to DeleteData.
        /// </summary>
        public void DeleteContainer(MtoContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("DeleteContainer: container is null but was expected to be nonnull.");
            }

            IList<MtoContainerItem> containerItems = DataRepository.Get<MtoContainerItem>(i => i.ContainerId == container.Id);

            using (DataManager dataManager = DataManager)
            {
                try
                {
                    DataRepository.BeginTransaction();

                    foreach (MtoContainerItem containerItem in containerItems)
                    {
                        containerItem.PolicyId = null;
                        dataManager.DeleteData(containerItem, true, true);
                    }

                    dataManager.DeleteData(container, false, true);

                    DataRepository.Commit();
                }
                catch (Exception e)
                {
                    DataRepository.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns a pipe-separated info config into display fields, using the container's own config
        /// or else the base container's. An entry starting with field: shows the named unprotected
        /// item formatted by its type. An entry starting with run: adds a launcher field for an
        /// rdp, ftp, ssh or sso prefix. Any other entry becomes literal text. Returns null when the
        /// container, its items or both configs are absent.
        /// </summary>
        public List<MtoContainerInfoField> GetContainerInfoFields(MtoContainer container, MtoContainer baseContainer = null)
        {
            if (container?.Items == null)
            {
                return null;
            }

            List<MtoContainerInfoField> infoFields = new List<MtoContainerInfoField>();

            var containerInfoConfig = container.ContainerInfoConfig ?? baseContainer?.ContainerInfoConfig;
            if (containerInfoConfig == null)
            {
                return null;
            }

            // e.g. "rdp:{HOST}|ssh:{HOST}_{USRNAME}:{PRT}|{USRNAME}|{PW}|{SECURITYQUESTION_A}|{NOTES}|{URL}"
            foreach (string containerInfoItem in containerInfoConfig.Split('|'))
            {
                if (containerInfoItem.StartsWith("field:",
                                                 StringComparison.CurrentCultureIgnoreCase))
                {
                    // Split(':')[1] takes the text between the first and second colon.
                    // "field:User" gives User, and "field:a:b" gives a.
                    string fieldName = containerInfoItem.Split(':')[1];

                    // Protected items are never shown. A name that matches no unprotected item
                    // adds no field and raises no error.
                    var item = container.Items.FirstOrDefault(i => i.Name == fieldName && !i.IsProtected);

                    if (item != null)
                    {
                        MtoContainerInfoField field = new MtoContainerInfoField
                                                      {
                                                          Text        = item.Name,
                                                          Value       = item.Value,
                                                          ContainerId = container.Id
                                                      };

                        switch (item.ContainerItemType)
                        {
                            // A URL shows its full ValueMemo when that is not blank, and the
                            // address itself is used as the display text.
                            case MtoContainerItemType.ContainerItemUrl:
                                if (!string.IsNullOrWhiteSpace(item.ValueMemo))
                                {
                                    field.Value = item.ValueMemo;
                                }

                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeUrl;
                                field.Text      = field.Value;
                                break;
                            case MtoContainerItemType.ContainerItemEmail:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeEmail;
                                field.Value     = "mailto:" + field.Value;
                                break;
                            case MtoContainerItemType.ContainerItemPhone:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypePhone;
                                break;
                            case MtoContainerItemType.ContainerItemDate:
                                field.FieldType    = MtoContainerInfoFieldType.InfoFieldTypeDate;
                                field.ValueDateUtc = item.ValueDateUtc;
                                break;
                            // Numeric and checkbox items are shown as text made from their typed
                            // value fields, not from Value.
                            case MtoContainerItemType.ContainerItemInt:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeText;
                                field.Value     = item.ValueInt.ToString();
                                break;
                            case MtoContainerItemType.ContainerItemDecimal:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeText;
                                field.Value     = item.ValueDecimal.ToString();
                                break;
                            case MtoContainerItemType.ContainerItemCheck:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeText;
                                field.Value     = item.ValueBool.ToString();
                                break;
                            case MtoContainerItemType.ContainerItemMemo:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeText;
                                field.Value     = item.ValueMemo;
                                break;
                            default:
                                field.FieldType = MtoContainerInfoFieldType.InfoFieldTypeText;
                                break;
                        }

                        infoFields.Add(field);
                    }
                }
                else if (containerInfoItem.StartsWith("run:",
                                                      StringComparison.CurrentCultureIgnoreCase))
                {
                    // Like field:, only the part up to a second colon counts. The four prefix
                    // tests differ within their first three characters, so one entry adds at most
                    // one launcher field, and an unknown name adds none.
                    string     executable     = containerInfoItem.Split(':')[1];

                    if (executable.StartsWith("rdp",
                                              StringComparison.CurrentCultureIgnoreCase))
                    {
                        infoFields.Add(
                                       new MtoContainerInfoField
                                       {
                                           FieldType   = MtoContainerInfoFieldType.InfoFieldTypeRdp,
                                           ContainerId = container.Id
                                       }
                                      );
                    }

                    if (executable.StartsWith("ftp",
                                              StringComparison.CurrentCultureIgnoreCase))
                    {
                        infoFields.Add(
                                       new MtoContainerInfoField
                                       {
                                           FieldType   = MtoContainerInfoFieldType.InfoFieldTypeFtp,
                                           ContainerId = container.Id
                                       }
                                      );
                    }

                    if (executable.StartsWith("ssh",
                                              StringComparison.CurrentCultureIgnoreCase))
                    {
                        infoFields.Add(
                                       new MtoContainerInfoField
                                       {
                                           FieldType   = MtoContainerInfoFieldType.InfoFieldTypeSsh,
                                           ContainerId = container.Id
                                       }
                                      );
                    }

                    if (executable.StartsWith("sso",
                                              StringComparison.CurrentCultureIgnoreCase))
                    {
                        infoFields.Add(
                                       new MtoContainerInfoField
                                       {
                                           FieldType   = MtoContainerInfoFieldType.InfoFieldTypeSso,
                                           ContainerId = container.Id
                                       }
                                      );
                    }
                }
                else
                {
                    // The entry is kept verbatim. A placeholder such as {USRNAME} is not replaced
                    // here, unlike in GetContainerInfo.
                    infoFields.Add(
                                   new MtoContainerInfoField
                                   {
                                       FieldType   = MtoContainerInfoFieldType.InfoFieldTypeText,
                                       Text        = containerInfoItem,
                                       Value       = containerInfoItem,
                                       ContainerId = container.Id
                                   }
                                  );
                }
            }

            return infoFields;
        }

        /// <summary>
        /// Loads the query with items, tags and parent bindings, converts item values, and runs
        /// FillContainers only when fillContainer is set. Any exception, including those already
        /// wrapped by the fill helpers, is wrapped again in MtoException with the method name in
        /// front of its message.
        /// </summary>
        public IList<MtoContainer> GetContainerList(IQueryable<MtoContainer> q, bool fillContainer)
        {
            try
            {
                using (VelrivikStopwatch sw = new VelrivikStopwatch(nameof(GetContainerList), true))
                {
                    sw.JobStarted("join with filter");

                    // The includes are added here, so callers pass only a filtered query. DataTags
                    // must be loaded, because FillContainers enumerates them whenever the favorite
                    // system tag exists.
                    q = q.Include(x => x.Items).Include(x => x.DataTags).Include(x => x.ParentDataBindings);
                    List<MtoContainer> containers = q.ToList();

                    sw.JobStarted("rest");

                    FillContainerItems(ref containers);

                    if (fillContainer)
                    {
                        FillContainers(containers);
                    }

                    return containers;
                }
            }
            catch (Exception e)
            {
                throw new MtoException("GetContainerList: " + e.Message, e);
            }
        }
        /// <summary>
        /// Sets RequireResync to true on the container, on all of its item rows, on the policies
        /// those items reference and on the tags linked to the container. Each step is a separate
        /// repository call and no transaction is opened here.
        /// </summary>
        public void ForceContainerResync(Guid containerId)
        {
            // Update RequireResync on container and items
            DataRepository.UpdateWhere<MtoContainer>(c => c.Id == containerId,
                                                     container => new MtoContainer
                                                                  {
                                                                      RequireResync = true
                                                                  });
            DataRepository.UpdateWhere<MtoContainerItem>(i => i.ContainerId == containerId,
                                                         containerItem => new MtoContainerItem
                                                                          {
                                                                              RequireResync = true
                                                                          });
            
            // Update RequireResync on policies
            var policyIds = DataRepository.Get<MtoContainerItem>(ci => ci.ContainerId == containerId)
                                          .Select(c => c.PolicyId)
                                          .Distinct()
                                          .ToList();
            if (policyIds.Any())
            {
                DataRepository.UpdateWhere<MtoPolicy>(p => policyIds.Contains(p.Id),
                                                      policy => new MtoPolicy
                                                                { RequireResync = true });
            }

            // Update RequireResync on tags
            var tagIds = DataRepository.Get<JalrotorDataTag>(dt => dt.DataId == containerId)
                                       .Select(t => t.TagId)
                                       .ToList();
            if (tagIds.Any())
            {
                DataRepository.UpdateWhere<MtoTag>(t => tagIds.Contains(t.Id),
                                                   tag => new MtoTag
                                                          { RequireResync = true });
            }
        }

        /// <summary>
        /// True only when every legitimate right of the item has SecuredData set. An item with no
        /// rights yields true, because All over an empty sequence is true.
        /// </summary>
        public bool IsContainerItemSecured(Guid itemId)
        {
            using (RightManager rightManager = RightManager)
            {
                IEnumerable<MtoDataRight> rights = rightManager.GetLegitimateDataRights(itemId, false, false);

                return rights.All(r => r.SecuredData);
            }
        }


        /// <summary>
        /// Uses the same two expression sources as BuildQueryForContainerFilter, but
        /// ListFilterHandler fills the expression by ref, and neither content groups nor the First
        /// limit apply.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<MtoContainer, bool>> GetContainerListExpression(ContainerListFilter filter)
        {
            var exp = this.DataManager.GetListExpression<MtoContainer>(filter);

            ListFilterHandler.FillAdditionalExpressionForContainer(filter, ref exp, this.UserContext.UserId);

            return exp;
        }

        /// <summary>
        /// A new unsaved container: fresh id, the current user as changing unit, timestamp now,
        /// marked Added and active. Nothing is stored.
        /// </summary>
        private MtoContainer InitializeContainer(MtoContainerType containerType)
        {
            return new MtoContainer
                   {
                       Id
                           = Guid.NewGuid(),
                       ChangedOrganisationUnitId = UserContext.UserId,
                       TimeStampUtc              = DateTime.UtcNow,
                       EntityState               = MtoEntityState.Added,
                       DataStates               = DataStates.StateActive,
                       ContainerType            = containerType
                   };
        }

        /// <summary>
        /// The item counterpart of InitializeContainer. Each call gives a new id, so copies never
        /// share an id with their template.
        /// </summary>
        private MtoContainerItem InitializeContainerItem(MtoContainerItemType containerItemType)
        {
            return new MtoContainerItem
                   {
                       Id
                           = Guid.NewGuid(),
                       ChangedOrganisationUnitId = UserContext.UserId,
                       TimeStampUtc              = DateTime.UtcNow,
                       EntityState               = MtoEntityState.Added,
                       DataStates               = DataStates.StateActive,
                       ContainerItemType        = containerItemType
                   };
        }

        /// <summary>
        /// Decodes AdditionalData from Base64 and reads it with BinaryFormatter limited by
        /// ListItemsBinder, which fills ListItems. Non-list items and items without data are left
        /// untouched. Invalid Base64 makes Convert throw FormatException. The parameter is by ref
        /// but is never reassigned.
        /// </summary>
        private void DeserializeListItem(ref MtoContainerItem item)
        {
            if (item.ContainerItemType != MtoContainerItemType.ContainerItemList || item.AdditionalData == null)
            {
                return;
            }

            // Deserialize List<string>
            using (MemoryStream memStream = new MemoryStream(Convert.FromBase64String(item.AdditionalData)))
            {
                // The binder is set before Deserialize, so every type named in the data goes
                // through ListItemsBinder.
                BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new ListItemsBinder() };
                // A payload whose root is a string or string[] passes the binder but fails this
                // cast with InvalidCastException.
                item.ListItems = (List<string>)binaryFormatter.Deserialize(memStream);
            }
        }

        /// <summary>
        /// Builds an item visibility predicate by ANDing conditions onto a starting value of true.
        /// With a null filter, only the active-state rule is added. Otherwise, group rights from
        /// ListFilterHandler and the data-state rules below are added.
        /// </summary>
        private Expression<Func<MtoContainerItem, bool>> GetContainerItemExpression(ContainerListFilter filter)
        {
            Guid currentUserId = UserContext.UserId;

            // The read test masks Rights with RightRead and compares the result to RightRead, so
            // other bits do not matter: a right holding read plus append still passes.
            Expression<Func<MtoContainerItem, bool>> result = PredicateBuilder.New<MtoContainerItem>(true).DefaultExpression;

            IEnumerable<Guid> roles = RoleManager.GetCurrentUserRoles().Select(r => r.Id);

            // Only rights that have the read bit set, are valid at this moment and belong to everyone
            // (Guid.Empty), the current user or one of the user's roles grant visibility.
            result = result.And(c => c.DataRights.Any(r => ((int)r.Rights & (int)Rights.RightRead) == (int)Rights.RightRead &&
                                                           (r.ValidFromUtc == null || r.ValidFromUtc <= DateTime.UtcNow) &&
                                                           (r.ValidToUtc == null || r.ValidToUtc >= DateTime.UtcNow)  &&
                                                           (r.LegitimateId == Guid.Empty || r.LegitimateId == UserContext.UserId || roles.Contains(r.LegitimateId))
                                                          ));
            if (filter == null)
            {
                result = result.And(c => c.DataStates == DataStates.StateActive);
                return result;
            }

            ListFilterHandler.FillGroupRightExpression(filter, UserContext, Repository, ref result);


            // Example: ExcludeDataState Deleted with DataStates Default adds only the exclusion.
            // Both Default becomes an equality test on Active. An explicit DataStates adds an
            // equality test on top of any exclusion.
            if (filter.ExcludeDataState != DataStates.StateDefault)
            {
                result = result.And(d => d.DataStates != filter.ExcludeDataState);
            }

            // If all are false, the filter will be ignored
            if (filter.DataStates != DataStates.StateDefault || filter.ExcludeDataState == DataStates.StateDefault)
            {
                if (filter.DataStates == DataStates.StateDefault)
                {
                    // This writes Active back into the caller's filter object, so the filter keeps
                    // that state after the call.
                    filter.DataStates = DataStates.StateActive;
                }

                result = result.And(d => d.DataStates == filter.DataStates);
            }
            return result;
        }


        /// <summary>
        /// Hands the value to EncryptionManager.EncryptContainerItem together with a callback that
        /// supplies the item's decrypted right key. The callback returns null when the item has no
        /// id yet or when no userKey was given, so new items are encrypted without a right lookup.
        /// A null item gives null.
        /// </summary>
        private byte[] EncryptItemValue(MtoContainerItem item, byte[] decryptValue, KeyStore.UserKey userKey)
        {
            if (item == null)
            {
                return null;
            }
            return EncryptionManager.EncryptContainerItem(item, decryptValue,
                                                          () =>
                                                          {
                                                              if (item.Id == Guid.Empty || userKey == null)
                                                              {
                                                                  return null;
                                                              }
                                                              return RightManager.GetDecryptedRightKey(item.Id, userKey);
                                                          });
        }

        /// <summary>
        /// Caller order wins over stored positions: items at positions 5, 5 and 9 become 0, 1 and 2
        /// in their list order. A container without items is left alone.
        /// </summary>
        private void SetItemPosition(MtoContainer container)
        {
            if (container?.Items == null)
            {
                return;
            }

            // Re-index so that there is no index duplication
            for (int i = 0; i < container.Items.Count; i++)
            {
                container.Items[i]
                         .Position = i;
            }
        }

        /// <summary>
        /// For each secret item whose name has an entry in the key map, re-encrypts that entry for
        /// the item's legitimate rights through EncryptRightKeys. It returns the container it was
        /// given, unchanged.
        /// </summary>
        private MtoContainer SavePasswordItemDataRight(Dictionary<string, byte[]> itemToKeyMap, MtoContainer newContainer)
        {
            IList<MtoContainerItem> secretItems = newContainer.Items
                                                              .Where(i => i.IsSecret() && itemToKeyMap.ContainsKey(i.Name))
                                                              .ToList();

            if (secretItems.IsAny())
            {
                foreach (MtoContainerItem item in secretItems)
                {
                    if (itemToKeyMap.TryGetValue(item.Name, out var encryptedKey))
                    {
                        EncryptRightKeys(item, encryptedKey);
                    }
                }
            }

            return newContainer;
        }

        /// <summary>
        /// Prepares loaded containers for display. It removes soft-deleted tag links, turns
        /// favorite-tag links into IsFavorite and removes them, and gives each container a new
        /// Info. Only ContainerDefault containers get a name, base name, info text and info fields.
        /// Any exception is wrapped in MtoException prefixed with FillContainer.
        /// </summary>
        private void FillContainers(List<MtoContainer> containers)
        {
            List<MtoContainer> baseContainers = new List<MtoContainer>();

            // Looked up once per call. When no such tag exists, IsFavorite keeps its loaded value
            // and favorite links are not removed.
            MtoTag sysTagFavorite = DataRepository.GetSingleOrDefault<MtoTag>(t => t.Name == "SysTagFavorite");
            try
            {
                foreach (MtoContainer container in containers)
                {
                    // A removed tag link stays as a soft delete until the sync has sent it; it is no tag of the container.
                    container.DataTags?.RemoveAll(dt => dt.IsDeleted);

                    if (sysTagFavorite != null)
                    {
                        bool isFavorite = false;

                        // ToList takes a snapshot, so removing from DataTags inside the loop does
                        // not disturb the enumeration. Example: two favorite links, one from
                        // another user and one from the current user, set IsFavorite to true and
                        // remove both links.
                        foreach (JalrotorDataTag dataTag in container.DataTags.Where(dt => dt.TagId == sysTagFavorite.Id)
                                                                .ToList())
                        {
                            isFavorite = isFavorite || dataTag.OrganisationUnitId == UserContext.UserId;
                            container.DataTags.Remove(dataTag);
                        }

                        container.IsFavorite = isFavorite;
                    }

                    // Replaces any Info already present on the container, including one set by
                    // InitializePasswordContainerWithBaseContainer.
                    container.Info = new MtoContainerInfo();

                    if (container.ContainerType != MtoContainerType.ContainerDefault)
                    {
                        continue;
                    }

                    container.Info.ContainerName = GetContainerName(container);

                    MtoContainer currentContainer = container;

                    // Each base container found is cached for the rest of the list, so containers
                    // that share a BaseContainerId cause one lookup. A base id that finds no row
                    // is not cached and is queried again for each container.
                    MtoContainer baseContainer = baseContainers.FirstOrDefault(c => c != null && c.Id == currentContainer.BaseContainerId);

                    if (baseContainer == null)
                    {
                        if (container.BaseContainerId != null)
                        {
                            baseContainer = DataRepository.GetSingleOrDefault<MtoContainer>(c => c.Id == currentContainer.BaseContainerId);
                            if (baseContainer != null)
                            {
                                baseContainers.Add(baseContainer);
                            }
                        }
                    }

                    // The base name comes from the base container's Name, not from its items.
                    container.Info.BaseContainerName = baseContainer?.Name;

                    container.Info.ContainerInfo = GetContainerInfo(container, baseContainer);

                    container.Info.ContainerInfoFields = GetContainerInfoFields(container, baseContainer);
                }
            }
            catch (Exception e)
            {
                throw new MtoException("FillContainer: " + e.Message, e);
            }
        }

        /// <summary>
        /// Fills the info template by replacing each {Name} placeholder with the Value of the
        /// unprotected item of that name. The container's own config takes precedence over the base
        /// container's. Example: "{USRNAME}@{HOST}" with USRNAME=bob and HOST=srv gives "bob@srv".
        /// A placeholder with no unprotected item stays as written, and an item whose Value is null
        /// removes its placeholder, because String.Replace with null deletes matches.
        /// </summary>
        private string GetContainerInfo(MtoContainer container, MtoContainer baseContainer = null)
        {
            if (container?.Items == null)
            {
                return null;
            }

            // e.g. "rdp:{HOST}|ssh:{HOST}_{USRNAME}:{PRT}|{USRNAME}|{PW}|{SECURITYQUESTION_A}|{NOTES}|{URL}"
            if (container.ContainerInfoConfig != null)
            {
                return container.Items.Where(item => !item.IsProtected)
                                .Aggregate(container.ContainerInfoConfig,
                                           (current, item) => current.Replace("{" + item.Name + "}", item.Value));
            }

            if (baseContainer?.ContainerInfoConfig != null)
            {
                return container.Items.Where(item => !item.IsProtected)
                                .Aggregate(baseContainer.ContainerInfoConfig,
                                           (current, item) => current.Replace("{" + item.Name + "}", item.Value));
            }

            return null;
        }

        /// <summary>
        /// Prefers a text item literally named Name, even when its Value is null. Otherwise it
        /// takes the first text item with a value, in current item order, which is Position order
        /// after FillContainerItems. Returns null when neither exists.
        /// </summary>
        private string GetContainerName(MtoContainer container)
        {
            if (container == null || container.Items == null)
            {
                return null;
            }

            // Get first Item with Name=Name and Type=Text and no password
            var item = container.Items.FirstOrDefault(i => i.Name == "Name" && i.ContainerItemType == MtoContainerItemType.ContainerItemText);
            if (item != null)
            {
                return item.Value;
            }

            // Get first Item with Value and Type=Text and no password
            item = container.Items.FirstOrDefault(i => i.Value != null && i.ContainerItemType == MtoContainerItemType.ContainerItemText);
            return item?.Value;
        }

        /// <summary>
        /// For each container, orders items by Position, decodes list items, copies ValueMemo into
        /// Value for memo items and for URL items with a non-blank memo, and sets ContainerQuality
        /// to the lowest Quality among secret items. The list is passed by ref but never replaced.
        /// Errors are wrapped in MtoException.
        /// </summary>
        private void FillContainerItems(ref List<MtoContainer> containers)
        {
            try
            {
                foreach (MtoContainer container in containers)
                {
                    // Init quality with -1 (-1 means: No secured fields have been found)
                    container.ContainerQuality = -1;

                    if (container.Items == null)
                    {
                        continue;
                    }

                    container.Items = container.Items.OrderBy(i => i.Position)
                                               .ToList();

                    foreach (MtoContainerItem item in container.Items)
                    {
                        if (item.ContainerItemType == MtoContainerItemType.ContainerItemList)
                        {
                            MtoContainerItem item1 = item;
                            DeserializeListItem(ref item1);
                        }
                        else if (item.ContainerItemType == MtoContainerItemType.ContainerItemMemo)
                        {
                            item.Value = item.ValueMemo;
                        }
                        else if (item.ContainerItemType == MtoContainerItemType.ContainerItemUrl)
                        {
                            if (!string.IsNullOrWhiteSpace(item.ValueMemo))
                            {
                                item.Value = item.ValueMemo;
                            }
                        }
                        else if (item.IsSecret())
                        {
                            // Example: secret items with Quality 70 and 40 give 40, and a
                            // container without secret items keeps -1. Because of the else-if
                            // chain, a list, memo or URL item never counts toward quality.
                            container.ContainerQuality
                                = container.ContainerQuality == -1
                                      ? item.Quality
                                      : Math.Min(container.ContainerQuality, item.Quality);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new MtoException("FillContainerItems: " + e.Message, e);
            }
        }

        /// <summary>
        /// Same decoding as the ref overload, for callers that hold a plain reference.
        /// </summary>
        private void DeserializeListItem(MtoContainerItem item)
        {
            if (item.ContainerItemType != MtoContainerItemType.ContainerItemList || item.AdditionalData == null)
            {
                return;
            }

            // Deserialize List<string>
            using (MemoryStream memStream = new MemoryStream(Convert.FromBase64String(item.AdditionalData)))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new ListItemsBinder() };
                item.ListItems = (List<string>)binaryFormatter.Deserialize(memStream);
            }
        }
        /// <summary>
        /// Converts an item's value into its storage form before it is written. Only the first
        /// matching case applies, in this order: list, memo or URL, secret. Any other item is left
        /// as it is.
        /// </summary>
        private void PrepareContainerItem(MtoContainerItem item, bool updateItem)
        {
            if (item.ContainerItemType == MtoContainerItemType.ContainerItemList)
            {
                MtoContainerItem item1 = item;
                SerializeListItem(ref item1);
                return;
            }

            if (ValueMemoTypes.Contains(item.ContainerItemType))
            {
                item.ValueMemo = item.Value;
                item.Value = item.ContainerItemType == MtoContainerItemType.ContainerItemUrl ? item.ValueMemo.Truncate(450) : null;
                return;
            }

            // Example of the update path: when the stored row exists and Value is null or any GUID
            // string, the stored ValueMemo and Value are kept. Any other string is taken as new
            // clear text: it is moved into ValueMemo and Value becomes a new GUID. New items and
            // items with no stored row always take the second path.
            if (item.IsSecret())
            {
                if (updateItem)
                {
                    // The _encrypted value_ is set in the mobile client when a secret is saved in the container.
                    // The value can be:
                    // - Empty
                    // - A Guid signalizing no change of the encrypted _value_. The encrypted secret has been set in the actual item.
                    // - A Guid signalizing that the encrypted _value_ of the secret has changed.
                    // The _clear value_ is only transported in the value of the encrypted field, otherwise it is empty.
                    bool isGuid = Guid.TryParse(item.Value, out _);

                    var currentItem = DataRepository.GetSingleOrDefault<MtoContainerItem>(i => i.Id == item.Id);
                    if (currentItem != null && (item.Value == null || isGuid))
                    {
                        item.ValueMemo = currentItem.ValueMemo;
                        item.Value = currentItem.Value;
                    }
                    else
                    {
                        item.ValueMemo = item.Value;
                        item.Value = Guid.NewGuid().ToString();
                    }
                }
                else
                {
                    item.ValueMemo = item.Value;
                    item.Value = Guid.NewGuid().ToString();
                }
            }
        }

        /// <summary>
        /// Writes ListItems with BinaryFormatter into a memory stream and stores the bytes as
        /// Base64 in AdditionalData, the reverse of DeserializeListItem. A null ListItems leaves
        /// AdditionalData unchanged.
        /// </summary>
        private void SerializeListItem(ref MtoContainerItem item)
        {
            if (item.ContainerItemType != MtoContainerItemType.ContainerItemList || item.ListItems == null)
            {
                return;
            }

            // Serialize List<string>
            using (MemoryStream memStream = new MemoryStream())
            {
                using (StreamReader reader = new StreamReader(memStream))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(memStream, item.ListItems);
                    // Rewinds so Read copies the serialized bytes from the start; the buffer
                    // length equals everything written.
                    memStream.Position = 0;

                    byte[] encodedStr = new byte[(int)memStream.Length];

                    memStream.Read(encodedStr,
                                   0,
                                   encodedStr.Length);

                    item.AdditionalData
                        = Convert.ToBase64String(encodedStr);
                }
            }
        }

        /// <summary>
        /// Throws on the first broken rule, checked in this order: null container; a blank Name or
        /// one over 255 characters for types other than ContainerDefault; no non-deleted text item
        /// for default and form containers; ValidTimeStampUtc outside the SQL date range; duplicate
        /// item names; duplicate positions. After that, all per-item plausibility errors are
        /// collected into one MtoExceptionPlausibility.
        /// </summary>
        private void CheckContainer(MtoContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            if (container.ContainerType != MtoContainerType.ContainerDefault)
            {
                if (string.IsNullOrWhiteSpace(container.Name))
                {
                    throw new MtoException("CheckContainer: Empty names are not allowed.");
                }

                // Example: a 256-character name throws, while 255 characters pass.
                if (container.Name.Length > 255)
                {
                    throw new MtoExceptionPlausibility(
                                                       "CheckContainer: The name must not exceed the maximum length of 255 chars.",
                                                       VelrivikApiExceptionCode.PLAUSI_MAX_STRING_EXCEEDED)
                          {
                              PlausibilityField      = "name",
                              PlausibilityObjectType = typeof(MtoContainer),
                              PlausibilityType       = MtoExceptionPlausibilityType.Max_Value
                          };
                }
            }

            if (container.ContainerType == MtoContainerType.ContainerDefault ||
                container.ContainerType == MtoContainerType.ContainerFormular)
            {
                // If a container is set as favorite without any items, then the formula is without name
                if (container.Items == null ||
                    !container.Items.Any(i => i.EntityState != MtoEntityState.Deleted &&
                                              i.ContainerItemType == MtoContainerItemType.ContainerItemText))
                {
                    throw new MtoExceptionPlausibility(
                                                       "CheckContainer: Container with no text-item not allowed.",
                                                       VelrivikApiExceptionCode.PLAUSI_CONTAINER_WITHOUT_TEXT_ITEM)
                          {
                              PlausibilityField      = "items",
                              PlausibilityObjectType = typeof(MtoContainer),
                              PlausibilityType       = MtoExceptionPlausibilityType.No_Value_No_Default_Value
                          };
                }
            }

            // Both bounds apply only when a valid timestamp is set. SqlMaxDate has no time part,
            // so 31.12.9999 at 12:00 is already rejected.
            if (container.ValidTimeStampUtc != null &&
                container.ValidTimeStampUtc < SqlMinDate)
            {
                throw new MtoException("The ValidTimeStampUtc must be greater than or equal to 02.01.1753 00:00:00!", VelrivikApiExceptionCode.PLAUSI_OE_DATETIME_BEFORE_MIN);
            }

            if (container.ValidTimeStampUtc != null &&
                container.ValidTimeStampUtc > SqlMaxDate)
            {
                throw new MtoException("The ValidTimeStampUtc must be smaller than or equal to 31.12.9999 00:00:00!", VelrivikApiExceptionCode.PLAUSI_OE_DATETIME_AFTER_MAX);
            }

            if (container.Items != null)
            {
                // Stored active rows of this container are combined with incoming items marked
                // Added, NoPermission items are dropped, and any name that occurs twice fails.
                // Example: a stored active item Login plus an added item Login throws.
                if ((DataRepository.Get<MtoContainerItem>(i => i.ContainerId == container.Id &&
                                                               i.DataStates == DataStates.StateActive)
                                   .Concat(container.Items.Where(i => i.EntityState == MtoEntityState.Added))
                                   .ToList()
                              .Where(i => !i.NoPermission)
                              .GroupBy(i => i.Name)
                              .SelectMany(g => g.Skip(1))
                              .Any()
                    ))
                {
                    throw new MtoExceptionPlausibility(
                                                       "CheckContainer: Dublicated Container Item Names not allowed.",
                                                       VelrivikApiExceptionCode.PLAUSI_CONTAINER_DUBLICATED_ITEM_NAMES)
                          {
                              PlausibilityField      = "name",
                              PlausibilityObjectType = typeof(MtoContainerItem),
                              PlausibilityType       = MtoExceptionPlausibilityType.Duplicate
                          };
                }

                // Only non-deleted items count. After SetItemPosition their positions are already
                // unique.
                if (container.Items.Where(i => i.EntityState != MtoEntityState.Deleted)
                             .GroupBy(i => i.Position)
                             .SelectMany(g => g.Skip(1))
                             .Any())
                {
                    throw new MtoExceptionPlausibility(
                                                       "CheckContainer: Dublicated Container Item Position not allowed.",
                                                       VelrivikApiExceptionCode.PLAUSI_CONTAINER_DUPLICATED_ITEM_POSITION)
                          {
                              PlausibilityField      = "position",
                              PlausibilityObjectType = typeof(MtoContainerItem),
                              PlausibilityType       = MtoExceptionPlausibilityType.Duplicate
                          };
                }
                
                // PlausibilityFields holds one entry per failing item, and the exception is thrown
                // only when that list is non-empty.
                var exceptionPlausibility = new MtoExceptionPlausibility
                                            (
                                             "CheckContainer: Field Plausibility check PlausibilityFields",
                                             VelrivikApiExceptionCode.NONE
                                            )
                                            {
                                                PlausibilityObjectType = typeof(MtoContainerItem),
                                                PlausibilityFields = CheckContainerItems(container, container.ContainerType == MtoContainerType.ContainerPassword)
                                            };

                if (exceptionPlausibility.PlausibilityFields.Any())
                {
                    throw exceptionPlausibility;
                }
            }
        }

        /// <summary>
        /// Returns one plausibility entry per failing non-deleted item, with null results dropped.
        /// For ContainerDefault containers, an item with BaseContainerItemId is checked against
        /// that template item, loaded without a right check. Items of other containers are checked
        /// without a template.
        /// </summary>
        private List<MtoExceptionPlausibilityItem> CheckContainerItems(MtoContainer container, bool checkValue)
        {
            foreach (MtoContainerItem item in container.Items.Where(item => item.EntityState != MtoEntityState.Deleted))
            {
                var baseContainerItem = container.ContainerType != MtoContainerType.ContainerDefault ||
                                        !item.BaseContainerItemId.HasValue
                                            ? null
                                            : GetContainerItemWithoutRightCheck(item.BaseContainerItemId.Value);

                CheckContainerItem(item, baseContainerItem);
            }

            var activeItems = container.Items.Where(item => item.EntityState != MtoEntityState.Deleted);

            List<MtoExceptionPlausibilityItem> errorItems = new List<MtoExceptionPlausibilityItem>();

            foreach (MtoContainerItem item in activeItems)
            {
                MtoContainerItem baseContainerItem = null;

                if (container.ContainerType == MtoContainerType.ContainerDefault && item.BaseContainerItemId.HasValue)
                {
                    baseContainerItem = GetContainerItemWithoutRightCheck(item.BaseContainerItemId.Value);
                }

                errorItems.Add(CheckContainerItem(item, baseContainerItem));
            }

            return errorItems.Where(errorItem => errorItem != null)
                             .ToList();
        }

        /// <summary>
        /// NoPermission items always pass. Other items that are neither memo, URL nor secret fail
        /// when Value exceeds 450 characters; for example, a 451-character text value fails. Memo,
        /// URL and secret values are moved into ValueMemo on save and skip this bound. Everything
        /// else is decided by ContainerItemValidator.
        /// </summary>
        private MtoExceptionPlausibilityItem CheckContainerItem(MtoContainerItem item, MtoContainerItem baseContainerItem)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.NoPermission)
            {
                return null;
            }
            if (!ValueMemoTypes.Contains(item.ContainerItemType) && !item.IsSecret())
            {
                if (item.Value?.Length > 450)
                {
                    return new MtoExceptionPlausibilityItem("CheckContainerItem: Value too much Chars.",
                                                            VelrivikApiExceptionCode.PLAUSI_CONTAINER_ITEM_TOO_LONG);
                }
            }

            return ContainerItemValidator.CheckContainerItem(item, baseContainerItem);
        }

        /// <summary>
        /// Reads the template straight from the repository and returns null when it is absent or
        /// has the deleted flag set. HasFlag means any state that includes the deleted bit counts.
        /// A secret template's Value is set to null on the returned object before validation sees
        /// it.
        /// </summary>
        private MtoContainerItem GetContainerItemWithoutRightCheck(Guid itemId)
        {
            MtoContainerItem item = DataRepository.GetSingleOrDefault<MtoContainerItem>(i => i.Id == itemId);

            if (item == null)
            {
                return null;
            }

            if (item.DataStates.HasFlag(DataStates.StateDeleted))
            {
                return null;
            }

            if (item.IsSecret())
            {
                item.Value = null;
            }

            return item;
        }

        /// <summary>
        /// Limits BinaryFormatter to List&lt;string&gt;, string and string[]. Any other type named
        /// in the data stops deserialization with SerializationException.
        /// </summary>
        private sealed class ListItemsBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type from both names. An unknown name gives null from Type.GetType,
            /// which matches none of the three types and so also throws.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType($"{typeName}, {assemblyName}");

                if (type == typeof(List<string>) || type == typeof(string) || type == typeof(string[]))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in list item data.");
            }
        }
    }
}
