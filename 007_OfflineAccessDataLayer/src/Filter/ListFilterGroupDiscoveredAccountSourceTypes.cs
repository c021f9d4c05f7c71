/*
 * Six filter groups for discovered account sources, each owning one list of filter objects that
 * its constructor creates empty. MatchGroup on each copies the FilterActive state from a group of
 * the same class onto its own entries. Five groups pair entries by Ident, which the filter objects
 * derive in their property setters, and the task group pairs them by TaskId. Entries without a
 * partner on either side keep their state, and nothing is added or removed.
 */
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter Gruppe für Suchtyp
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceTypes : ListFilterGroup
    {
        public ListFilterGroupDiscoveredAccountSourceTypes() { DiscoveredTypeFilters = new List<ListFilterObjectDiscoveredAccountSourceTypes>(); }

        /// <summary>
        /// For each entry of the other group, the first own entry with an equal Ident gets its
        /// flag. If the other group lists the same Ident twice, the later entry wins, and own
        /// duplicates beyond the first stay untouched. Example: own [A:false, B:false] and other
        /// [B:true, C:true] give [A:false, B:true], and C is ignored.
        /// </summary>
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceTypes compareGroup)) return;
            foreach (var compareData in compareGroup.DiscoveredTypeFilters)
            {
                var result = DiscoveredTypeFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (result != null) result.FilterActive = compareData.FilterActive;
            }
        }

        public List<ListFilterObjectDiscoveredAccountSourceTypes> DiscoveredTypeFilters { get; set; }
    }

    /// <summary>
    /// DAS Filter Gruppe für Reset Importance
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceResetImportance : ListFilterGroup
    {
        /// <summary>
        /// Pairs reset-importance filters by Ident, which the filter object sets to the string form
        /// of its ResetImportance value.
        /// </summary>
        public ListFilterGroupDiscoveredAccountSourceResetImportance() { ResetImportanceFilters = new List<ListFilterObjectDiscoveredAccountSourceResetImportance>(); }

        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceResetImportance compareGroup)) return;

            foreach (var compareData in compareGroup.ResetImportanceFilters)
            {
                var result = ResetImportanceFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (result != null) result.FilterActive = compareData.FilterActive;
            }
        }
        public List<ListFilterObjectDiscoveredAccountSourceResetImportance> ResetImportanceFilters { get; set; }
    }

    /// <summary>
    /// Groups filters on whether an account source was transferred to a container; once
    /// TransferedToContainer is set, an entry's Ident is "True" or "False", so only two keys occur
    /// among set entries.
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceTransferedToContainer : ListFilterGroup
    {
        public ListFilterGroupDiscoveredAccountSourceTransferedToContainer() { TransferedToContainerFilters = new List<ListFilterObjectDiscoveredAccountSourceTransferedToContainer>(); }
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceTransferedToContainer compareGroup)) return;

            foreach (var compareData in compareGroup.TransferedToContainerFilters)
            {
                var result = TransferedToContainerFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (result != null) result.FilterActive = compareData.FilterActive;
            }
        }
        public List<ListFilterObjectDiscoveredAccountSourceTransferedToContainer> TransferedToContainerFilters { get; set; }
    }

    /// <summary>
    /// Works like the other Ident-based groups, pairing password-reset-transfer filters by Ident.
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset : ListFilterGroup
    {
        public ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset() { TransferedToPasswordResetFilters = new List<ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset>(); }
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceTransferedToPasswordReset compareGroup)) return;

            foreach (var compareData in compareGroup.TransferedToPasswordResetFilters)
            {
                var result = TransferedToPasswordResetFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (result != null) result.FilterActive = compareData.FilterActive;
            }
        }
        public List<ListFilterObjectDiscoveredAccountSourceTransferedToPasswordReset> TransferedToPasswordResetFilters { get; set; }
    }

    /// <summary>
    /// Resetable filters are paired by Ident in the same way; entries whose Ident was never set
    /// compare equal to each other, since string equality treats two nulls as equal.
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceResetable : ListFilterGroup
    {
        public ListFilterGroupDiscoveredAccountSourceResetable() { ResetableFilters = new List<ListFilterObjectDiscoveredAccountSourceResetable>(); }
        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceResetable compareGroup)) return;

            foreach (var compareData in compareGroup.ResetableFilters)
            {
                var result = ResetableFilters.FirstOrDefault(t => t.Ident == compareData.Ident);
                if (result != null) result.FilterActive = compareData.FilterActive;
            }
        }
        public List<ListFilterObjectDiscoveredAccountSourceResetable> ResetableFilters { get; set; }
    }

    /// <summary>
    /// Unlike the other groups here, entries are paired by TaskId rather than by Ident.
    /// </summary>
    public class ListFilterGroupDiscoveredAccountSourceTask : ListFilterGroup
    {
        public ListFilterGroupDiscoveredAccountSourceTask() { TaskFilter = new List<ListFilterObjectDiscoveredAccountSourceTask>(); }

        public override void MatchGroup(ListFilterGroup group)
        {
            if (!(group is ListFilterGroupDiscoveredAccountSourceTask compareGroup)) return;
            foreach (var compareTask in compareGroup.TaskFilter)
            {

                var result = TaskFilter.FirstOrDefault(t => t.TaskId == compareTask.TaskId);
                if (result != null) result.FilterActive = compareTask.FilterActive;
            }
        }

        /// <summary>
        /// Replaceable through the setter; MatchGroup enumerates and searches this list on both
        /// groups, so it must not be null when MatchGroup runs.
        /// </summary>
        public List<ListFilterObjectDiscoveredAccountSourceTask> TaskFilter { get; set; }
    }
}
