/*
 * Describes a list query as paging, state and time-range settings plus a list of typed filter
 * groups, and merges one such filter into another. MatchFilter does the merge: it lines up this
 * filter's groups with an incoming filter's groups by runtime type, appends groups where the
 * incoming filter has more of a type, passes the rest to each group's MatchGroup to copy selection
 * state, and finally drops group types the incoming filter lacks. Each ListFilterGroup subclass
 * owns one list or filter object. Its MatchGroup either copies FilterActive flags from items
 * matched on Ident or takes over the incoming object. The KnownType attributes let a data contract
 * serializer carry the concrete group types through the abstract FilterGroups list.
 */
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using OfflineAccessDataLayer.Database.MtoEntity;


namespace OfflineAccessDataLayer.Filter
{
    /// <summary>
    /// Lets a data contract serializer accept a ContainerListFilter wherever a ListFilter is
    /// declared.
    /// </summary>
    [KnownType(typeof(ContainerListFilter))]
    public class ListFilter
    {
        public ListFilter()
        {
            // FilterGroups starts empty so AddParent and MatchFilter can add to it without a null
            // check; setting it to null through the public setter makes both throw.
            FilterGroups = new List<ListFilterGroup>();
        }

        /// <summary>
        /// Merges the groups of filter into this one, keyed by exact runtime type, so a subclass
        /// counts separately from its base. Throws if filter or either FilterGroups list is null.
        /// Example: this has one OrganisationUnit group and filter has two OrganisationUnit groups
        /// and one Tag group. The first incoming OrganisationUnit group is appended (1 &lt; 2), the
        /// second is matched into this filter's first OrganisationUnit group, the Tag group is
        /// appended (0 &lt; 1), and nothing is removed.
        /// </summary>
        public void MatchFilter(ListFilter filter)
        {
            // Per-type count of this filter's groups; it is raised as groups are appended, so each
            // type is topped up only to the incoming count and no further.
            var myGroupCount = new Dictionary<Type, int>();
            var compareGroupCount = new Dictionary<Type, int>();
            
            foreach (var myGroup in FilterGroups)
            {
                if (!myGroupCount.ContainsKey(myGroup.GetType()))
                {
                    myGroupCount.Add(myGroup.GetType(), 0);
                }

                myGroupCount[myGroup.GetType()] += 1;
            }

            foreach (var compareGroup in filter.FilterGroups)
            {
                if (!compareGroupCount.ContainsKey(compareGroup.GetType()))
                {
                    compareGroupCount.Add(compareGroup.GetType(), 0);
                }

                compareGroupCount[compareGroup.GetType()] += 1;
            }


            // Appended groups are the incoming instances themselves, so both filters share them
            // afterwards. Once the counts are equal, every further incoming group of that type is
            // matched into the first group of that type here. With two groups of a type on both
            // sides, both incoming groups are applied to the first one in turn and the second one
            // is left as it was.
            foreach (var compareGroup in filter.FilterGroups)
            {
                var grpType = compareGroup.GetType();

                if (!myGroupCount.ContainsKey(grpType))
                {
                    // Registers a type this filter has none of, so the count below starts at 0 and
                    // the incoming group gets appended.
                    myGroupCount.Add(grpType, 0);
                }

                if (myGroupCount[grpType] < compareGroupCount[grpType])
                {
                    myGroupCount[grpType]++;
                    FilterGroups.Add(compareGroup);
                }
                else
                {
                    var myFilterGroup = FilterGroups.FirstOrDefault(g => g.GetType() == grpType);
                    if (myFilterGroup != null)
                    {
                        // AndLinkedGroup and Expanded are copied here rather than in MatchGroup,
                        // so every subclass gets them; MatchGroup then deals only with the group's
                        // own content.
                        myFilterGroup.AndLinkedGroup = compareGroup.AndLinkedGroup;
                        myFilterGroup.Expanded = compareGroup.Expanded;

                        myFilterGroup.MatchGroup(compareGroup);
                    }
                }
            }

            // Keeps only group types the incoming filter also has. Surplus groups of a type that
            // is present stay: with three OrganisationUnit groups here and one incoming, all three
            // remain. FilterGroups becomes a new list, so a reference to the old list held
            // elsewhere no longer follows this filter.
            FilterGroups = FilterGroups.Where(g => filter.FilterGroups.Any(cg => cg.GetType() == g.GetType())).ToList();
        }

