/*
 * Widens a caller's predicate over MtoData entities with OR clauses picked by the boolean flags of
 * discovered-account filter objects. Each helper takes the predicate by ref because LinqKit's Or
 * returns a new expression, and the caller must receive the combined one. Every set flag appends
 * one alternative, so flags within a group widen the match, and a group with no flag set leaves
 * the predicate unchanged. The source-type helper tests the entity's runtime type; the others cast
 * to JalrotorOeUser and compare a single field.
 */
using LinqKit;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.JalrotorEntity.DiscoveredAccounts;
using OfflineAccessDataLayer.Filter;
using System;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {

        /// <summary>
        /// With SourceTypeActiveDirectory and SourceTypeCsv set, the predicate becomes p || c is
        /// JalrotorOeActiveDirectoryUser || c is JalrotorOeCsvUser, where p is whatever the caller
        /// passed in.
        /// </summary>
        private static void DiscoveredAccountSourcesAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceTypes filterObj)
            where T : MtoData
        {
            // An is test also matches classes derived from the named user type, so a subclass row
            // is kept by its parent's flag.
            if (filterObj.SourceTypeActiveDirectory)
                predicateType = predicateType.Or(c => c is JalrotorOeActiveDirectoryUser);

            if (filterObj.SourceTypeCsv)
                predicateType = predicateType.Or(c => c is JalrotorOeCsvUser);

            if (filterObj.SourceTypeEga)
                predicateType = predicateType.Or(c => c is JalrotorOeEgaUser);

            if (filterObj.SourceTypeWinLocal)
                predicateType = predicateType.Or(c => c is JalrotorOeWinLocalUser);
        }
        /// <summary>
        /// These helpers cast to JalrotorOeUser, so they only suit queries over discovered-account
        /// users. Setting both flags of a pair matches either value of that field.
        /// </summary>
        private static void DiscoveredAccountSourcesResetImportanceAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceResetImportance filterObj)
            where T : MtoData
        {
            if (filterObj.Critical)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).ResetImportance == ResetImportance.Critical);

            if (filterObj.NotCritical)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).ResetImportance == ResetImportance.NotCritical);
        }

        private static void DiscoveredAccountSourcesTransferedToContainerAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceTransferedToContainer filterObj)
            where T : MtoData
        {
            // The true and false clauses are separate Or terms, so setting neither flag adds
            // nothing and the transfer state does not constrain the result.
            if (filterObj.TransferedToContainerFalse)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).TransferedToContainer == false);

            if (filterObj.TransferedToContainerTrue)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).TransferedToContainer == true);
        }

        private static void DiscoveredAccountSourcesTransferedToPasswordResetAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset filterObj)
            where T : MtoData
        {
            if (filterObj.TransferedToPasswordResetFalse)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).TransferedToPasswordReset == false);

            if (filterObj.TransferedToPasswordResetTrue)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).TransferedToPasswordReset == true);
        }

        /// <summary>
        /// The Resetable flags test CanUnlock, so ResetableTrue keeps rows where CanUnlock is true.
        /// </summary>
        private static void DiscoveredAccountSourcesResetableTypesAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceResetable filterObj)
            where T : MtoData
        {
            if (filterObj.ResetableFalse)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).CanUnlock == false);

            if (filterObj.ResetableTrue)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).CanUnlock == true);
        }

        /// <summary>
        /// The CreateAccount flags test IsInRelevantTaskList, not a field of their own name.
        /// </summary>
        private static void DiscoveredAccountSourcesTaskTypesAdd<T>(ref Expression<Func<T, bool>> predicateType,
            ListFilterObjectDiscoveredAccountSourceTask filterObj)
            where T : MtoData
        {
            if (filterObj.CreateAccountFalse)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).IsInRelevantTaskList == false);

            if (filterObj.CreateAccountTrue)
                predicateType = predicateType.Or(c => ((JalrotorOeUser)c).IsInRelevantTaskList == true);
        }
    }
}
