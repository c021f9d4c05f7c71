/*
 * Narrows a caller's predicate over MtoData rows from the groups of a ListFilter, ANDing one
 * combined predicate per qualifying group onto the expression passed by reference. Content groups
 * build each clause through a caller-supplied factory. Favourite groups test whether a row carries
 * the favourite system tag for the given user. Each group joins its clauses with And or Or
 * according to its AndLinkedGroup flag.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using LinqKit;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// Entries whose FilterActive is true or null each add one factory clause, and entries set
        /// to false are left out.
        /// </summary>
        public static void FillGroupContentExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression, Guid legitimateId, Func<ListFilterObjectContent, Expression<Func<T, bool>>> searchExpressionFactoryFunc) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
                return;

            // A group qualifies if at least one entry is not explicitly false. The LinqKit seed is
            // true for And-linked groups and false for Or-linked ones, so it does not change the
            // result once a clause is added.
            foreach (var g in filter.FilterGroups.OfType<ListFilterGroupContent>().Where(g => g.SearchList.Any(c => c.FilterActive != false)))
            {
                //Filter-Group (und Verknüpfungen)
                var predicateContent = PredicateBuilder.New<T>(g.AndLinkedGroup).DefaultExpression;

                //Aktive Filter dieser Gruppe
                var activeObjectList = g.SearchList.Where(c => c.FilterActive == true).ToList();
                //Nur in den aktive Filter zugelassenen Typ-Gruppen muss gesucht werden
                var unrelevantObjectList = g.SearchList.Where(c => c.FilterActive == null).ToList();

                if (g.AndLinkedGroup)
                {
                    activeObjectList.ForEach(c =>
                    {
                        predicateContent = predicateContent.And(searchExpressionFactoryFunc(c));
                    });
                    unrelevantObjectList.ForEach(c =>
                    {
                        predicateContent = predicateContent.And(searchExpressionFactoryFunc(c));
                    });
                }
                else
                {
                    activeObjectList.ForEach(c =>
                    {
                        predicateContent = predicateContent.Or(searchExpressionFactoryFunc(c));
                    });
                    unrelevantObjectList.ForEach(c =>
                    {
                        predicateContent = predicateContent.Or(searchExpressionFactoryFunc(c));
                    });
                }

                // A null incoming expression becomes always-true so that And has a left operand.
                if(expression == null)
                    expression = x => true;
                expression = expression.And(predicateContent);
            }
        }

        public static void FillGroupFavouriteExpression<T>(ListFilter filter, Guid userId, ref Expression<Func<T, bool>> expression, Repository repository) where T : MtoData
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
                return;

            var activeFavouriteGroups = filter.FilterGroups.OfType<ListFilterGroupFavourite>();
            // The tag is looked up once per call, and every clause captures its Id.
            var sysTagFavorite = repository.GetSingleOrDefault<MtoTag>(t => t.Name == "SysTagFavorite", null);
            foreach (var activeGroup in activeFavouriteGroups.Where(g => g.FavouriteList.Any(t => t.FilterActive != false)))
            {
                //predicate
                var predicateTag = PredicateBuilder.New<T>(activeGroup.AndLinkedGroup).DefaultExpression;


                //html tag list
                var activeFavouriteList = activeGroup.FavouriteList.Where(c => c.FilterActive == true && c.Favourite).ToList();
                // Only entries marked Favourite count. If a qualifying group has none, its
                // predicate stays at the seed. An And-linked group then keeps every row, and an
                // Or-linked group removes every row.
                var unrelevantFavouriteList = activeGroup.FavouriteList.Where(c => c.FilterActive == null && c.Favourite).ToList();

                if (activeGroup.AndLinkedGroup)
                {
                    activeFavouriteList.ForEach(t =>
                    {
                        // Every entry adds the same clause, so the count of entries does not
                        // change the result. The clause matches rows that have a DataTags entry
                        // with this user's id as OrganisationUnitId and the favourite tag.
                        predicateTag = predicateTag.And(x => x.DataTags.Any(h => h.OrganisationUnitId == userId && h.TagId == sysTagFavorite.Id));
                    });
                    unrelevantFavouriteList.ForEach(t =>
                    {
                        predicateTag = predicateTag.And(x => x.DataTags.Any(h => h.OrganisationUnitId == userId && h.TagId == sysTagFavorite.Id));
                    });
                }
                else
                {
                    activeFavouriteList.ForEach(t =>
                    {
                        predicateTag = predicateTag.Or(x => x.DataTags.Any(h => h.OrganisationUnitId == userId && h.TagId == sysTagFavorite.Id));
                    });
                    unrelevantFavouriteList.ForEach(t =>
                    {
                        predicateTag = predicateTag.Or(x => x.DataTags.Any(h => h.OrganisationUnitId == userId && h.TagId == sysTagFavorite.Id));
                    });
                }
                // Expand inlines the composed expressions so that a LINQ query provider can
                // translate them.
                expression = expression.And(predicateTag.Expand());
            }
        }
    }
}
