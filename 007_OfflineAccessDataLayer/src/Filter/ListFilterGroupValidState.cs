/*
 * Filter group of valid-state filters; MatchGroup pairs its own entries with those of another
 * ListFilterGroupValidState by State and copies their FilterActive value, ignoring groups of any
 * other type.
 */
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter Gruppe für Container mit ValidState
    /// </summary> 
    public class ListFilterGroupValidState : ListFilterGroup
    {
        public ListFilterGroupValidState() { ValidStateFilters = new List<ListFilterObjectValidState>(); }

        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupValidState compareGroup)) return;

            foreach (var validStateFilter in compareGroup.ValidStateFilters)
            {
                // Only the first own entry with a given State is updated, and a State present in
                // just one group changes nothing.
                var result = ValidStateFilters.FirstOrDefault(s => validStateFilter.State == s.State);
                if (result != null) result.FilterActive = validStateFilter.FilterActive;
            }
        }

        public List<ListFilterObjectValidState> ValidStateFilters { get; set; }

    }
}
