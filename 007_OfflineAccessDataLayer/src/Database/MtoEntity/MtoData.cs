/*
 * Abstract base for synced entities that stores both timestamps in UTC and offers local-time views
 * of them. Each timestamp write is passed through CorrectDateTimeKind. It holds sync bookkeeping
 * flags, the navigation lists for bindings, rights, tags and logbook entries, and UI-facing Error
 * and Tag properties that raise PropertyChanged. Compare checks the shared fields first and hands
 * the rest to the subclass through Compare2.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using AppUtils.Exceptions;
using AlleRo;
using Newtonsoft.Json;
using OfflineAccessDataLayer.Annotations;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Database.JalrotorEntity;

#endregion

namespace OfflineAccessDataLayer.Database.MtoEntity;

/// <summary>
/// IsReference = true keeps object identity in DataContractSerializer graphs, while Json.NET is
/// told not to write $id/$ref for this type. The KnownType list lets the DataContractSerializer
/// deserialize these derived types where MtoData is declared.
/// </summary>
[DataContract(IsReference = true)]
[JsonObject(IsReference = false)]
[KnownType(typeof(MtoContainer))]
[KnownType(typeof(MtoContainerItem))]
[KnownType(typeof(JalrotorOptionBoolean))]
[KnownType(typeof(JalrotorOptionDateTime))]
[KnownType(typeof(JalrotorOptionDouble))]
[KnownType(typeof(JalrotorOptionFile))]
[KnownType(typeof(JalrotorOptionFolder))]
[KnownType(typeof(JalrotorOptionInteger))]
[KnownType(typeof(JalrotorOptionList))]
[KnownType(typeof(JalrotorOptionString))]
[KnownType(typeof(JalrotorOptionTime))]
[KnownType(typeof(JalrotorOptionIntegerExt))]
[KnownType(typeof(JalrotorOptionDoubleExt))]
[KnownType(typeof(JalrotorOptionGlobalEncrypted))]
[KnownType(typeof(JalrotorOptionSigned))]
[KnownType(typeof(JalrotorOrganisationUnitGroup))]
[KnownType(typeof(MtoOrganisationUnitUser))]
[KnownType(typeof(MtoRole))]
[KnownType(typeof(MtoSeal))]
[KnownType(typeof(MtoTag))]
[KnownType(typeof(MtoSealTemplate))]
[KnownType(typeof(MtoActiveDirectoryProfile))]
[KnownType(typeof(MtoApplication))]
[KnownType(typeof(MtoPasswordReset))]
[KnownType(typeof(MtoReportQueryConfig))]
[KnownType(typeof(MtoSystemTask))]
[KnownType(typeof(MtoServerKey))]
[KnownType(typeof(JalrotorDiscoveredContainer))]
public abstract class MtoData : IMtoEntityWithObjectType, INotifyPropertyChanged, ISynchronizeableMtoEntity, INamedMtoDataObject, IObjectWithId
{
    #region Fields

    /// <summary>
    /// Backing fields exist so the setters below can normalize each value before storing it.
    /// </summary>
    private DateTime _timeStampUtc;
    private DateTime? _validTimeStampUtc;

    #endregion

    #region Public and Private properties

    [Index]
    [DataMember]
    public DateTime TimeStampUtc
    {
        get => _timeStampUtc;
        // Deserialization writes through this setter too, because DataMember sits on the property,
        // so incoming values are normalized as well.
        set => _timeStampUtc = value.CorrectDateTimeKind();
    }

    [DataMember]
    public DateTime? ValidTimeStampUtc
    {
        get => _validTimeStampUtc;
        set => _validTimeStampUtc = value.CorrectDateTimeKind();
    }

    [DataMember]
    public virtual JalrotorOrganisationUnit ChangedOrganisationUnit { get; set; }

    [Index]
    [DataMember]
    public Guid? ChangedOrganisationUnitId { get; set; }

    [DataMember]
    public byte[] PublicKey { get; set; }

    [DataMember]
    [Index]
    public DataStates DataStates { get; set; }

    [DataMember]
    [NotMapped]
    public bool IsFavorite { get; set; }

    [DataMember]
    [NotMapped]
    public bool HasTrigger { get; set; }

    [DataMember]
    [NotMapped]
    public bool HasTriggerAlert { get; set; }


    /// <summary>
    /// NotMapped with no DataMember means SyncOperation, EntityState and TransactionId are neither
    /// stored in the database nor included in DataContract serialization.
    /// </summary>
    [NotMapped]
    public SyncOperation SyncOperation { get; set; }

    [NotMapped]
    public MtoEntityState EntityState { get; set; }

    [NotMapped]
    public Guid TransactionId { get; set; }

    /// <summary>
    /// These flags carry no NotMapped attribute, so they are mapped by convention. They have no
    /// DataMember, so DataContract serialization leaves them out.
    /// </summary>
    public bool ExistsOnServer { get; set; }

    public bool HasLocalChanges { get; set; }

    public bool RequireResync { get; set; }
    [NotMapped]
    public long Revision { get; set; }

    public bool IsDeleted { get; set; }
    public bool HadErrorWhileSyncToServer { get; set; }
    public string LastSyncToServerError { get; set; }

    /// <summary>
    ///     Converts into local time
    /// </summary>
    [NotMapped]
    [NotMappedInDatabase]
    public DateTime TimeStamp
    {
        get => TimeStampUtc.ToLocalTime();
        set
        {
            // In a UTC+2 zone, setting 10:00 local stores 08:00 UTC. Assigning the same instant
            // again returns early.
            var newTimeStamp = value.CorrectDateTimeKind().ToUniversalTime();

            if (TimeStampUtc.Equals(newTimeStamp))
                return;

            TimeStampUtc = newTimeStamp;
        }
    }

    /// <summary>
    ///     Converts into local time
    /// </summary>
    [NotMapped]
    [NotMappedInDatabase]
    public DateTime? ValidTimeStamp
    {
        get => ValidTimeStampUtc?.ToLocalTime();
        set
        {
            // A null value stays null through the ?. chain. Nullable Equals treats null and null
            // as equal, so clearing an already empty value returns early.
            var newNullableDateTime = value.CorrectDateTimeKind()?.ToUniversalTime();
            if (ValidTimeStampUtc.Equals(newNullableDateTime))
                return;

            ValidTimeStampUtc = newNullableDateTime;
        }
    }

    [NotMapped]
    [NotMappedInDatabase]
    [IgnoreDataMember]
    public MtoExceptionPlausibilityItem Error
    {
        // The setter raises two notifications because HasError is computed from Error and has no
        // setter of its own to announce changes.
        get => _error;
        set
        {
            _error = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasError));
        }
    }

    [NotMapped]
    [NotMappedInDatabase]
    [IgnoreDataMember]
    public bool HasError => Error != null;

    [NotMapped]
    [NotMappedInDatabase]
    [IgnoreDataMember]
    public object Tag
    {
        get => _tag;
        set
        {
            _tag = value;
            OnPropertyChanged();
        }
    }

    [IgnoreDataMember]
    [NotMapped]
    [NotMappedInDatabase]
    public string IdAsString => Id.ToString();

    [IgnoreDataMember]
    [NotMapped]
    [NotMappedInDatabase]
    public ValidityPeriodEnum ValidityPeriod { get; set; }

    #endregion

    [DataMember]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [PartOfKey]
    public Guid Id { get; set; }

    #region Abstract public methodes and properties

    public abstract MtoEntityObjectType DataType();

    public abstract string DataName();

    #endregion

    #region Virtual public methodes and properties

    public virtual string ExtendedDataName()
    {
        return DataName();
    }

    public virtual string DataTypeName()
    {
        return DataType().ToString();
    }


    /// <summary>
    /// A null otherData throws on the first access. Shared fields are compared first, and Compare2
    /// runs only when all of them match.
    /// </summary>
    public bool Compare(MtoData otherData)
    {
        if (Id != otherData.Id) return false;
        if (!TimeStampUtc.DateEquals(otherData.TimeStampUtc)) return false;
        if (!ValidTimeStampUtc.DateEquals(otherData.ValidTimeStampUtc)) return false;
        if (ChangedOrganisationUnitId != otherData.ChangedOrganisationUnitId) return false;
        if (!SameTags(DataTags, otherData.DataTags)) return false;

        return Compare2(otherData);
    }

    #endregion


    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Gives outside code a public way to raise a notification for any property name, which the
    /// protected OnPropertyChanged does not allow.
    /// </summary>
    public void RaisePropertyChanged(string propName)
    {
        OnPropertyChanged(propName);
    }

    #endregion

    #region navigation properties

    /// <summary>
    /// Bindings whose DataId points at this entity, meaning this entity is the child in them.
    /// ChildDataBindings below use ParentDataId, where this entity is the parent.
    /// </summary>
    [DataMember]
    [ForeignKey(nameof(MtoDataBinding.DataId))]
    public virtual List<MtoDataBinding> ParentDataBindings { get; set; }

    [DataMember]
    [ForeignKey(nameof(MtoDataBinding.ParentDataId))]
    public virtual List<MtoDataBinding> ChildDataBindings { get; set; }

    [DataMember]
    [ForeignKey(nameof(MtoDataRight.DataId))]
    public virtual List<MtoDataRight> DataRights { get; set; }

    [DataMember]
    [ForeignKey(nameof(JalrotorDataTag.DataId))]
    public virtual List<JalrotorDataTag> DataTags { get; set; }

    [DataMember]
    [ForeignKey(nameof(MtoLogbook.DataId))]
    public virtual List<MtoLogbook> LogbookEntries { get; set; }

    [DataMember]
    [Index]
    public Guid? RightTemplateGroupId { get; set; }

    private MtoExceptionPlausibilityItem _error;

    private object _tag;

    /// <summary>
    /// Two nulls or the same list count as equal, and exactly one null counts as different.
    /// Otherwise TagId sequences are compared in order, so tags [A,B] versus [B,A] are unequal,
    /// while two empty lists are equal.
    /// </summary>
    private static bool SameTags(List<JalrotorDataTag> tags, List<JalrotorDataTag> otherTags)
    {
        if (ReferenceEquals(tags, otherTags)) return true;
        if (tags == null || otherTags == null) return false;
        return tags.Select(t => t.TagId).SequenceEqual(otherTags.Select(t => t.TagId));
    }

    /// <summary>
    /// Subclasses put their own field comparison here. It is reached only after Compare has matched
    /// the shared fields.
    /// </summary>
    protected abstract bool Compare2(MtoData otherData);

    #endregion
}
