/*
 * Pairs the report groupings a report type allows with the grouping used by default, as a data
 * contract whose fields are set once in the constructor.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    [DataContract]
    public class ReportTypeGrouping
    {
        [DataMember]
        public readonly IList<MtoReportGroupTypes> PossibleGrouping;
        [DataMember]
        public readonly MtoReportGroupTypes DefaultGrouping;

        /// <summary>
        /// Keeps the given list reference as it is and does not check that the default is one of
        /// the possible groupings.
        /// </summary>
        public ReportTypeGrouping(IList<MtoReportGroupTypes> possibleGrouping, MtoReportGroupTypes defaultGrouping)
        {
            this.PossibleGrouping = possibleGrouping;
            this.DefaultGrouping = defaultGrouping;
        }
    }
}
