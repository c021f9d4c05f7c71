/*
 * Records a release on one seal key: the key, the MtoData row in Release, the legitimate it
 * concerns and that legitimate's own key bytes in LegitimateSealKey. Request, reaction and break
 * each carry a UTC time stamp and a description. The reaction and break stamps are nullable and
 * stay null until assigned. As an ISynchronizeableMtoEntity it also holds resync and error fields
 * for syncing with the server.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Database;
using OfflineAccessDataLayer.Database.MtoEntity;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoSealKeyRelease : ISynchronizeableMtoEntity
	{
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		[Index]
		public Guid SealKeyId { get; set; }
		[ForeignKey("SealKeyId")]
		public virtual MtoSealKey SealKey { get; set; }
		[Index]
		public Guid ReleaseId { get; set; }
		[ForeignKey("ReleaseId")]
		public virtual MtoData Release { get; set; }
		[Index]
		public Guid LegitimateId { get; set; }
		[ForeignKey("LegitimateId")]
		public virtual MtoData Legitimate { get; set; }

		public byte[] LegitimateSealKey { get; set; }

		/// <summary>
		/// Each time stamp setter in this class routes the value through CorrectDateTimeKind before
		/// storing it, so readers always get the value after that call.
		/// </summary>
		private DateTime _requestTimeStampUtc;
		public DateTime RequestTimeStampUtc
		{
			get { return _requestTimeStampUtc; }
			set { _requestTimeStampUtc = value.CorrectDateTimeKind(); }
		}
		public string RequestDescription { get; set; }
		private DateTime? _reactionTimeStampUtc;
		[Index]
		public DateTime? ReactionTimeStampUtc
		{
			get { return _reactionTimeStampUtc; }
			set { _reactionTimeStampUtc = value.CorrectDateTimeKind(); }
		}
		public string ReactionDescription { get; set; }

		private DateTime? _breakTimeStampUtc;
		public DateTime? BreakTimeStampUtc
		{
			get { return _breakTimeStampUtc; }
			set { _breakTimeStampUtc = value.CorrectDateTimeKind(); }
		}
		public string BreakDescription { get; set; }

		/// <summary>
		/// State is not mapped, so a row loaded from the database comes back with the enum's
		/// default value here.
		/// </summary>
		[NotMapped]
		public MtoSealState State { get; set; }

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
		public bool RequireResync { get; set; }
		/// <summary>
		/// Revision is likewise held in memory only and is not stored with the row.
		/// </summary>
		[NotMapped]
		public long Revision { get; set; }
		public bool IsDeleted { get; set; }
		public bool HadErrorWhileSyncToServer { get; set; }
		public string LastSyncToServerError { get; set; }

		#endregion IMtoEntity
	}
}
