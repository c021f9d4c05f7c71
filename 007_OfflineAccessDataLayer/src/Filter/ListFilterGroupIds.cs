/*
 * Filter group of id-list filters whose MatchGroup copies FilterActive from another
 * ListFilterGroupIds onto the first own entry with the same id sequence.
 */
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter Gruppe für Ids
    /// </summary>
    public class ListFilterGroupIds : ListFilterGroup
    {
        public ListFilterGroupIds() { IdFilters = new List<ListFilterObjectIds>(); }

        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupIds compareGroup)) return;

            foreach (var idFilter in compareGroup.IdFilters)
            {
                // SequenceEqual compares element by element in order, so [1,2] and [2,1] do not
                // pair, and both Ids lists must be non-null.
                var result = IdFilters.FirstOrDefault(t => idFilter.Ids.SequenceEqual(t.Ids));
                if (result != null) result.FilterActive = idFilter.FilterActive;
            }
        }

        public List<ListFilterObjectIds> IdFilters { get; set; }

    }
}