        public DataStates DataStates { get; set; }
        public DataStates ExcludeDataState { get; set; }
        public int First { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
        public string PageOrder { get; set; }
        public bool PageOrderAsc { get; set; }
        public Guid? DataId { get; set; }
        private DateTime? _timeStampUtcFrom;

        public DateTime? TimeStampUtcFrom
        {
            get { return _timeStampUtcFrom; }
            // Stores the result of the CorrectDateTimeKind extension rather than the raw value, so
            // reading the property back gives what that call produced; the other three time bounds
            // below work the same way.
            set { _timeStampUtcFrom = value.CorrectDateTimeKind(); }
        }
        private DateTime? _timeStampUtcTo;

        public DateTime? TimeStampUtcTo
        {
            get { return _timeStampUtcTo; }
            set { _timeStampUtcTo = value.CorrectDateTimeKind(); }
        }

        private DateTime? _validTimeStampUtcFrom;

        public DateTime? ValidTimeStampUtcFrom
        {
            get { return _validTimeStampUtcFrom; }
            set { _validTimeStampUtcFrom = value.CorrectDateTimeKind(); }
        }

        private DateTime? _validTimeStampUtcTo;

        public DateTime? ValidTimeStampUtcTo
        {
            get { return _validTimeStampUtcTo; }
            set { _validTimeStampUtcTo = value.CorrectDateTimeKind(); }
        }

        /// <summary>
        /// Typed as the abstract base, which is why every concrete group has to be listed as a
        /// KnownType on ListFilterGroup to survive data contract serialization.
        /// </summary>
        public List<ListFilterGroup> FilterGroups { get; set; }

        public bool SaveFilter { get; set; }

        /// <summary>
        /// Appends an organisation-unit group that selects parentId. Existing organisation-unit
        /// groups are kept, so each call adds one more group.
        /// </summary>
        public void AddParent(Guid parentId, bool includeSubOrganisationUnit, bool checkRights)
        {
            // The nested initializer without new sets properties on the
            // ListFilterObjectOrganisationUnit that the group's constructor already created.
            // CheckRights then overrides the constructor's default of true.
            var ouGroup = new ListFilterGroupOrganisationUnit
            {
                OrganisationUnitFilter =
                {
                    SelectedOrganisationUnitId = parentId,
                    IncludeSubOrganisationUnit = includeSubOrganisationUnit,
                    FilterActive = true
                },
                CheckRights = checkRights
            };

            FilterGroups.Add(ouGroup);
        }
    }

