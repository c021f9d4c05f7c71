/*
 * Defines the container entity. A container groups container items and may point to a base
 * container, a credential check and stored document data. It also carries the container's display
 * and equality logic. DataType maps ContainerType to an entity object type, and DataName builds a
 * display name either from Name or, for standard containers, from the Items held in memory.
 * Compare2 checks a set of content fields for the base class, while Equals and GetHashCode cover a
 * wider set that also includes navigation and non-mapped properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using MtoEncryptionLibV2;
using MtoEncryptionLibV2.Keys;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity.Attribute;
using OfflineAccessDataLayer.Utils;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoContainer : MtoData, IDataWithKey
	{
		[MaxLength(255)] [Index] public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Self-reference to another container: null means no base container. BaseContainer is the
		/// matching navigation, paired with this id by the EF naming convention.
		/// </summary>
		[Index] public Guid? BaseContainerId { get; set; }


		public virtual MtoContainer BaseContainer { get; set; }
		public virtual MtoCredentialCheck CredentialCheck { get; set; }

		//NotMappedInDatabase is the better way than NotMapped because this one is checked at "runtime" while dal creation
		[NotMappedInDatabase] public virtual List<MtoContainerItem> Items { get; set; }
		
		[Index]
		public Guid? DocumentDataId { get; set; }
		/// <summary>
		/// Binds DocumentData explicitly to DocumentDataId; a null id means no document data is
		/// attached.
		/// </summary>
		[ForeignKey("DocumentDataId")]
		public virtual MtoDocumentData DocumentData { get; set; }
		
		[Index]
		[MaxLength(450)]
		public string DocumentPath { get; set; }


		/// <summary>
		/// extern = extern link
		/// object = object path on target
		/// </summary>
		[MaxLength(10)]
		public string DocumentType { get; set; }

		public long DocumentSize { get; set; }
		public string DocumentMeta { get; set; }

		[MaxLength(200)]
		public string DocumentParams { get; set; }

		/// <summary>
		///		Time in hours which are valid until cache is deleted.
		///     -1 = infinitive
		///		0 = delete immidately
		/// </summary>
		public int DocumentCacheDeleteTime { get; set; }


		[Index]
		public MtoContainerType ContainerType { get; set; }

		public string ContainerInfoConfig { get; set; }
		public MtoKeyType? EncryptionKeyType { get; set; }

		/// <summary>
		/// Info is not mapped by EF, so code must set it after loading. It still takes part in
		/// Equals and GetHashCode.
		/// </summary>
		[NotMapped]
		public MtoContainerInfo Info { get; set; }

		[NotMapped]
		public int ContainerQuality { get; set; } // only managed in progress not used in database

		/// <summary>
		/// Runtime-only list state. IsVisibleInList still counts in Equals and GetHashCode, while
		/// ContainerLockInfos counts in neither.
		/// </summary>
		[NotMapped]
		[NotMappedInDatabase]
		public bool IsVisibleInList { get; set; }

		[NotMapped]
		[NotMappedInDatabase]
		public List<object> ContainerLockInfos { get; set; }

		// --------------------------------------------
		private static readonly List<MtoContainerItemType> AllowedForDataName = new List<MtoContainerItemType>
		{
			MtoContainerItemType.ContainerItemText,
			MtoContainerItemType.ContainerItemUrl,
			MtoContainerItemType.ContainerItemEmail,
			MtoContainerItemType.ContainerItemPhone,
			MtoContainerItemType.ContainerItemMemo,
			MtoContainerItemType.ContainerItemUserName,
			MtoContainerItemType.ContainerItemIp,
			MtoContainerItemType.ContainerItemHostName
		};

		/// <summary>
		/// Formular and Document get their own object types. Every other ContainerType, Password
		/// included, reports as a standard container.
		/// </summary>
		public override MtoEntityObjectType DataType()
		{
			if (ContainerType == MtoContainerType.ContainerFormular) return MtoEntityObjectType.ObjectFormularContainer;
			if (ContainerType == MtoContainerType.ContainerDocument) return MtoEntityObjectType.ObjectDocumentContainer;

			return MtoEntityObjectType.ObjectStandardContainer;
		}

		/// <summary>
		/// Standard containers take their display name from their fields. Password, document and
		/// formular containers use Name, and any other type gets an empty string.
		/// </summary>
		public override string DataName()
		{
			switch (ContainerType)
			{
				case MtoContainerType.ContainerStandard:
					// A null Items list yields an empty string. A non-null list with no matching
					// field yields null, because FirstOrDefault over strings returns null.
					if (Items != null)
					{
						// First choice is a field named exactly "Name", compared ordinally and
						// case-sensitively, whose type is in AllowedForDataName (Text, Url, Email,
						// Phone, Memo, UserName, Ip or HostName). Password-type fields never
						// qualify here.
						var displayValue = Items.Where(field =>
							string.Equals(field.Name, "Name") && AllowedForDataName.Contains(field.ContainerItemType)).Select(field => field.Value).FirstOrDefault();

						// Fallback when no such field exists or its Value is empty is the first
						// Text field in list order. Example: items [Name/Password "x", Login/Text
						// "bob"] give "bob", because Password is not an allowed type in the first
						// pass.
						if (string.IsNullOrEmpty(displayValue))
						{
							displayValue = Items.Where(field =>
								field.ContainerItemType == MtoContainerItemType.ContainerItemText).Select(field => field.Value).FirstOrDefault();
						}

						return displayValue;
					}

					return string.Empty;
				
				case MtoContainerType.ContainerPassword:
				case MtoContainerType.ContainerDocument:
				case MtoContainerType.ContainerFormular:
					return Name;
				
				default:
					return string.Empty;
			}

		}

		/// <summary>
		/// Compares only the name, description, base link and document fields. ContainerType,
		/// ContainerInfoConfig, EncryptionKeyType and navigations are not checked. Each cast throws
		/// InvalidCastException if otherData is not an MtoContainer.
		/// </summary>
		protected override bool Compare2(MtoData otherData)
		{
			if (Name != ((MtoContainer) otherData).Name) return false;
			if (BaseContainerId != ((MtoContainer)otherData).BaseContainerId) return false;
			if (Description != ((MtoContainer) otherData).Description) return false;
			if (DocumentDataId != ((MtoContainer)otherData).DocumentDataId) return false;
			if (DocumentPath != ((MtoContainer) otherData).DocumentPath) return false;
			if (DocumentType != ((MtoContainer) otherData).DocumentType) return false;
			if (DocumentSize != ((MtoContainer) otherData).DocumentSize) return false;
			if (DocumentMeta != ((MtoContainer) otherData).DocumentMeta) return false;
			if (DocumentParams != ((MtoContainer) otherData).DocumentParams) return false;
			if (DocumentCacheDeleteTime != ((MtoContainer)otherData).DocumentCacheDeleteTime) return false;

			return true;
		}

		/// <summary>
		/// The pattern check rejects null and other types first. Navigations use their own Equals,
		/// and Items, being a List, matches only when both sides hold the same list instance or
		/// both are null.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is MtoContainer e)) return false;

			return
				Name == e.Name &&
				Description == e.Description &&
				BaseContainerId == e.BaseContainerId &&
				EqualityComparer<MtoContainer>.Default.Equals(BaseContainer, e.BaseContainer) &&
				EqualityComparer<MtoCredentialCheck>.Default.Equals(CredentialCheck, e.CredentialCheck) &&
				EqualityComparer<List<MtoContainerItem>>.Default.Equals(Items, e.Items) &&
				DocumentDataId == e.DocumentDataId &&
				EqualityComparer<MtoDocumentData>.Default.Equals(DocumentData, e.DocumentData) &&
				DocumentPath == e.DocumentPath &&
				DocumentType == e.DocumentType &&
				DocumentSize == e.DocumentSize &&
				DocumentMeta == e.DocumentMeta &&
				DocumentParams == e.DocumentParams &&
				DocumentCacheDeleteTime == e.DocumentCacheDeleteTime &&
				ContainerType == e.ContainerType &&
				ContainerInfoConfig == e.ContainerInfoConfig &&
				EqualityComparer<MtoContainerInfo>.Default.Equals(Info, e.Info) &&
				ContainerQuality == e.ContainerQuality &&
				IsVisibleInList == e.IsVisibleInList;
		}

		/// <summary>
		/// Hashes the same members as Equals, in the same order, by multiply-and-add per member, so
		/// equal objects hash equally. Null members add the default comparer's null hash of 0.
		/// Every mutable property feeds the hash, so changing one changes the hash of an object
		/// already used as a dictionary key.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = -1829925343;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
			hashCode = hashCode * -1521134295 + EqualityComparer<Guid?>.Default.GetHashCode(BaseContainerId);
			hashCode = hashCode * -1521134295 + EqualityComparer<MtoContainer>.Default.GetHashCode(BaseContainer);
			hashCode = hashCode * -1521134295 + EqualityComparer<MtoCredentialCheck>.Default.GetHashCode(CredentialCheck);
			hashCode = hashCode * -1521134295 + EqualityComparer<List<MtoContainerItem>>.Default.GetHashCode(Items);
			hashCode = hashCode * -1521134295 + EqualityComparer<Guid?>.Default.GetHashCode(DocumentDataId);
			hashCode = hashCode * -1521134295 + EqualityComparer<MtoDocumentData>.Default.GetHashCode(DocumentData);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DocumentPath);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DocumentType);
			hashCode = hashCode * -1521134295 + DocumentSize.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DocumentMeta);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DocumentParams);
			hashCode = hashCode * -1521134295 + DocumentCacheDeleteTime.GetHashCode();
			hashCode = hashCode * -1521134295 + ContainerType.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ContainerInfoConfig);
			hashCode = hashCode * -1521134295 + EqualityComparer<MtoContainerInfo>.Default.GetHashCode(Info);
			hashCode = hashCode * -1521134295 + ContainerQuality.GetHashCode();
			hashCode = hashCode * -1521134295 + IsVisibleInList.GetHashCode();
			return hashCode;
		}
	}
}
