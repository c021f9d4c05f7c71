// Stand-in for the data classes of the server API client library (namespace VelrivikApi.Data; the library is not in
// the repo and no registry serves it). Plain classes with the members the app reads and writes; the client sends
// them to the server as JSON. EncryptionKeyType carries the entity key-type enum as its number.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VelrivikApi.Data.Enums;

namespace VelrivikApi.Data
{
    /// <summary>Base of every server data object (container, item, tag, user, group, role, seal, ...).</summary>
    public class VelrivikData
    {
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public Guid Id { get; set; }
        public DateTime TimeStampUtc { get; set; }
        public DateTime? ValidTimeStampUtc { get; set; }
        public Guid? ChangedOrganisationUnitId { get; set; }
        public VelrivikOrganisationUnit ChangedOrganisationUnit { get; set; }
        public byte[] PublicKey { get; set; }
        public VelrivikDataStates DataStates { get; set; }
        public List<VelrivikDataBinding> ParentDataBindings { get; set; }
        public List<VelrivikDataBinding> ChildDataBindings { get; set; }
        public List<VelrivikDataRight> DataRights { get; set; }
        public List<VelrivikDataTag> DataTags { get; set; }
        public List<VelrivikLogbook> LogbookEntries { get; set; }
        public bool IsFavorite { get; set; }
        public bool HasTrigger { get; set; }
        public bool HasTriggerAlert { get; set; }
    }

