using System;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// Builds a predicate for one seal state; a null legitimateId matches rights of any person.
        /// </summary>
        private static Expression<Func<T, bool>> GetSealIncludeExpression<T>(ListFilterObjectSealType listFilterObjectSealType, Guid? legitimateId)
            where T : MtoData
        {
            //LEGITIMATED
            //1st criteria: MtoDataRight.SealId != null
            //2nd criteria: legitimateId == null or MtoDataRight.LegitimateId = legitimateId

            //REQUESTED
            //criteria: MtoDataRight.Seal.MtoSealKeys -> to any MtoSealKey.MtoSealKeyReleases (MtoSealKeyReleases.RequestTimeStampUtc != null && MtoSealKeyRelease.ReactionTimeStampUtc == null) and (legitimateId == null or MtoDataRight.LegitimateId == legitimateId)

            //RELEASED
            //criteria: MtoDataRight.Seal.MtoSealKeys -> to any MtoSealKey.MtoSealKeyReleases (MtoSealKeyReleases.ReactionTimeStampUtc != null && MtoSealKeyRelease.BreakTimeStampUtc == null) and (legitimateId == null or MtoDataRight.LegitimateId == legitimateId)

            //BROKEN
            //criteria: MtoDataRight.Seal.MtoSealKeys -> to any MtoSealKey.MtoSealKeyReleases (MtoSealKeyReleases.BreakTimeStampUtc != null) and (legitimateId == null or MtoDataRight.LegitimateId == legitimateId)

            Expression<Func<MtoDataRight, bool>> rightExpression;
            switch (listFilterObjectSealType)
            {
                case ListFilterObjectSealType.ListFilterObjectSealTypeSealed:
                    // Sealed checks only that a seal is set, so a record that is requested,
                    // released or broken matches here as well.
                    rightExpression = r =>
                        r.SealId != null
                        && (legitimateId == null || r.LegitimateId == legitimateId);
                    break;
                case ListFilterObjectSealType.ListFilterObjectSealTypeRequested:
                    // Requested means a request was stamped and no reaction has been stamped yet;
                    // one such release on any key of the seal is enough.
                    rightExpression = r =>
                        r.Seal.Keys.Any(sk =>
                            sk.KeyReleases.Any(sr =>
                                sr.RequestTimeStampUtc != null
                                && sr.ReactionTimeStampUtc == null
                                && (legitimateId == null || r.LegitimateId == legitimateId)));
                    break;
                case ListFilterObjectSealType.ListFilterObjectSealTypeReleased:
                    // Released excludes releases that also carry a break stamp, so a broken
                    // release is counted only under Broken.
                    rightExpression = r =>
                        r.Seal.Keys.Any(sk =>
                            sk.KeyReleases.Any(sr =>
                                sr.ReactionTimeStampUtc != null
                                && sr.BreakTimeStampUtc == null
                                && (legitimateId == null || r.LegitimateId == legitimateId)));
                    break;
                case ListFilterObjectSealType.ListFilterObjectSealTypeBroken:
                    // Broken only needs a break stamp, whatever the request and reaction stamps
                    // hold.
                    rightExpression = r =>
                        r.Seal.Keys.Any(sk =>
                            sk.KeyReleases.Any(sr =>
                                sr.BreakTimeStampUtc != null
                                && (legitimateId == null || r.LegitimateId == legitimateId)));
                    break;
                default:
                    // Any seal type not handled above throws.
                    throw new ArgumentOutOfRangeException(nameof(listFilterObjectSealType), listFilterObjectSealType, null);
            }

            //Containers are of special interest: Only the reference (container) is filtered, thus we need a recursive
            //expression for this specific case: contained rights need to be filtered also
            if (typeof(T) == typeof(MtoContainer))
            {
                // A container is judged only by the rights of the items it holds, never by its own
                // rights, so a container with no items never matches.
                return d => (d as MtoContainer).Items.Any(ci => ci.DataRights.Any(rightExpression.Compile()));
            }
            else
            {
                // A record without rights never matches.
                return d => d.DataRights.Any(rightExpression.Compile());
            }
        }
    }
}
