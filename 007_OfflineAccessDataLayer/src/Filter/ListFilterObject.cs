/*
 * Defines the base filter object and its many kinds. Every kind carries FilterActive, starts
 * inactive, and has an Ident string that most kinds rebuild in their property setters from the
 * values they filter on. The filter groups use Ident, or another key, to pair entries when they
 * copy active states between groups. The KnownType list lets a DataContractSerializer read and
 * write these derived types where only ListFilterObject is declared. Because setters compute
 * Ident, the order in which properties are assigned decides the final key for some kinds.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
namespace OfflineAccessDataLayer.Filter
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using OfflineAccessDataLayer.Database.JalrotorEntity;
    using AlleRo;

    /// <summary>
    /// Filter Klasse mit bereits generierten Filter-Bedingungen
    /// </summary>
    [KnownType(typeof(ListFilterObjectByString))]
    [KnownType(typeof(ListFilterObjectContent))]
    [KnownType(typeof(ListFilterObjectDataObject))]
    [KnownType(typeof(ListFilterObjectDocumentExtension))]
    [KnownType(typeof(ListFilterObjectForm))]
    [KnownType(typeof(ListFilterObjectLogbookEvent))]
    [KnownType(typeof(ListFilterObjectOrganisationUnit))]
    [KnownType(typeof(ListFilterObjectOrganisationUnitType))]
    [KnownType(typeof(ListFilterObjectRight))]
    [KnownType(typeof(ListFilterObjectTag))]
    [KnownType(typeof(ListFilterObjectLogbook))]
    [KnownType(typeof(ListFilterObjectTrigger))]
    [KnownType(typeof(ListFilterObjectTriggerRead))]
    [KnownType(typeof(ListFilterObjectTriggerType))]
    [KnownType(typeof(ListFilterObjectApplicationType))]
    [KnownType(typeof(ListFilterObjectDataBinding))]
    [KnownType(typeof(ListFilterObjectSeal))]
    [KnownType(typeof(ListFilterObjectFavourite))]
    [KnownType(typeof(ListFilterObjectDeactivated))]
    [KnownType(typeof(ListFilterObjectHasTag))]
    [KnownType(typeof(ListFilterObjectHasLock))]

    [KnownType(typeof(ListFilterObjectDiscoveredAccountSourceTask))]
    [KnownType(typeof(ListFilterObjectCredentialCheckResult))]
    [KnownType(typeof(ListFilterObjectDiscoveredAccountSourceTypes))]
    [KnownType(typeof(ListFilterObjectDiscoveredAccountSourceResetImportance))]
    [KnownType(typeof(ListFilterObjectDiscoveredAccountSourceTransferedToContainer))]

    [KnownType(typeof(ListFilterObjectIds))]

    public class ListFilterObject
    {
        // FilterActive is nullable but starts as false, so a new filter is inactive rather than
        // unknown; Ident stays null until a subclass or caller sets it.
        public ListFilterObject() { FilterActive = false; }

        /// <summary>
        /// Is Filter active
        /// </summary>
        public bool? FilterActive { get; set; }

        /// <summary>
        /// Ident == ID des Ojektes um sicherzustellen das nicht z.b. das gleiche DataOBject mehrfach in die Liste der Filter eingehängt wird
        /// </summary>
        public string Ident { get; set; }

        /// <summary>
        /// in Universal Client = true anzeigen der Close Buttom am Filter
        /// in WPF-Client      = false wird der Filter im Filter aufgehoben
        /// </summary>
        public bool ForceShowRemoveButton { get; set; }
    }

    /// <summary>
    /// Filter Klasse für MtoEntityObjectType
    /// </summary>
    [DebuggerDisplay("ByObjectType '{DataObject}' (Active:{FilterActive==true})")]
    public class ListFilterObjectDataObject : ListFilterObject
    {
        /// <summary>
        /// The backing field lets the setter below refresh Ident whenever the object type changes.
        /// </summary>
        private MtoEntityObjectType _dataObject;

        public ListFilterObjectDataObject() { }

        /// <summary>
        /// Data Object
        /// </summary>
        public MtoEntityObjectType DataObject
        {
            get => _dataObject;
            set
            {
                _dataObject = value;
                // Ident is the string form of the object type, so two filters on the same type
                // share one Ident.
                Ident = _dataObject.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Organisation-Unit
    /// </summary>
    public class ListFilterObjectOrganisationUnit : ListFilterObject
    {
        /// <summary>
        /// Every instance gets the same fixed Ident, so by Ident all organisation-unit filters look
        /// alike; the selected unit and the sub-unit flag do not affect it.
        /// </summary>
        public ListFilterObjectOrganisationUnit() { Ident = "ListFilterObjectOrganisationUnit"; }

        public Guid? SelectedOrganisationUnitId { get; set; }
        public bool IncludeSubOrganisationUnit { get; set; }
    }

    /// <summary>
    /// Filter Klasse für Organisation-Unit-Typ
    /// </summary>
    [DebuggerDisplay("ByOuType '{OrganisationUnitType}' (Active:{FilterActive==true})")]
    public class ListFilterObjectOrganisationUnitType : ListFilterObject
    {
        public ListFilterObjectOrganisationUnitType() { }

        private FilterOrganisationUnitType _organisationUnitType;

        /// <summary>
        /// Organisation-Unit-Typ
        /// </summary>
        public FilterOrganisationUnitType OrganisationUnitType
        {
            get => _organisationUnitType;
            set
            {
                _organisationUnitType = value;
                // The key follows each new unit type, so reassigning the type changes how groups
                // pair this filter.
                Ident = _organisationUnitType.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Form
    /// </summary>  
    [DebuggerDisplay("ByForm '{Form}' (Active:{FilterActive==true})")]
    public class ListFilterObjectForm : ListFilterObject
    {
        public ListFilterObjectForm() { }

        private MtoContainer _form;

        /// <summary>
        /// Form
        /// </summary>
        public MtoContainer Form
        {
            get => _form;
            set
            {
                _form = value;
                // A null Form leaves the previous Ident in place; otherwise the container's Id
                // string becomes the Ident.
                if (_form != null) Ident = _form.Id.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Gültigkeit (Legitimate)
    /// </summary>
    [DebuggerDisplay("ByLegitimate '{LegitimateId}' (Active:{FilterActive==true})")]
    public class ListFilterObjectRight : ListFilterObject
    {
        public ListFilterObjectRight() { }
        private Guid _legitimateId;

        /// <summary>
        /// LegitimateId
        /// </summary>
        public Guid LegitimateId
        {
            get => _legitimateId;
            set
            {
                _legitimateId = value;
                // Only LegitimateId feeds Ident, so Right, CheckRightKey, OwnerRight and
                // SearchMembers can differ between two filters that still share an Ident.
                Ident = _legitimateId.ToString();
            }
        }

        public Rights Right { get; set; }

        /// <summary>
        /// CheckRightKey
        /// </summary>
        public bool CheckRightKey { get; set; }

        /// <summary>
        /// OwnerRight
        /// </summary>
        public bool? OwnerRight { get; set; } = false;

        /// <summary>
        /// SearchMembers
        /// </summary>
        public bool SearchMembers { get; set; }
    }

    /// <summary>
    /// Filter Klasse für Container nach String suchen
    /// </summary>  
    [DebuggerDisplay("ByString '{Search}' (Active:{FilterActive==true})")]
    public abstract class ListFilterObjectByString : ListFilterObject
    {
        /// <summary>
        /// Abstract base for text filters: it cannot be created itself, and its subclasses inherit
        /// the rule that maps Search to Ident.
        /// </summary>
        protected ListFilterObjectByString() { }

        private string _search;

        /// <summary>
        /// String
        /// </summary>
        public string Search
        {
            get => _search;
            set
            {
                _search = value;
                // The suffix keeps Ident non-empty even for an empty search: Search "" gives
                // "_ident", and Search null also gives "_ident" because concatenation treats null
                // as empty.
                Ident = _search + "_ident";
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Volltextsuche nach Inhalten der Datenfelder
    /// </summary>  
    [DebuggerDisplay("ByContent '{Search}' & Ext. {ExtendedSearch}' & Exact: {ExactSearch} (Active:{FilterActive==true})")]
    public class ListFilterObjectContent : ListFilterObjectByString
    {
        public ListFilterObjectContent() { }

        /// <summary>
        /// Kept in its own field, so the extended text survives when Search changes, even though
        /// Ident then drops it.
        /// </summary>
        private string _extendedSearch;

        /// <summary>
        /// SearchTags
        /// </summary>
        public bool SearchTags { get; set; }

        /// <summary>
        /// ExactSearch
        /// </summary>
        public bool ExactSearch { get; set; }

        /// <summary>
        /// SearchOrganisationUnits
        /// </summary>
        public bool SearchOrganisationUnits { get; set; }

        /// <summary>
        /// String not searched in Index
        /// </summary>
        public string ExtendedSearch
        {
            get => _extendedSearch;
            set
            {
                _extendedSearch = value;
                // Ident combines the current Search with the extended text, so assignment order
                // matters. Search "abc" followed by ExtendedSearch "x" gives "abcx_ident", but
                // setting Search afterwards resets Ident to "abc_ident" through the base setter.
                Ident = Search + _extendedSearch + "_ident";
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Containerextensionfilter nach Strings
    /// </summary> 
    public class ListFilterObjectDocumentExtension : ListFilterObjectByString
    {
        /// <summary>
        /// Adds nothing to the base: a search string for document extensions, keyed as Search plus
        /// "_ident".
        /// </summary>
        public ListFilterObjectDocumentExtension() { }
    }

    /// <summary>
    /// Filter Klasse für Tag
    /// </summary>
    [DebuggerDisplay("ByTag '{Tag}' (Active:{FilterActive==true})")]
    public class ListFilterObjectTag : ListFilterObject
    {
        private MtoTag _tag;

        public ListFilterObjectTag() { }

        /// <summary>
        /// Tag
        /// </summary>
        public MtoTag Tag
        {
            get => _tag;
            set
            {
                _tag = value;
                // As with forms, a null Tag keeps the old Ident, and a tag's Id string becomes the
                // new one.
                if (_tag != null) Ident = _tag.Id.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Containerfavoriten
    /// </summary>
    public class ListFilterObjectFavourite : ListFilterObject
    {
        private bool _isFavourite;
        public ListFilterObjectFavourite() { }
        public bool Favourite
        {
            get => _isFavourite;
            set
            {
                _isFavourite = value;
                // bool.ToString gives "True" or "False", so at most two favourite filters with a
                // set value differ by Ident.
                Ident = _isFavourite.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Logbuch
    /// </summary>  
    public class ListFilterObjectLogbook : ListFilterObject
    {
        private MtoLogbookEvent _logbookEvent;

        public ListFilterObjectLogbook() { }

        /// <summary>
        /// Backing fields for the combined logbook key; SetIdent reads all of them, while the
        /// LogbookEvent setter uses only the unit and the event.
        /// </summary>
        private Guid? _organisationUnitId;
        private ListFilterObjectLogbookDatePeriod _datePeriod;
        private DateTime? _timeStampUtcFrom;
        private DateTime? _timeStampUtcTo;
        private bool _lastLogbookEntry;
        private bool _onlyWithInfo;


        /// <summary>
        /// Concatenates seven fields, and null values add nothing. For example, with both dates and
        /// the unit null and both flags false, the key is the strings of DatePeriod and
        /// LogbookEvent followed by "FalseFalse".
        /// </summary>
        private void SetIdent() { Ident = _timeStampUtcFrom.ToString() + _timeStampUtcTo + _datePeriod + _logbookEvent + _lastLogbookEntry + _onlyWithInfo + _organisationUnitId; }

        /// <summary>
        /// MtoLogbookEvent
        /// </summary>
        public MtoLogbookEvent LogbookEvent
        {
            get => _logbookEvent;
            set
            {
                _logbookEvent = value;
                // Unlike the other setters, this one builds Ident from the organisation unit and
                // the event only. Any later SetIdent call by another setter replaces it with the
                // full key, so the final Ident depends on which property was set last.
                Ident = _organisationUnitId.ToString() + _logbookEvent.ToString();
            }
        }

        public Guid? OrganisationUnitId
        {
            get => _organisationUnitId;
            set
            {
                _organisationUnitId = value;
                // Setting the unit to null skips SetIdent and leaves the previous Ident in place.
                if (_organisationUnitId != null) SetIdent();
            }
        }

        /// <summary>
        /// Every setter from here down rebuilds the whole key through SetIdent, so changing any one
        /// date, period or flag produces a new Ident.
        /// </summary>
        public DateTime? TimeStampUtcFrom
        {
            get => _timeStampUtcFrom;
            set
            {
                // The value passes through CorrectDateTimeKind before it is stored and folded into
                // Ident; TimeStampUtcTo does the same.
                _timeStampUtcFrom = value.CorrectDateTimeKind();
                SetIdent();
            }
        }

        public ListFilterObjectLogbookDatePeriod DatePeriod
        {
            get => _datePeriod;
            set
            {
                _datePeriod = value;
                SetIdent();
            }
        }

        public DateTime? TimeStampUtcTo
        {
            get => _timeStampUtcTo;
            set
            {
                _timeStampUtcTo = value.CorrectDateTimeKind();
                SetIdent();
            }
        }

        public bool LastLogbookEntry
        {
            get => _lastLogbookEntry;
            set
            {
                _lastLogbookEntry = value;
                SetIdent();
            }
        }

        public bool OnlyWithInfo
        {
            get => _onlyWithInfo;
            set
            {
                _onlyWithInfo = value;
                SetIdent();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für den Trigger im Container
    /// </summary>
    public class ListFilterObjectTrigger : ListFilterObject
    {
        private NotifyTriggerReasons _trigger;

        public ListFilterObjectTrigger() { }

        /// <summary>
        /// Trigger
        /// </summary>
        public NotifyTriggerReasons Trigger
        {
            get => _trigger;
            set
            {
                _trigger = value;
                Ident = _trigger.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für JalrotorTriggerType
    /// </summary>
    public class ListFilterObjectTriggerType : ListFilterObject
    {
        private MtoNotifyTriggerType _triggerType;

        public ListFilterObjectTriggerType() { }

        /// <summary>
        /// TriggerType
        /// </summary>
        public MtoNotifyTriggerType TriggerType
        {
            get => _triggerType;
            set
            {
                _triggerType = value;
                Ident = _triggerType.ToString();
            }
        }
    }

    /// <summary>
    /// Keyed on a single logbook event's string form, unlike ListFilterObjectLogbook, which
    /// combines the event with dates, period, flags and unit.
    /// </summary>
    public class ListFilterObjectLogbookEvent : ListFilterObject
    {
        private MtoLogbookEvent _logbookEvent;

        public ListFilterObjectLogbookEvent() { }

        public MtoLogbookEvent LogbookEvent
        {
            get => _logbookEvent;
            set
            {
                _logbookEvent = value;
                Ident = _logbookEvent.ToString();
            }
        }
    }

    /// <summary>
    /// Ident is the string form of ReadType, so each read-type value yields its own key.
    /// </summary>
    public class ListFilterObjectTriggerRead : ListFilterObject
    {
        private ListFilterObjectTriggerReadType _readType;

        public ListFilterObjectTriggerRead() { }

        public ListFilterObjectTriggerReadType ReadType
        {
            get => _readType;
            set
            {
                _readType = value;
                Ident = _readType.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für MtoApplicationType
    /// </summary>
    [DebuggerDisplay("ByApptype '{ApplicationType}' (Active:{FilterActive==true})")]
    public class ListFilterObjectApplicationType : ListFilterObject
    {
        private MtoApplicationType _applicationType;

        public ListFilterObjectApplicationType() { }

        /// <summary>
        /// ApplicationType
        /// </summary>
        public MtoApplicationType ApplicationType
        {
            get => _applicationType;
            set
            {
                _applicationType = value;
                Ident = _applicationType.ToString();
            }
        }
    }


    /// <summary>
    /// Filter Klasse für DataBinding
    /// </summary>
    public class ListFilterObjectDataBinding : ListFilterObject
    {
        public ListFilterObjectDataBinding() { }

        private MtoEntityObjectType? _objektType;
        private Guid? _objectId;
        private ListFilterObjectBindingType _bindingsType;

        /// <summary>
        /// Ident joins object type, object id and binding type, and unset nullable parts add an
        /// empty string; a filter with only BindingsType set is keyed by that value's string alone.
        /// </summary>
        private void SetIdent() { Ident = _objektType.ToString() + _objectId + _bindingsType; }

        /// <summary>
        /// Each of the three setters calls SetIdent, so after any of them the key reflects all
        /// three current values, whatever the order of assignment.
        /// </summary>
        public MtoEntityObjectType? ObjektType
        {
            get => _objektType;
            set
            {
                _objektType = value;
                SetIdent();
            }
        }

        public Guid? ObjectId
        {
            get => _objectId;
            set
            {
                _objectId = value;
                SetIdent();
            }
        }

        public ListFilterObjectBindingType BindingsType
        {
            get => _bindingsType;
            set
            {
                _bindingsType = value;
                SetIdent();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Container mit Siegel
    /// </summary>  
    public class ListFilterObjectSeal : ListFilterObject
    {

        public ListFilterObjectSeal() { }

        private ListFilterObjectSealType _filterType;
        private Guid? _legitimateId;

        /// <summary>
        /// Ident joins the seal filter type with the optional legitimate id; with no id, the key is
        /// just the type's string form.
        /// </summary>
        private void SetIdent() { Ident = _filterType.ToString() + _legitimateId; }

        /// <summary>
        /// Filter
        /// </summary>
        public ListFilterObjectSealType FilterType
        {
            get => _filterType;
            set
            {
                _filterType = value;
                SetIdent();
            }
        }

        /// <summary>
        /// LegitimateId
        /// </summary>
        public Guid? LegitimateId
        {
            get => _legitimateId;
            set
            {
                _legitimateId = value;
                SetIdent();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Deaktivierte Container
    /// </summary>
    public class ListFilterObjectDeactivated : ListFilterObject
    {
        /// <summary>
        /// Ident is set only in the IsDeactivated setter, so an instance whose flag was never
        /// assigned keeps a null Ident even though the flag reads false.
        /// </summary>
        private bool _isDeactivated;

        public ListFilterObjectDeactivated() { }

        /// <summary>
        /// DataContainer ist deaktiviert
        /// </summary>
        public bool IsDeactivated
        {
            get => _isDeactivated;
            set
            {
                _isDeactivated = value;
                Ident = _isDeactivated.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Container mit Tags
    /// </summary>
    public class ListFilterObjectHasTag : ListFilterObject
    {

        /// <summary>
        /// Same pattern as the deactivated filter: the key is "True" or "False" once HasTag has
        /// been assigned, and null before that.
        /// </summary>
        public ListFilterObjectHasTag() { }

        private bool _hasTag;

        /// <summary>
        /// DataContainer hat Tag
        /// </summary>
        public bool HasTag
        {
            get => _hasTag;
            set
            {
                _hasTag = value;
                Ident = _hasTag.ToString();
            }
        }
    }

    /// <summary>
    /// Filter Klasse für Container mit Locks
    /// </summary>
    public class ListFilterObjectHasLock : ListFilterObject
    {

        /// <summary>
        /// Keyed like the other flag filters; only an explicit assignment of HasLock, even of
        /// false, gives the filter an Ident.
        /// </summary>
        public ListFilterObjectHasLock() { }

        private bool _hasLock;

        /// <summary>
        /// DataContainer hat Lock
        /// </summary>
        public bool HasLock
        {
            get => _hasLock;
            set
            {
                _hasLock = value;
                Ident = _hasLock.ToString();
            }
        }
    }

    /// <summary>
    /// Discovered-source type filter; ListFilterGroupDiscoveredAccountSourceTypes pairs these by
    /// the Ident this setter builds from DiscoveredType.
    /// </summary>
    public class ListFilterObjectDiscoveredAccountSourceTypes : ListFilterObject
    {
        public ListFilterObjectDiscoveredAccountSourceTypes() { }

        private JalrotorDiscoveredAccountSourceType _discoveredType;

        /// <summary>
        /// DiscoveredType
        /// </summary>
        public JalrotorDiscoveredAccountSourceType DiscoveredType
        {
            get => _discoveredType;
            set
            {
                _discoveredType = value;
                Ident = _discoveredType.ToString();
            }
        }
    }

    public class ListFilterObjectDiscoveredAccountSourceResetImportance : ListFilterObject
    {
        public ListFilterObjectDiscoveredAccountSourceResetImportance() { }

        /// <summary>
        /// The setter turns this value into the Ident that the reset-importance group compares when
        /// copying active states.
        /// </summary>
        private ResetImportance _resetImportance;

        /// <summary>
        /// ResetImportance
        /// </summary>
        public ResetImportance ResetImportance
        {
            get => _resetImportance;
            set
            {
                _resetImportance = value;
                Ident = _resetImportance.ToString();
            }
        }
    }

    /// <summary>
    /// Its Ident, "True" or "False" once TransferedToContainer is set, is the key the
    /// transferred-to-container group compares.
    /// </summary>
    public class ListFilterObjectDiscoveredAccountSourceTransferedToContainer : ListFilterObject
    {
        public ListFilterObjectDiscoveredAccountSourceTransferedToContainer() { }

        private bool _transferedToContainer;

        /// <summary>
        /// TransferedToContainer
        /// </summary>
        public bool TransferedToContainer
        {
            get => _transferedToContainer;
            set
            {
                _transferedToContainer = value;
                Ident = _transferedToContainer.ToString();
            }
        }
    }
}