    public class VelrivikContainer : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? BaseContainerId { get; set; }
        public VelrivikContainer BaseContainer { get; set; }
        public List<VelrivikContainerItem> Items { get; set; }
        public Guid? DocumentDataId { get; set; }
        public VelrivikDocumentData DocumentData { get; set; }
        public string DocumentType { get; set; }
        public string DocumentPath { get; set; }
        public long DocumentSize { get; set; }
        public string DocumentMeta { get; set; }
        public string DocumentParams { get; set; }
        public int DocumentCacheDeleteTime { get; set; }
        public VelrivikContainerType ContainerType { get; set; }
        public string ContainerInfoConfig { get; set; }
        public VelrivikContainerInfo Info { get; set; }
        public int ContainerQuality { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikContainerItem : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public VelrivikContainerItemDescHighlight ContainerItemDescHighlightType { get; set; }
        public string Value { get; set; }
        public string ValueMemo { get; set; }
        public int? ValueInt { get; set; }
        public bool? ValueBool { get; set; }
        public DateTime? ValueDateUtc { get; set; }
        public decimal? ValueDecimal { get; set; }
        public string ValueHash { get; set; }
        public string AdditionalData { get; set; }
        public bool Mandatory { get; set; }
        public int Position { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string AllowedChars { get; set; }
        public string Regex { get; set; }
        public int Quality { get; set; }
        public bool AllowOnlyGeneratedPasswords { get; set; }
        public bool SecretValueRequiredReason { get; set; }
        public VelrivikPolicy Policy { get; set; }
        public Guid? PolicyId { get; set; }
        public Guid ContainerId { get; set; }
        /// <summary>Back-reference to the owning container (which lists this item); not sent, ContainerId is.</summary>
        [JsonIgnore] public VelrivikContainer Container { get; set; }
        public Guid? BaseContainerItemId { get; set; }
        public VelrivikContainerItem BaseContainerItem { get; set; }
        public VelrivikContainerItemType ContainerItemType { get; set; }
        public bool CheckPolicy { get; set; }
        public List<string> ListItems { get; set; }
        public bool NoPermission { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikContainerInfo
    {
        public string BaseContainerName { get; set; }
        public string ContainerName { get; set; }
        public string ContainerInfo { get; set; }
        public List<VelrivikContainerInfoField> ContainerInfoFields { get; set; }
    }

    public class VelrivikContainerInfoField
    {
        public Guid ContainerId { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
        public DateTime? ValueDateUtc { get; set; }
        public VelrivikContainerInfoFieldType FieldType { get; set; }
    }

    public class VelrivikDocumentData
    {
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public Guid Id { get; set; }
        public byte[] DocumentData { get; set; }
    }

    public class VelrivikPolicy
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int PasswordLenght { get; set; }
        public bool UpperCase { get; set; }
        public bool LowerCase { get; set; }
        public bool Numbers { get; set; }
        public bool SpecialChars { get; set; }
        public int RequiredCategories { get; set; }
        public bool Space { get; set; }
        public bool SimilarChars { get; set; }
        public string NotAllowedChars { get; set; }
        public string SpecialCharList { get; set; }
        public string NotAllowedPasswords { get; set; }
        public int NotAllowedPasswordCount { get; set; }
        public bool NotAllowedPasswordUsername { get; set; }
        public int MinimumPasswordQuality { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikTag : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Color { get; set; }
        public bool SystemTag { get; set; }
        public int FilterUsageCount { get; set; }
        public DateTime LastFilterUsageUtc { get; set; }
    }

    public class VelrivikDataTag
    {
        public Guid Id { get; set; }
        public Guid DataId { get; set; }
        public Guid TagId { get; set; }
        public VelrivikTag Tag { get; set; }
        public Guid? OrganisationUnitId { get; set; }
        public VelrivikOrganisationUnit OrganisationUnit { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikDataRight
    {
        public Guid DataId { get; set; }
        public VelrivikData Data { get; set; }
        public Guid LegitimateId { get; set; }
        public VelrivikData Legitimate { get; set; }
        public byte[] LegitimatePublicKey { get; set; }
        public VelrivikRights Rights { get; set; }
        public byte[] RightKey { get; set; }
        public bool HasRightKey { get; set; }
        public bool OwnerRight { get; set; }
        public Guid? SealId { get; set; }
        public VelrivikSeal Seal { get; set; }
        public bool SecuredData { get; set; }
        public DateTime? ValidFromUtc { get; set; }
        public DateTime? ValidToUtc { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikDataBinding
    {
        public Guid DataId { get; set; }
        public VelrivikEntityObjectType DataType { get; set; }
        public VelrivikData Data { get; set; }
        public Guid ParentDataId { get; set; }
        public VelrivikEntityObjectType ParentDataType { get; set; }
        public VelrivikData ParentData { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikLogbook
    {
        public Guid Id { get; set; }
        public Guid DataId { get; set; }
        public string Info { get; set; }
        public string DataName { get; set; }
        public VelrivikEntityObjectType? DataType { get; set; }
        public Guid? DataActiveDirectoryProfileId { get; set; }
        public VelrivikLogbookEvent LogbookEvent { get; set; }
        public DateTime TimeStampUtc { get; set; }
        public Guid? OrganisationUnitId { get; set; }
        public VelrivikOrganisationUnit OrganisationUnit { get; set; }
        public string ClientIpAdress { get; set; }
        public string ClientMacAdress { get; set; }
        public string ClientUser { get; set; }
        public string ClientComputerName { get; set; }
        public string ClientType { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
    }

    public class VelrivikOrganisationUnit : VelrivikData
    {
        public byte[] Image { get; set; }
        public Guid? ActiveDirectoryObjektId { get; set; }
        public Guid? ActiveDirectoryProfileId { get; set; }
        public VelrivikActiveDirectoryProfile ActiveDirectoryProfile { get; set; }
        public bool ActiveDirectorySync { get; set; }
    }

    public class VelrivikOrganisationUnitGroup : VelrivikOrganisationUnit
    {
        public string GroupName { get; set; }
        public string Description { get; set; }
        public string ActiveDirectoryDomain { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikOrganisationUnitUser : VelrivikOrganisationUnit
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public string Office { get; set; }
        public string Phone { get; set; }
        public string Mobilephone { get; set; }
        public string Mail { get; set; }
        public string ZipCode { get; set; }
        public string Street { get; set; }
        public string Place { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string ActiveDirectoryDomain { get; set; }
        public bool HasToChangePasswordOnNextLogin { get; set; }
        public bool RestrictiveUser { get; set; }
        public DateTime? LastLoginUtc { get; set; }
        public DateTime LastPasswordChangeUtc { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikActiveDirectoryProfile : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool MasterKeyModus { get; set; }
        public Guid? ServerKeyId { get; set; }
        public VelrivikServerKey ServerKey { get; set; }
        public Guid? MasterKeyUserId { get; set; }
        public VelrivikOrganisationUnitUser MasterKeyUser { get; set; }
        public string UserDomain { get; set; }
        public string AdditionalUserDomains { get; set; }
        public string UserName { get; set; }
        public byte[] UserPassword { get; set; }
        public string CnFilter { get; set; }
        public bool UseSsl { get; set; }
        public bool DirectSearch { get; set; }
        public string LastConfig { get; set; }
        public DateTime? LastRunUtc { get; set; }
    }

    public class VelrivikServerKey : VelrivikData
    {
        public string Name { get; set; }
        public VelrivikServerKeyType KeyType { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikRole : VelrivikData
    {
        public string RoleName { get; set; }
        public string RoleDescription { get; set; }
        public string ActiveDirectoryDomain { get; set; }
        public Guid? ActiveDirectoryObjektId { get; set; }
        public Guid? ActiveDirectoryProfileId { get; set; }
        public VelrivikActiveDirectoryProfile ActiveDirectoryProfile { get; set; }
        public bool ActiveDirectorySync { get; set; }
        public int? EncryptionKeyType { get; set; }
    }

    public class VelrivikApplication : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public VelrivikApplicationType ApplicationType { get; set; }
    }

    public class VelrivikSeal : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int RequiredReleases { get; set; }
        public int ReleaseRunTime { get; set; }
        public int BreakRunTime { get; set; }
        public bool ReleaseRequiredAll { get; set; }
        public bool AllowMultiBreak { get; set; }
        public int? EncryptionKeyType { get; set; }
        public List<VelrivikSealKey> Keys { get; set; }
    }

    public class VelrivikSealKey
    {
        public Guid Id { get; set; }
        public Guid SealId { get; set; }
        public VelrivikSeal Seal { get; set; }
        public Guid LegitimateId { get; set; }
        public VelrivikData Legitimate { get; set; }
        public byte[] SealKey { get; set; }
        public int Required { get; set; }
        public List<VelrivikSealKeyRelease> KeyReleases { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
    }

    public class VelrivikSealKeyRelease
    {
        public Guid Id { get; set; }
        public Guid SealKeyId { get; set; }
        public VelrivikSealKey SealKey { get; set; }
        public Guid ReleaseId { get; set; }
        public VelrivikData Release { get; set; }
        public Guid LegitimateId { get; set; }
        public VelrivikData Legitimate { get; set; }
        public byte[] LegitimateSealKey { get; set; }
        public DateTime RequestTimeStampUtc { get; set; }
        public string RequestDescription { get; set; }
        public DateTime? ReactionTimeStampUtc { get; set; }
        public string ReactionDescription { get; set; }
        public DateTime? BreakTimeStampUtc { get; set; }
        public string BreakDescription { get; set; }
        public VelrivikSealState State { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
    }

    public class VelrivikSealTemplate : VelrivikData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int RequiredReleases { get; set; }
        public int ReleaseRunTime { get; set; }
        public int BreakRunTime { get; set; }
        public bool ReleaseRequiredAll { get; set; }
        public bool AllowMultiBreak { get; set; }
        public List<VelrivikSealTemplateLegitimate> Legitimates { get; set; }
    }

    public class VelrivikSealTemplateLegitimate
    {
        public Guid Id { get; set; }
        public Guid SealTemplateId { get; set; }
        public VelrivikSealTemplate SealTemplate { get; set; }
        public Guid LegitimateId { get; set; }
        public VelrivikData Legitimate { get; set; }
        public int Required { get; set; }
        public bool CanRelease { get; set; }
        public bool IsSealed { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
    }

    public class VelrivikCredentialCheck
    {
        public Guid ContainerId { get; set; }
        public DateTime? LastCheckUtc { get; set; }
        public string LastError { get; set; }
        public VelrivikCredentialCheckResult Result { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikTemplateGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid OrganisationUnitId { get; set; }
        public Guid? ParentGroupId { get; set; }
        public VelrivikSyncOperation SyncOperation { get; set; }
        public Guid TransactionId { get; set; }
        public DateTime TimeStampUtc { get; set; }
    }

    public class VelrivikDataImage : VelrivikData
    {
        public string Name { get; set; }
        public string SearchValue { get; set; }
        public byte[] Icon { get; set; }
        public long IconSize { get; set; }
        public byte[] Logo { get; set; }
        public long LogoSize { get; set; }
        public string IconFileHandle { get; set; }
        public string LogoFileHandle { get; set; }
        public bool DeleteIcon { get; set; }
        public bool DeleteLogo { get; set; }
    }

    /// <summary>Filter argument of the data-image list request (the app passes it through; it names no member).</summary>
    public class VelrivikListFilter
    {
    }

    /// <summary>The second login factor the server asks for, with the fields to fill in.</summary>
    public class VelrivikMultiFactorAuthenticationRequest
    {
        public IReadOnlyCollection<VelrivikMultiFactorAuthenticationField> RequiredFields { get; set; }
    }

    /// <summary>Kinds of second-factor field (the app's MFA popup has one template for each).</summary>
    public enum VelrivikMultiFactorAuthenticationFieldType { OneTimeToken, NextOneTimeToken, Pin, NewPin }

    public class VelrivikMultiFactorAuthenticationField
    {
        public VelrivikMultiFactorAuthenticationFieldType FieldType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A key encrypted for the user or role LegitimateId (decrypted by the user key manager).</summary>
    public class VelrivikDecryptionInstruction
    {
        public Guid LegitimateId { get; set; }
        public byte[] EncryptedKey { get; set; }
    }

    public class VelrivikGoogleAuthenticatorResult
    {
        public string OneTimePassword { get; set; }
        public DateTime ExpirationTimestamp { get; set; }
    }
}
