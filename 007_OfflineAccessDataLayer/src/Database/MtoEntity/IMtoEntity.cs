using System;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>
    /// An entity the repositories store; EntityState says how UpdateByEntityState saves it.
    /// </summary>
    public interface IMtoEntity
    {
        MtoEntityState EntityState { get; set; }
    }

    /// <summary>
    /// The sync columns every synchronised entity keeps in the local database.
    /// </summary>
    public interface ISynchronizable
    {
        DateTime TimeStampUtc { get; set; }
        bool ExistsOnServer { get; set; }
        bool HasLocalChanges { get; set; }
        bool IsDeleted { get; set; }
        bool HadErrorWhileSyncToServer { get; set; }
        string LastSyncToServerError { get; set; }
        bool RequireResync { get; set; }
    }

    public interface ISynchronizeableMtoEntity : IMtoEntity, ISynchronizable
    {
        SyncOperation SyncOperation { get; set; }
        Guid TransactionId { get; set; }
        /// <summary>Not stored in the offline database; the sync keys send it to the server.</summary>
        long Revision { get; set; }
    }

    public interface IMtoEntityWithObjectType
    {
        AlleRo.MtoEntityObjectType DataType();
    }
}
