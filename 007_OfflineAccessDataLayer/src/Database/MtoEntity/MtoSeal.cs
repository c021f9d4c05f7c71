/*
 * Defines the stored seal record: name, description, release and break settings and an optional
 * encryption key type, with its key rows reachable through Keys. As an MtoData subclass it
 * supplies the field-by-field equality check, the Seal type tag and the display name its overrides
 * require. It also builds LINQ predicates that select seals by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Database;
using MtoEncryptionLibV2.Keys;
using System.ComponentModel.DataAnnotations;
using AlleRo;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoSeal : MtoData, IDataWithKey
	{
		[MaxLength(255)]
		public string Name { get; set; }
		public string Description { get; set; }
		public int RequiredReleases { get; set; }
		public int ReleaseRunTime { get; set; }
		public int BreakRunTime { get; set; }
		public bool ReleaseRequiredAll { get; set; }
		public bool AllowMultiBreak { get; set; }
		public MtoKeyType? EncryptionKeyType { get; set; }

		[NotMappedInDatabase]
		public virtual List<MtoSealKey> Keys { get; set; }

		/// <summary>
		/// Returns false at the first differing setting, so the order of checks does not change the
		/// result. EncryptionKeyType and Keys take no part in the comparison. otherData must be an
		/// MtoSeal, or the cast throws InvalidCastException.
		/// </summary>
		protected override bool Compare2(MtoData otherData)
		{
			if (Name != ((MtoSeal)otherData).Name)
			{
				return false;
			}
			if (Description != ((MtoSeal)otherData).Description)
			{
				return false;
			}
			if (RequiredReleases != ((MtoSeal)otherData).RequiredReleases)
			{
				return false;
			}
			if (ReleaseRunTime != ((MtoSeal)otherData).ReleaseRunTime)
			{
				return false;
			}
			if (BreakRunTime != ((MtoSeal)otherData).BreakRunTime)
			{
				return false;
			}
			if (ReleaseRequiredAll != ((MtoSeal)otherData).ReleaseRequiredAll)
			{
				return false;
			}
			if (AllowMultiBreak != ((MtoSeal)otherData).AllowMultiBreak)
			{
				return false;
			}
			return true;		
		}

		public override MtoEntityObjectType DataType()
		{
			return MtoEntityObjectType.Seal;
		}

		public override string DataName()
		{
			return Name;
		}

		/// <summary>
		/// With exactSearch the whole name must equal search; otherwise any name containing search
		/// matches, so "ab" finds "cab".
		/// </summary>
		public Expression<Func<T, bool>> ContentSearchExpression<T>(string search, bool exactSearch)
		{
			if (exactSearch)
				return (x => (x as MtoSeal).Name == search);
			return (x => (x as MtoSeal).Name.Contains(search));
		}
	}
}
