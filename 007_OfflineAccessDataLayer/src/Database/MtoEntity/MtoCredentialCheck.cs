/*
 * Records the outcome of the latest credential check for a container, linked through ContainerId,
 * together with the synchronization state used by syncable entities. LastCheckUtc and TimeStampUtc
 * normalize their DateTime kind on every write. CredentialCheckResultInfo pairs a check result
 * with an optional exception.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MtoEncryptionLibV2;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Utils;
using Newtonsoft.Json;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoCredentialCheck : ISynchronizeableMtoEntity
	{
		private DateTime? _lastCheckUtc;
		private DateTime _timeStampUtc;

		[Index]
		public Guid ContainerId { get; set; }
		[ForeignKey("ContainerId")]
		public MtoContainer Container { get; set; }

		public DateTime? LastCheckUtc
		{
			get => _lastCheckUtc;
			set => _lastCheckUtc = value.CorrectDateTimeKind();
		}

		public CredentialCheckResult Result { get; set; }
		public string LastError { get; set; }

		[NotMapped] public SyncOperation SyncOperation { get; set; }

		[NotMapped] public MtoEntityState EntityState { get; set; }

		[NotMapped] public Guid TransactionId { get; set; }

		[Index]	public DateTime TimeStampUtc
		{
			get => _timeStampUtc;
			set => _timeStampUtc = value.CorrectDateTimeKind();
		}

		public bool ExistsOnServer { get; set; }
		public bool HasLocalChanges { get; set; }
		public bool RequireResync { get; set; }
		/// <summary>
		/// Only Revision and the transient sync fields above are unmapped; everything else is
		/// stored with the row.
		/// </summary>
		[NotMapped]
		public long Revision { get; set; }
		public bool IsDeleted { get; set; }
		public bool HadErrorWhileSyncToServer { get; set; }
		public string LastSyncToServerError { get; set; }
	}

	public class CredentialCheckResultInfo
	{
		public CredentialCheckResult Result;
		public Exception Exception;
	}
}
