using System.Collections.Generic;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Manager
{
    /// <summary>An organisation unit and its direct children.</summary>
    public class OrganisationUnitStructure
    {
        public JalrotorOrganisationUnit OrganisationUnit { get; set; }
        /// <summary>
        /// Not initialized: this is null until it is assigned.
        /// </summary>
        public List<JalrotorOrganisationUnit> ChildrenOrganisationUnits { get; set; }
    }
}
