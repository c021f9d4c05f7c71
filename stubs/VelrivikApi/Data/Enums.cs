// Stand-in for the enums of the server API client library (namespace VelrivikApi.Data.Enums; the library is not in
// the repo and no registry serves it). Each enum holds the values the app uses. Where the app casts between a server
// enum and an entity/AlleRo enum, the server enum holds that enum's members with the same names and values.
using System;

namespace VelrivikApi.Data.Enums
{
    /// <summary>Same members and values as AlleRo.MtoEntityObjectType (the app casts between the two).</summary>
    public enum VelrivikEntityObjectType
    {
        Normal = 0, Data = 1, Container = 2, ContainerItem = 3, ObjectStandardContainer = Container, ObjectFormularContainer = 5,
        ObjectDocumentContainer = 6, ObjectContainerField = ContainerItem, OrganisationUnitUser = 9,
        OrganisationUnitGroup = 10, OrganisationUnit = OrganisationUnitGroup, OrganisationUnitOwner = OrganisationUnitUser,
        User = OrganisationUnitUser, MtoOrganisationUnitUser = OrganisationUnitUser,
        JalrotorOrganisationUnitGroup = OrganisationUnitGroup, Tag = 15, Seal = 16, SealTemplate = 17, SystemTask = 18, MtoPasswordReset = 19,
        MtoPolicy = 20, MtoReportQueryConfig = 21, DiscoveredContainer = 22
    }

    /// <summary>
    /// Members 0-8 as the entity SyncOperation (cast both ways); 9-13 are the entity values the client layer uses
    /// that SyncOperation must hold with the same values; Create and Logging are only reported by the server.
    /// </summary>
    public enum VelrivikSyncOperation
    {
        None = 0, Add = 1, Update = 2, UpdateIfTimestampNewer = 3, AddOrUpdate = 4, AddOrUpdateIfTimestampNewer = 5,
        Set = 6, Delete = 7, AddAsHistory = 8,
        TagAdd = 9, ForceUpdate = 10, UpdateThenCheckConflict = 11, DeleteThenCheckConflict = 12, UserDelete = 13,
        Create = 14, Logging = 15
    }

    /// <summary>Same bits as the entity Rights (cast both ways).</summary>
    [Flags]
    public enum VelrivikRights
    {
        RightRead = 1, RightWrite = 2, RightDelete = 4, RightRight = 8, RightMove = 16, RightExport = 32, RightPrint = 64,
        RightAppend = 128,
        RightAll = RightRead | RightWrite | RightDelete | RightRight | RightMove | RightExport | RightPrint
    }

    /// <summary>
    /// Members 0-35 as the entity MtoLogbookEvent; the events from ContainerAdd on are the ones the client layer
    /// maps (and PasswordRead, which it logs), in this order and with these values in MtoLogbookEvent too.
    /// </summary>
    public enum VelrivikLogbookEvent
    {
        MtoLogbookEventNew = 0, MtoLogbookEventShow, MtoLogbookEventChange, MtoLogbookEventDelete, MtoLogbookEventPrint,
        MtoLogbookEventRights, MtoLogbookEventLogin, MtoLogbookEventLogout, MtoLogbookEventExecute,
        MtoLogbookEventExecuteStop, MtoLogbookEventExecuteError, MtoLogbookEventDuplicate, MtoLogbookEventMove,
        MtoLogbookEventExport, MtoLogbookEventImport, MtoLogbookEventCopyToClipboard, MtoLogbookEventCallWebsite,
        MtoLogbookEventEvents, MtoLogbookEventDbUserChange, MtoLogbookEventOfflineMode, MtoLogbookEventDatabaseOptions,
        MtoLogbookEventSealRequest, MtoLogbookEventSealReaction, MtoLogbookEventSealBreak,
        MtoLogbookEventMultifactorAuthRemoved, MtoLogbookEventMultifactorAuthAdded,
        MtoLogbookEventApplicationRecordingAccepted, MtoLogbookEventLogbookCleanup, MtoLogbookEventNotificationCleanup,
        MtoLogbookEventApplicationRecordCleanup, MtoLogbookEventDocumentHistoryCleanup, MtoLogbookEventExecuteRoleback,
        MtoLogbookEventExecuteErrorRoleback, MtoLogbookEventCredentialCheckCorrect,
        MtoLogbookEventCredentialCheckIncorrect, MtoLogbookEventExecuteErrorCredentialCheck = 35,
        ContainerAdd = 36, ContainerChange, ContainerDelete, ContainerItemAccess, ContainerItemAdd, ContainerItemChange,
        ContainerItemDelete, ContainerLoaded, LoginFail, LoginSuccess, LogoutUser, ProfileAdd, ProfileChange,
        ProfileDelete, ProfileLoaded, RightAdd, RightChange, RightDelete, SealAdd, SealBreak, SealChange, SealDelete,
        SealRelease, SealReleaseReject, SealRequest, TagAdd, TagChange, TagDelete, TagUnuse, TagUse, UserLoggedOff = 66,
        AddNew = 67, Edit, ShowSecret, ShowSecretCopy, AddNewRight, EditRight, DeleteRight, DeleteAlternativeRight,
        AlternativeRightsGranting, AddNewAlternativeRights, EditAlternativeRight, AlternativeRightsHasToken,
        DeleteAlternativeRightToken, Delete, Access, AddNewReleaseAll, AddNewReleaseMin, AddNewReleaseNone,
        ReleaseAccepted, ReleaseRefused, AddNewUser, EditUser, AddNewGroup, EditGroup, AddNewUserToGroup,
        DeleteUserFromGroup, ChangePasswordUser, ResetPasswordToTempUser, ResetUserAccount, AlternativeRightsAccess,
        SealBroken = 97,
        PasswordRead = 98
    }

