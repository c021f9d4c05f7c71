/*
 * Defines a single field of a container: its typed value slots, validation limits, policy link and
 * position. It also holds non-persisted state for showing passwords and one-time tokens. Each
 * field belongs to a container through ContainerId and may refer to a base field through
 * BaseContainerItemId. The UI-facing properties call OnPropertyChanged on every set, and
 * PasswordValue also sets IsPasswordValueChanged when one non-null value is replaced by a
 * different non-null one. MtoContainerItemListElement stores named list entries for a field, with
 * its own copy of the synchronization flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MtoEncryptionLibV2;
using MtoEncryptionLibV2.Keys;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Utils;
using OfflineAccessDataLayer.Database.JalrotorEntity;

// ReSharper disable ExplicitCallerInfoArgument

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoContainerItem : MtoData, IDataWithKey
	{
		/// <summary>
		/// Backing store for ValueDateUtc; every write to it passes through CorrectDateTimeKind.
		/// </summary>
		private DateTime? _valueDateUtc;

		//temp
		private bool _showPasswordValue;
		private string _passwordValue;
		private bool _isPasswordValueChanged;
		private string _otpPlaceholder;
		private bool _isOtpTokenVisible;
		private string _currentOtpToken;


		[MaxLength(255)]	[Index]	public string Name { get; set; }

		public string Description { get; set; }
		public MtoContainerItemDescHighlight ContainerItemDescHighlightType { get; set; }
		
		[MaxLength(450)]
		[Index]
		public string Value { get; set; }

		
		/// <summary>
		/// Stored with the ntext column type, so unlike Value it carries no 450-character limit.
		/// </summary>
		[Column(TypeName = "ntext")]
		public string ValueMemo { get; set; }
		

		public DateTime? ValueDateUtc
		{
			get => _valueDateUtc;
			set => _valueDateUtc = value.CorrectDateTimeKind();
		}

		public bool? ValueBool { get; set; }
		public int? ValueInt { get; set; }
		public decimal? ValueDecimal { get; set; }
		public string ValueHash { get; set; }
		public string AdditionalData { get; set; }

		public bool Mandatory { get; set; }
		[Index]
		public int Position { get; set; }
		
		public int MinLength { get; set; }
		public int MaxLength { get; set; }
		public string AllowedChars { get; set; }
		public string Regex { get; set; }

		public int Quality { get; set; }

		public bool AllowOnlyGeneratedPasswords { get; set; }
		
		public bool SecretValueRequiredReason { get; set; }

		[ForeignKey("PolicyId")]
		public virtual MtoPolicy Policy { get; set; }
		[Index] public Guid? PolicyId { get; set; }
		
		[Index]
		public Guid ContainerId { get; set; }
		[ForeignKey("ContainerId")]
		public virtual MtoContainer Container { get; set; }


		[Index] public Guid? BaseContainerItemId { get; set; }
		public virtual MtoContainerItem BaseContainerItem { get; set; }
		
		[Index]
		public MtoContainerItemType ContainerItemType { get; set; }

		public bool CheckPolicy { get; set; }

		public MtoKeyType? EncryptionKeyType { get; set; }

		/// <summary>
		/// True for Password and PasswordMemo only. Unlike IsEncrypted, it excludes Otp fields.
		/// </summary>
		[NotMapped] public bool IsProtected => ContainerItemType == MtoContainerItemType.ContainerItemPassword || ContainerItemType == MtoContainerItemType.ContainerItemPasswordMemo;

		[NotMapped] public List<string> ListItems { get; set; }

		[NotMapped] public bool NoPermission { get; set; } //used to assign a field to disabled

		//temp
		[NotMapped]
		[NotMappedInDatabase]
		public DateTime? ValueDate
		{
			// Reads convert the stored UTC value to local time; a null stored date stays null.
			get => ValueDateUtc?.ToLocalTime();
			set
			{
				// Writes normalize the kind, convert to UTC and skip the assignment when the
				// result equals the stored value, so an unchanged date is not written again.
				var dateValue = value.CorrectDateTimeKind()?.ToUniversalTime();
				if (ValueDateUtc.Equals(dateValue)) return;
				ValueDateUtc = dateValue;
			}
		}
		
		[NotMapped]
		[NotMappedInDatabase]
		public bool ShowPasswordValue
		{
			get => _showPasswordValue;
			set
			{
				_showPasswordValue = value;
				OnPropertyChanged();
			}
		}

		[NotMapped]
		[NotMappedInDatabase]
		public string PasswordValue
		{
			get => _passwordValue;
			set
			{
				var oldValue = _passwordValue;
				_passwordValue = value;
				OnPropertyChanged();

				// The flag is raised only when both the old and new values are non-null and
				// differ. For example, null→"a" leaves it unchanged, "a"→"b" sets it, and "b"→null
				// leaves it as it is. Nothing in this setter resets it to false.
				if (oldValue != null && _passwordValue != null && _passwordValue != oldValue)
				{
					IsPasswordValueChanged = true;
				}

			}
		}

		[NotMapped]
		[NotMappedInDatabase]
		public bool IsPasswordValueChanged
		{
			get => _isPasswordValueChanged;
			set
			{
				_isPasswordValueChanged = value;
				OnPropertyChanged();
			}
		}

		[NotMapped] [NotMappedInDatabase]
		public string OtpPlaceholder
		{
			get => _otpPlaceholder;
			set
			{
				_otpPlaceholder = value;
				OnPropertyChanged();
			}
		}

		[NotMapped] [NotMappedInDatabase]
		public bool IsOtpTokenVisible
		{
			get => _isOtpTokenVisible;
			set
			{
				_isOtpTokenVisible = value;
				OnPropertyChanged();
			}
		}

		[NotMapped]
		[NotMappedInDatabase]
		public string CurrentOtpToken
		{
			get => _currentOtpToken;
			set
			{
				_currentOtpToken = value;
				OnPropertyChanged();
			}
		}

		public override MtoEntityObjectType DataType()
		{
			return MtoEntityObjectType.ObjectContainerField;
		}

		public override string DataName()
		{
			return Name;
		}

		/// <summary>
		/// Builds a query predicate from the arguments alone; this instance's values are not used.
		/// Exact mode tests Name for equality, otherwise it uses Name.Contains(search). Each d is
		/// cast to MtoContainerItem with as.
		/// </summary>
		public Expression<Func<T, bool>> ContentSearchExpression<T>(string search, bool exactSearch)
		{
			if (exactSearch)
			{
				return d => (d as MtoContainerItem).Name == search;
			}

			
			return d => (d as MtoContainerItem).Name.Contains(search);
		}

		/// <summary>
		/// Content comparison for the base class. ValueHash, Quality,
		/// ContainerItemDescHighlightType, EncryptionKeyType and the non-mapped UI state are not
		/// compared. The cast throws if otherData is of another type.
		/// </summary>
		protected override bool Compare2(MtoData otherData)
		{
			var otherContainerItem = (MtoContainerItem) otherData;
			if (Name != otherContainerItem.Name) return false;
			if (Description != otherContainerItem.Description) return false;
			if (Value != otherContainerItem.Value) return false;
			if (ValueMemo != otherContainerItem.ValueMemo) return false;
			if (ValueDateUtc != otherContainerItem.ValueDateUtc) return false;
			if (ValueBool != otherContainerItem.ValueBool) return false;
			if (ValueInt != otherContainerItem.ValueInt) return false;
			if (ValueDecimal != otherContainerItem.ValueDecimal) return false;
			if (AdditionalData != otherContainerItem.AdditionalData) return false;
			if (Mandatory != otherContainerItem.Mandatory) return false;
			if (Position != otherContainerItem.Position) return false;
			if (MinLength != otherContainerItem.MinLength) return false;
			if (MaxLength != otherContainerItem.MaxLength) return false;
			if (AllowedChars != otherContainerItem.AllowedChars) return false;
			if (AllowOnlyGeneratedPasswords != otherContainerItem.AllowOnlyGeneratedPasswords) return false;
			if (Regex != otherContainerItem.Regex) return false;
			if (ContainerId != otherContainerItem.ContainerId) return false;
			if (ContainerItemType != otherContainerItem.ContainerItemType) return false;
			if (SecretValueRequiredReason != otherContainerItem.SecretValueRequiredReason) return false;
			if (PolicyId != otherContainerItem.PolicyId) return false;
			if (CheckPolicy != otherContainerItem.CheckPolicy) return false;
			if (BaseContainerItemId != otherContainerItem.BaseContainerItemId) return false;
			return true;
		}
		
		

		/// <summary>
		/// Passes this item as both validator arguments and stores the result in the inherited
		/// Error member.
		/// </summary>
		public void CheckPlausi()
		{
			Error = ContainerItemValidator.CheckContainerItem( this, this);
		}

		/// <summary>A secret field: its value is kept encrypted, the same fields as IsEncrypted.</summary>
		public bool IsSecret()
		{
			return IsEncrypted();
		}

		public bool IsEncrypted()
		{
			return CompareType(MtoContainerItemType.ContainerItemOtp, MtoContainerItemType.ContainerItemPassword, MtoContainerItemType.ContainerItemPasswordMemo);
		}

		/// <summary>
		/// True when ContainerItemType equals any argument; with no arguments it returns false.
		/// </summary>
		public bool CompareType(params MtoContainerItemType[] types)
		{
			return types.Any(type => type == ContainerItemType);
		}
	}
	
	/// <summary>
	/// Named list entry owned by a container item through ContaienrItemId. It implements the sync
	/// flags itself instead of inheriting from MtoData.
	/// </summary>
	public class MtoContainerItemListElement : ISynchronizeableMtoEntity
	{
		private DateTime _timeStampUtc;

		/// <summary>
		/// Not generated by the database, so callers must assign the Guid before insert.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; }

		[Index]
		public Guid ContaienrItemId { get; set; }
		[ForeignKey("ContaienrItemId")]
		public virtual MtoContainerItem ContaienrItem { get; set; }

		[MaxLength(50)]
		public string Name { get; set; }

		[NotMapped] public SyncOperation SyncOperation { get; set; }

		[NotMapped] public MtoEntityState EntityState { get; set; }

		/// <summary>
		/// The kind is normalized on every write, as with the other UTC timestamps in these
		/// entities.
		/// </summary>
		[Index] public DateTime TimeStampUtc
		{
			get => _timeStampUtc;
			set => _timeStampUtc = value.CorrectDateTimeKind();
		}

		[NotMapped]
		public Guid TransactionId { get; set; }


		public bool ExistsOnServer { get; set; }
		public bool HasLocalChanges { get; set; }
		public bool RequireResync { get; set; }
		/// <summary>
		/// Revision is held in memory only, while the remaining sync flags below are persisted.
		/// </summary>
		[NotMapped]
		public long Revision { get; set; }
		public bool IsDeleted { get; set; }
		public bool HadErrorWhileSyncToServer { get; set; }
		public string LastSyncToServerError { get; set; }

	}
}
