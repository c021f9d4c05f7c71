/*
 * Defines a seal template with the same release and break settings as MtoSeal but no encryption
 * key type. The legitimates the template names are reachable through Legitimates. Its overrides
 * give the field-by-field equality, the SealTemplate type tag and the display name.
 * ContentSearchExpression builds name predicates the same way MtoSeal does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
	public class MtoSealTemplate : MtoData
	{
		/// <summary>
		/// Name allows at most 50 characters here, while MtoSeal allows 255.
		/// </summary>
		[MaxLength(50)]
		public string Name { get; set; }

		public string Description { get; set; }

		public int RequiredReleases { get; set; }
		public int ReleaseRunTime { get; set; }
		public int BreakRunTime { get; set; }
		public bool ReleaseRequiredAll { get; set; }
		public bool AllowMultiBreak { get; set; }

		[NotMappedInDatabase]
		public virtual List<MtoSealTemplateLegitimate> Legitimates { get; set; }

		/// <summary>
		/// Stops at the first differing setting and ignores Legitimates. otherData must be an
		/// MtoSealTemplate, or the cast throws InvalidCastException.
		/// </summary>
		protected override bool Compare2(MtoData otherData)
		{
			if (Name != ((MtoSealTemplate)otherData).Name)
			{
				return false;
			}
			if (Description != ((MtoSealTemplate)otherData).Description)
			{
				return false;
			}
			if (RequiredReleases != ((MtoSealTemplate)otherData).RequiredReleases)
			{
				return false;
			}
			if (ReleaseRunTime != ((MtoSealTemplate)otherData).ReleaseRunTime)
			{
				return false;
			}
			if (BreakRunTime != ((MtoSealTemplate)otherData).BreakRunTime)
			{
				return false;
			}
			if (ReleaseRequiredAll != ((MtoSealTemplate)otherData).ReleaseRequiredAll)
			{
				return false;
			}
			if (AllowMultiBreak != ((MtoSealTemplate)otherData).AllowMultiBreak)
			{
				return false;
			}
			return true;		
		}

		public override AlleRo.MtoEntityObjectType DataType()
		{
			return AlleRo.MtoEntityObjectType.SealTemplate;
		}

		public override string DataName()
		{
			return Name;
		}
		
		/// <summary>
		/// An exact search needs the whole name to equal search; otherwise a substring match is
		/// enough.
		/// </summary>
		public Expression<Func<T, bool>> ContentSearchExpression<T>(string search, bool exactSearch)
		{
			if (exactSearch)
				return (x => (x as MtoSealTemplate).Name == search);
			return (x => (x as MtoSealTemplate).Name.Contains(search));
		}
	}
}
