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
        /// Returns a predicate that keeps a record only when every one of its rights passes the
        /// right test; a record with no rights always passes.
        /// </summary>
        private static Expression<Func<T, bool>> GetSealExcludeExpression<T>(ListFilterObjectSealType listFilterObjectSealType, Guid? legitimateId) where T : MtoData
        {
            //record rights that excluded
            Expression<Func<MtoDataRight, bool>> rightExpression;
            if (!legitimateId.HasValue)
            {
                switch (listFilterObjectSealType)
                {
                    //filter object that is not sealed
                    case ListFilterObjectSealType.ListFilterObjectSealTypeSealed:
                        // Without a holder id, any right with a seal is left out.
                        rightExpression = r =>
                            r.SealId == null;
                        break;
                    //filter object that has request key release
                    case ListFilterObjectSealType.ListFilterObjectSealTypeRequested:
                        // Without a holder id, one release of any key with a request time is
                        // enough to leave the right out. A key with no releases passes.
                        rightExpression = r =>
                            r.Seal.Keys.All(sk => sk.KeyReleases.All(sr => sr.RequestTimeStampUtc == null));
                        break;
                    //filter object that has key released
                    case ListFilterObjectSealType.ListFilterObjectSealTypeReleased:
                        rightExpression = r =>
                            r.Seal.Keys.All(sk => sk.KeyReleases.All(sr => sr.ReactionTimeStampUtc == null));
                        break;
                    //filter object that has broken key
                    case ListFilterObjectSealType.ListFilterObjectSealTypeBroken:
                        rightExpression = r =>
                            r.Seal.Keys.All(sk => sk.KeyReleases.All(sr => sr.BreakTimeStampUtc == null));
                        break;
                    default:
                        // Any value outside the four protection states throws instead of building
                        // an empty filter.
                        throw new ArgumentOutOfRangeException(nameof(listFilterObjectSealType), listFilterObjectSealType, null);
                }
            }
            else
            {
                switch (listFilterObjectSealType)
                {
                    //filter object that is not sealed (except the one hold by legitimate id passed-in)
                    case ListFilterObjectSealType.ListFilterObjectSealTypeSealed:
                        // Only sealed rights of the given holder are left out; rights of other
                        // holders and unsealed rights pass.
                        rightExpression = r =>
                            !(r.SealId != null && r.LegitimateId == legitimateId);
                        break;
                    //filter object that has request key release (except the one hold by legitimate id passed-in)
                    case ListFilterObjectSealType.ListFilterObjectSealTypeRequested:
                        // With a holder id, a right is left out only when it is sealed, belongs to
                        // that holder, and every key has at least one release with a request time.
                        // A seal with no keys meets "every key", so it is left out.
                        rightExpression = r =>
                            !(r.SealId != null && r.LegitimateId == legitimateId &&
                              r.Seal.Keys.All(sk => sk.KeyReleases.Any(sr => sr.RequestTimeStampUtc != null)));
                        break;
                    //filter object that has key released (except the one hold by legitimate id passed-in)
                    case ListFilterObjectSealType.ListFilterObjectSealTypeReleased:
                        rightExpression = r =>
                            !(r.SealId != null && r.LegitimateId == legitimateId &&
                              r.Seal.Keys.All(sk => sk.KeyReleases.Any(sr => sr.ReactionTimeStampUtc != null)));
                        break;
                    //filter object that has broken key (except the one hold by legitimate id passed-in)
                    case ListFilterObjectSealType.ListFilterObjectSealTypeBroken:
                        rightExpression = r =>
                            !(r.SealId != null && r.LegitimateId == legitimateId &&
                              r.Seal.Keys.All(sk => sk.KeyReleases.Any(sr => sr.BreakTimeStampUtc != null)));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(listFilterObjectSealType), listFilterObjectSealType, null);
                }
            }

            // A container is kept only when every right of every item passes; a container with no
            // items is kept.
            if (typeof(T) == typeof(MtoContainer))
            {
                //record containers that passed rights tests
                return d =>
                        (d as MtoContainer).Items.All(ci => ci.DataRights.All(rightExpression.Compile()));
            }

            //record objects that passed rights tests
            return d =>
                d.DataRights.All(rightExpression.Compile());
        }
    }
}
