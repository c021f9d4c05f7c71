/*
 * Links one legitimate to a seal template, with its Required value and the CanRelease and IsSealed
 * flags for that legitimate. Only the template and legitimate ids serve as foreign keys. The
 * remaining members are the shared sync bookkeeping, with SyncOperation, EntityState,
 * TransactionId and Revision held in memory only.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Database;
using AlleRo;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoSealTemplateLegitimate : ISynchronizeableMtoEntity
	{
		/// <summary>
		/// Ids are not generated by the database, so each new row needs an Id assigned before it is
		/// saved.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public Guid Id { get; set; }

		[Index]
		public Guid SealTemplateId { get; set; }
		[ForeignKey("SealTemplateId")]
		public virtual MtoSealTemplate SealTemplate { get; set; }
		[Index]
		public Guid LegitimateId { get; set; }
		[ForeignKey("LegitimateId")]
		public virtual MtoData Legitimate { get; set; }

		public int Required { get; set; }
		public bool CanRelease { get; set; }
		public bool IsSealed { get; set; }
		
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
		[NotMapped]
		public long Revision { get; set; }
		public bool IsDeleted { get; set; }
		public bool HadErrorWhileSyncToServer { get; set; }
		public string LastSyncToServerError { get; set; }

		#endregion IMtoEntity
	}
}