    /// <summary>Same members and values as the entity MtoOptionGroup (cast both ways).</summary>
    public enum VelrivikOptionGroup
    {
        OptionGroupSystem, OptionGroupSecurity1, OptionGroupSecurity2, OptionGroupSecurity3, OptionGroupSecurity4,
        OptionGroupSecurity5, OptionGroupUserRights
    }

    /// <summary>Cast to the entity CredentialCheckResult; the app names no value of either.</summary>
    [Flags]
    public enum VelrivikCredentialCheckResult
    {
    }

    /// <summary>
    /// The entity classes of sync keys and id maps. The Jalrotor-prefixed names (sync keys) are the same classes as
    /// the plain names (id maps), so they share the values.
    /// </summary>
    public enum VelrivikEntityClass
    {
        ActiveDirectoryProfile, Application, ApplicationRecord, ApplicationRecordData, Authenticator, Container,
        ContainerItem, ContainerItemListElement, CredentialCheck, DataBinding, DataImage, DataRight, DataTag,
        DataTagTemplate, DiscoveredComputer, DiscoveredContainer, DiscoveredContainerItem, DocumentData, ForwardingRule,
        Logbook, LoginLock, MultiFactorConfig, MultiFactorConfigAuthenticator, MultiFactorConfigBinding, NotifyTrigger,
        NotifyTriggerAlert, NotifyTriggerAlertAdditionalData, NotifyTriggerConfig, OldAppMatching, Option,
        OrganisationUnitGroup, OrganisationUnitUser, PasswordReset, PasswordResetScript, Policy, ReportQueryConfig, Role,
        Seal, SealKey, SealKeyRelease, ServerKey, Session, SystemTask, Tag, TemplateGroup,
        JalrotorContainer = Container, JalrotorContainerItem = ContainerItem,
        JalrotorOrganisationUnitGroup = OrganisationUnitGroup, JalrotorOrganisationUnitUser = OrganisationUnitUser,
        JalrotorTag = Tag, JalrotorPolicy = Policy, JalrotorOption = Option, JalrotorRole = Role,
        JalrotorDataTag = DataTag, JalrotorDataImage = DataImage, JalrotorApplication = Application,
        JalrotorDataBinding = DataBinding, JalrotorDataRight = DataRight, JalrotorCredentialCheck = CredentialCheck,
        JalrotorTemplateGroup = TemplateGroup
    }

    public enum VelrivikPolicyCategory { OrganisationUnitUser }

    // The enums below are translated by switches in the two mappers; each holds the values of both directions.
    public enum VelrivikContainerItemType
    {
        None, SingleLine, MultiLine, Password, FileFoobar, Url, UrlKeePass, Email, Art, Button, SingleChoice,
        MultiChoice, Toggle, Batch, SingleLineDate, StandardWithReplicate, SecurePassword,
        File, Secret, Info, MailAccount, CreditCard, HierarchySecret, BankAccount, Certificate, Identity, WordListEntry,
        WordListEntryGenerate, DownloadLink, PasswordGroupLink, BrowserAutoLogin, HierarchySecretGenerate, RsaKey,
        EccPublicKey
    }

    public enum VelrivikContainerInfoFieldType
    {
        Empty, Field, FieldDate, FieldUsername, Group, GroupTableCell, GroupTableRow, GroupTableHeader, GroupTableHead,
        Normal, Bold, Italic, BoldItalic, Underline, Strikethrough, Highlight, HighlightEnd, RecoveryCode
    }

    public enum VelrivikContainerItemDescHighlight { None, Info, Warning, Error, Code, CodeCSharp, Html, Markdown }

    public enum VelrivikContainerType { None, Standard, Secure, Container, RemoteConnectConfig, MailConnectConfig }

    public enum VelrivikDataStates { Valid, Invalid, Deleted, Current, Expired }

    public enum VelrivikSealState { Release, Requested, Rejected, Released, Broken }

    public enum VelrivikServerKeyType { Local, RemoteServer, Normal, Shared }

    public enum VelrivikApplicationType
    {
        AccessApp, PasswordSafe, Readme, VisualCMD, SecretManagement, EncryptionTool, NetworkTool, TemplateManagement
    }
}
