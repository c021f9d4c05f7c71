/*
 * Gives each logbook event a fixed integer code. The first block runs from MtoLogbookEventNew at 0
 * to MtoLogbookEventExecuteErrorCredentialCheck at 35, and the client layer's server codes carry
 * on from 36. Most members take their value from their position, so inserting or reordering one
 * shifts every code after it, up to the next member with an explicit value.
 */
namespace OfflineAccessDataLayer.Database.MtoEntity
{
    using System;

    [Flags]
    public enum MtoLogbookEvent
    {
        /// <summary>
        /// Zero is a real event here, so a default or unset field of this type reads as
        /// MtoLogbookEventNew.
        /// </summary>
        MtoLogbookEventNew = 0,
        MtoLogbookEventShow,
        MtoLogbookEventChange,
        MtoLogbookEventDelete,
        MtoLogbookEventPrint,
        MtoLogbookEventRights,
        MtoLogbookEventLogin,
        MtoLogbookEventLogout,
        MtoLogbookEventExecute,
        MtoLogbookEventExecuteStop,
        MtoLogbookEventExecuteError,
        MtoLogbookEventDuplicate,
        MtoLogbookEventMove,
        MtoLogbookEventExport,
        MtoLogbookEventImport,
        MtoLogbookEventCopyToClipboard,
        MtoLogbookEventCallWebsite,
        MtoLogbookEventEvents,
        MtoLogbookEventDbUserChange,
        MtoLogbookEventOfflineMode,
        MtoLogbookEventDatabaseOptions,
        MtoLogbookEventSealRequest,
        MtoLogbookEventSealReaction,
        MtoLogbookEventSealBreak,
        MtoLogbookEventMultifactorAuthRemoved,
        MtoLogbookEventMultifactorAuthAdded,
        MtoLogbookEventApplicationRecordingAccepted,
        MtoLogbookEventLogbookCleanup,
        MtoLogbookEventNotificationCleanup,
        MtoLogbookEventApplicationRecordCleanup,
        MtoLogbookEventDocumentHistoryCleanup,
        MtoLogbookEventExecuteRoleback,     // -> Rollback during the execution
        MtoLogbookEventExecuteErrorRoleback,        // -> Rollback because of an execution error during the execution
        MtoLogbookEventCredentialCheckCorrect,      // -> The working credential has been checked correctly
        MtoLogbookEventCredentialCheckIncorrect,    // -> The working credential has been checked and failed
        MtoLogbookEventExecuteErrorCredentialCheck,        // -> Rollback because of an execution error during the credential check

        // The events the client layer exchanges with the server, with the server's values.
        ContainerAdd = 36, ContainerChange, ContainerDelete, ContainerItemAccess, ContainerItemAdd, ContainerItemChange,
        ContainerItemDelete, ContainerLoaded, LoginFail, LoginSuccess, LogoutUser, ProfileAdd, ProfileChange,
        ProfileDelete, ProfileLoaded, RightAdd, RightChange, RightDelete, SealAdd, SealBreak, SealChange, SealDelete,
        /// <summary>
        /// The explicit 66 equals what counting on from ContainerAdd = 36 gives, since TagUse lands
        /// on 65; a member inserted before it would make an earlier name share 66.
        /// </summary>
        SealRelease, SealReleaseReject, SealRequest, TagAdd, TagChange, TagDelete, TagUnuse, TagUse, UserLoggedOff = 66,
        /// <summary>
        /// Counting from AddNew = 67 brings AlternativeRightsAccess to 96, so SealBroken = 97 and
        /// PasswordRead = 98 continue the run. A member added in between would push an earlier name
        /// onto 97.
        /// </summary>
        AddNew = 67, Edit, ShowSecret, ShowSecretCopy, AddNewRight, EditRight, DeleteRight, DeleteAlternativeRight,
        AlternativeRightsGranting, AddNewAlternativeRights, EditAlternativeRight, AlternativeRightsHasToken,
        DeleteAlternativeRightToken, Delete, Access, AddNewReleaseAll, AddNewReleaseMin, AddNewReleaseNone,
        ReleaseAccepted, ReleaseRefused, AddNewUser, EditUser, AddNewGroup, EditGroup, AddNewUserToGroup,
        DeleteUserFromGroup, ChangePasswordUser, ResetPasswordToTempUser, ResetUserAccount, AlternativeRightsAccess,
        SealBroken = 97,
        PasswordRead = 98
    }
}
