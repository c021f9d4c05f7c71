/*
 * Holds the credential-check-result entries of a filter group and can take over their on/off state
 * from another group of the same type, pairing entries by their Result value.
 */
using OfflineAccessDataLayer.Filter;

namespace OfflineAccessDataLayer.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter Gruppe für Ergebnisse der Credential-Prüfung
    /// </summary>
    public class ListFilterGroupCredentialCheckResult : ListFilterGroup
    {
        public List<ListFilterObjectCredentialCheckResult> CredentialCheckResults;
        public ListFilterGroupCredentialCheckResult()
        {
            CredentialCheckResults = new List<ListFilterObjectCredentialCheckResult>();
        }

        public override void MatchGroup(ListFilterGroup group)
        {
            // A group of another type, or null, fails the pattern test and leaves every entry
            // unchanged.
            if (!(group is ListFilterGroupCredentialCheckResult compareGroup)) return;
            foreach (var compareTask in compareGroup.CredentialCheckResults)
            {

                var result = CredentialCheckResults.FirstOrDefault(t => t.Result == compareTask.Result);
                if (result != null) result.FilterActive = compareTask.FilterActive;
            }
        }
    }
}
