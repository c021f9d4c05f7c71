/*
 * Holds one key of a seal for one legitimate. SealId and LegitimateId point to the seal and to the
 * MtoData row the key belongs to, SealKey carries the key bytes, and KeyReleases lists the release
 * rows raised against this key. The IMtoEntity block adds sync bookkeeping, of which
 * SyncOperation, EntityState and TransactionId are kept in memory only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Database;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoSealKey : IMtoEntity
	{
		/// <summary>
		/// The database does not generate this Id, so it must be set before the row is inserted.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		[Index]
		public Guid SealId { get; set; }
		[ForeignKey("SealId")]
		public virtual MtoSeal Seal { get; set; }
		[Index]
		public Guid LegitimateId { get; set; }
		[ForeignKey("LegitimateId")]
		public virtual MtoData Legitimate { get; set; }

		public byte[] SealKey { get; set; }

		public int Required { get; set; }

		[NotMappedInDatabase]
		public virtual List<MtoSealKeyRelease> KeyReleases { get; set; }

		#region IMtoEntity
		
		[NotMapped]
		public SyncOperation SyncOperation { get; set; }
		[NotMapped]
		public MtoEntityState EntityState { get; set; }
		[NotMapped]
		public Guid TransactionId { get; set; }

		private DateTime _timeStampUtc;
		public DateTime TimeStampUtc
		{
			get { return _timeStampUtc; }
			set { _timeStampUtc = value.CorrectDateTimeKind(); }
		}

		public bool ExistsOnServer { get; set; }
		public bool HasLocalChanges { get; set; }
		public bool IsDeleted { get; set; }

		#endregion IMtoEntity
	}
}