    // Every concrete group that may travel in FilterGroups must be listed here for data contract
    // deserialization through the base type; a new subclass left out cannot be read back.
    [KnownType(typeof(ListFilterGroupContent))]
    [KnownType(typeof(ListFilterGroupDataObject))]
    [KnownType(typeof(ListFilterGroupDocumentExtension))]
    [KnownType(typeof(ListFilterGroupForm))]
    [KnownType(typeof(ListFilterGroupLogbookEvent))]
    [KnownType(typeof(ListFilterGroupOrganisationUnit))]
    [KnownType(typeof(ListFilterGroupOrganisationUnitType))]
    [KnownType(typeof(ListFilterGroupRightTemplate))]
    [KnownType(typeof(ListFilterGroupRight))]
    [KnownType(typeof(ListFilterGroupTag))]
    [KnownType(typeof(ListFilterGroupLogbook))]
    [KnownType(typeof(ListFilterGroupTrigger))]
    [KnownType(typeof(ListFilterGroupTriggerRead))]
    [KnownType(typeof(ListFilterGroupTriggerType))]
    [KnownType(typeof(ListFilterGroupApplicationType))]
    [KnownType(typeof(ListFilterGroupDataBinding))]
    [KnownType(typeof(ListFilterGroupSeal))]
    [KnownType(typeof(ListFilterGroupFavourite))]
    [KnownType(typeof(ListFilterGroupDeactivated))]
    [KnownType(typeof(ListFilterGroupHasTag))]
    [KnownType(typeof(ListFilterGroupHasLock))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceTypes))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceResetImportance))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceTransferedToContainer))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceResetable))]
    [KnownType(typeof(ListFilterGroupDiscoveredAccountSourceTask))]
    [KnownType(typeof(ListFilterGroupCredentialCheckResult))]
    [KnownType(typeof(ListFilterGroupIds))]
    [KnownType(typeof(ListFilterGroupValidState))]
    public abstract class ListFilterGroup
    {
        // MatchFilter calls this only with a group of the same runtime type. Each override still
        // checks the type and returns unchanged when the argument does not fit.
        public abstract void MatchGroup(ListFilterGroup group);

        public bool Expanded { get; set; }

        public bool AndLinkedGroup { get; set; }
    }

    public class ListFilterGroupDataObject : ListFilterGroup
    {
        public ListFilterGroupDataObject()
        {
            DataObjectFilters = new List<ListFilterObjectDataObject>();
        }

        /// <summary>
        /// Copies FilterActive from each incoming item onto this group's first item with the same
        /// Ident. Incoming items without a counterpart are ignored, so the item list itself never
        /// grows or shrinks. If the incoming list repeats an Ident, the last occurrence's flag is
        /// the one left set.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDataObject))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupDataObject)group).DataObjectFilters)
            {
                var searchFilter =
                    DataObjectFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectDataObject> DataObjectFilters { get; set; }
    }

    public class ListFilterGroupOrganisationUnit : ListFilterGroup
    {
        public ListFilterGroupOrganisationUnit()
        {
            OrganisationUnitFilter = new ListFilterObjectOrganisationUnit();
            CheckRights = true;
        }

        /// <summary>
        /// Takes over the incoming group's filter object by reference instead of copying its
        /// fields, so both groups share one ListFilterObjectOrganisationUnit afterwards.
        /// CheckRights is not taken over, so this side's value stays.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupOrganisationUnit))
            {
                return;
            }

            OrganisationUnitFilter = ((ListFilterGroupOrganisationUnit)group).OrganisationUnitFilter;
        }

        public ListFilterObjectOrganisationUnit OrganisationUnitFilter { get; set; }
        public bool CheckRights { get; set; }
    }

    public class ListFilterGroupOrganisationUnitType : ListFilterGroup
    {
        public ListFilterGroupOrganisationUnitType()
        {
            TypeFilters = new List<ListFilterObjectOrganisationUnitType>();
        }

        /// <summary>
        /// Same Ident-based FilterActive copy as ListFilterGroupDataObject.MatchGroup, applied to
        /// TypeFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupOrganisationUnitType))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupOrganisationUnitType)group).TypeFilters)
            {
                var searchFilter =
                    TypeFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectOrganisationUnitType> TypeFilters { get; set; }
    }

    public class ListFilterGroupForm : ListFilterGroup
    {
        public ListFilterGroupForm()
        {
            FormFilters = new List<ListFilterObjectForm>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, applied to FormFilters; forms present only in the
        /// incoming group are not added.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupForm))
            {
                return;
            }

            foreach (var compareForm in ((ListFilterGroupForm)group).FormFilters)
            {
                var searchFilter =
                    FormFilters.FirstOrDefault(t => t.Ident == compareForm.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareForm.FilterActive;
                }
            }
        }

        public List<ListFilterObjectForm> FormFilters { get; set; }
    }

    public class ListFilterGroupRight : ListFilterGroup
    {
        public ListFilterGroupRight()
        {
            RightFilters = new List<ListFilterObjectRight>();
        }

        /// <summary>
        /// The is check also lets a ListFilterGroupRightTemplate through.
        /// ListFilterGroupRightTemplate inherits this method, so merging templates copies only the
        /// RightFilters flags and leaves the three template properties unchanged.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupRight))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupRight)group).RightFilters)
            {
                var searchFilter =
                    RightFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectRight> RightFilters { get; set; }
    }

    /// <summary>
    /// Counts as its own type in MatchFilter because that method compares GetType, so it is never
    /// merged with a plain ListFilterGroupRight there.
    /// </summary>
    public class ListFilterGroupRightTemplate : ListFilterGroupRight
    {
        public Guid? SelectedOrganisationUnitId { get; set; }
        public Guid? SelectedTemplateGroupId { get; set; }
        /// <summary>
        /// Starts as false rather than null; it is null only when a caller sets it so.
        /// </summary>
        public bool? IsActive { get; set; } = false;
    }

    public abstract class ListFilterGroupForStringLists<T> : ListFilterGroup where T : ListFilterObjectByString
    {
        protected ListFilterGroupForStringLists()
        {
            SearchList = new List<T>();
        }

        /// <summary>
        /// Replaces the whole list with the incoming group's list object, so entries missing from
        /// the incoming list disappear and both groups share one list afterwards. The as cast needs
        /// the same T, so a content group never takes a document-extension group's list.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            var childGroup = group as ListFilterGroupForStringLists<T>;
            if (childGroup == null)
            {
                return;
            }

            SearchList = childGroup.SearchList;

        }

        public List<T> SearchList { get; set; }
    }

    public class ListFilterGroupContent : ListFilterGroupForStringLists<ListFilterObjectContent>
    {
        /// <summary>
        /// Not touched by MatchGroup, so a merge keeps this side's value.
        /// </summary>
        public bool ForceShowRemoveButton { get; set; }
    }

    public class ListFilterGroupDocumentExtension : ListFilterGroupForStringLists<ListFilterObjectDocumentExtension>
    {
    }

    public class ListFilterGroupTag : ListFilterGroup
    {
        public ListFilterGroupTag()
        {
            TagList = new List<ListFilterObjectTag>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident as the other list groups, applied to TagList.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupTag))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupTag)group).TagList)
            {
                var searchFilter =
                    TagList.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectTag> TagList { get; set; }
    }


    public class ListFilterGroupFavourite : ListFilterGroup
    {
        public ListFilterGroupFavourite()
        {
            FavouriteList = new List<ListFilterObjectFavourite>();
        }

        /// <summary>
        /// Walks this group's own items and looks each one up in the incoming list, the reverse
        /// direction from ListFilterGroupDataObject. The result is the same unless the incoming
        /// list repeats an Ident; then the first occurrence wins here.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            var childGroup = group as ListFilterGroupFavourite;
            if (childGroup == null)
            {
                return;
            }

            foreach (var currentFavourite in FavouriteList)
            {
                var filterFavourite = childGroup.FavouriteList.FirstOrDefault(t => t.Ident == currentFavourite.Ident);
                if (filterFavourite != null)
                {
                    currentFavourite.FilterActive = filterFavourite.FilterActive;
                }
            }

        }

        public List<ListFilterObjectFavourite> FavouriteList { get; set; }
    }


    public class ListFilterGroupLogbook : ListFilterGroup
    {
        public ListFilterGroupLogbook()
        {
            LogbookList = new List<ListFilterObjectLogbook>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming LogbookList.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupLogbook))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupLogbook)group).LogbookList)
            {
                var searchFilter =
                    LogbookList.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectLogbook> LogbookList { get; set; }
    }

    public class ListFilterGroupTrigger : ListFilterGroup
    {
        public ListFilterGroupTrigger()
        {
            TriggerFilters = new List<ListFilterObjectTrigger>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming TriggerFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupTrigger))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupTrigger)group).TriggerFilters)
            {
                var searchFilter =
                    TriggerFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectTrigger> TriggerFilters { get; set; }
    }

    public class ListFilterGroupTriggerType : ListFilterGroup
    {
        public ListFilterGroupTriggerType()
        {
            TriggerTypeFilters = new List<ListFilterObjectTriggerType>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming TriggerTypeFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupTriggerType))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupTriggerType)group).TriggerTypeFilters)
            {
                var searchFilter =
                    TriggerTypeFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectTriggerType> TriggerTypeFilters { get; set; }
    }


    public class ListFilterGroupTriggerRead : ListFilterGroup
    {
        public ListFilterGroupTriggerRead()
        {
            TriggerRead = new List<ListFilterObjectTriggerRead>();
        }

        /// <summary>
        /// Same own-items-first lookup as ListFilterGroupFavourite.MatchGroup, so an Ident repeated
        /// in the incoming list takes its first flag.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            var childGroup = group as ListFilterGroupTriggerRead;
            if (childGroup == null)
            {
                return;
            }

            foreach (var currentType in TriggerRead)
            {
                var findTrigger = childGroup.TriggerRead.FirstOrDefault(t => t.Ident == currentType.Ident);
                if (findTrigger != null)
                {
                    currentType.FilterActive = findTrigger.FilterActive;
                }
            }
        }

        public List<ListFilterObjectTriggerRead> TriggerRead { get; set; }
    }

    public class ListFilterGroupLogbookEvent : ListFilterGroup
    {
        public ListFilterGroupLogbookEvent()
        {
            EventFilters = new List<ListFilterObjectLogbookEvent>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming EventFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupLogbookEvent))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupLogbookEvent)group).EventFilters)
            {
                var searchFilter =
                    EventFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectLogbookEvent> EventFilters { get; set; }
    }

    public class ListFilterGroupApplicationType : ListFilterGroup
    {
        public ListFilterGroupApplicationType()
        {
            ApplicationTypeFilters = new List<ListFilterObjectApplicationType>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming ApplicationTypeFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupApplicationType))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupApplicationType)group).ApplicationTypeFilters)
            {
                var searchFilter =
                    ApplicationTypeFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectApplicationType> ApplicationTypeFilters { get; set; }
    }

    public class ListFilterGroupDataBinding : ListFilterGroup
    {
        public ListFilterGroupDataBinding()
        {
            BindingFilters = new List<ListFilterObjectDataBinding>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming BindingFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDataBinding))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupDataBinding)group).BindingFilters)
            {
                var searchFilter =
                    BindingFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectDataBinding> BindingFilters { get; set; }
    }

    public class ListFilterGroupSeal : ListFilterGroup
    {
        public ListFilterGroupSeal()
        {
            SealFilters = new List<ListFilterObjectSeal>();
        }

        /// <summary>
        /// Same FilterActive copy by Ident, driven by the incoming SealFilters.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupSeal))
            {
                return;
            }

            foreach (var compareData in ((ListFilterGroupSeal)group).SealFilters)
            {
                var searchFilter =
                    SealFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (searchFilter != null)
                {
                    searchFilter.FilterActive = compareData.FilterActive;
                }
            }
        }

        public List<ListFilterObjectSeal> SealFilters { get; set; }
    }

    /// <summary>
    /// Still listed as a KnownType on ListFilterGroup, so filters serialized with this group can
    /// still be deserialized.
    /// </summary>
    [Obsolete("This filter group is obsolete. Use 'ListFilterGroupValidState' instead!")]
    public class ListFilterGroupDeactivated : ListFilterGroup
    {
        public ListFilterGroupDeactivated()
        {
            DeactivatedList = new List<ListFilterObjectDeactivated>();
        }

        /// <summary>
        /// Walks this group's own DeactivatedList and takes the flag from the first incoming item
        /// with the same Ident; items found only in the incoming list are ignored.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if(!(group is ListFilterGroupDeactivated childGroup))
            {
                return;
            }

            foreach (var currentDeactivated in DeactivatedList)
            {
                var findFilter = childGroup.DeactivatedList.FirstOrDefault(d => d.Ident == currentDeactivated.Ident);
                if (findFilter != null)
                {
                    currentDeactivated.FilterActive = findFilter.FilterActive;
                }
            }
        }

        public List<ListFilterObjectDeactivated> DeactivatedList { get; set; }
    }

    public class ListFilterGroupHasTag : ListFilterGroup
    {
        public ListFilterGroupHasTag()
        {
            HasTagItems = new List<ListFilterObjectHasTag>();
        }

        /// <summary>
        /// Own-items-first lookup as in ListFilterGroupFavourite: each HasTagItems entry takes
        /// FilterActive from the first incoming item with its Ident.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupHasTag childGroup))
            {
                return;
            }

            foreach (var currentItem in HasTagItems)
            {
                var findFilter = childGroup.HasTagItems.FirstOrDefault(t => t.Ident == currentItem.Ident);
                if (findFilter != null)
                {
                    currentItem.FilterActive = findFilter.FilterActive;
                }
            }
        }

        public List<ListFilterObjectHasTag> HasTagItems { get; set; }
    }

    public class ListFilterGroupHasLock : ListFilterGroup
    {
        public ListFilterGroupHasLock()
        {
            HasLockList = new List<ListFilterObjectHasLock>();
        }

        /// <summary>
        /// Own-items-first lookup as in ListFilterGroupFavourite: each HasLockList entry takes
        /// FilterActive from the first incoming item with its Ident, and entries without a match
        /// keep their flag.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupHasLock childGroup))
            {
                return;
            }

            foreach (var currentHasLock in HasLockList)
            {
                var findFilter = childGroup.HasLockList.FirstOrDefault(d => d.Ident == currentHasLock.Ident);
                if (findFilter != null)
                {
                    currentHasLock.FilterActive = findFilter.FilterActive;
                }
            }
        }

        public List<ListFilterObjectHasLock> HasLockList { get; set; }
    }

}
