using System;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.UserContext
{
    /// <summary>The user the managers act for.</summary>
    public class UserContext
    {
        public Guid UserId { get; set; }

        public MtoOrganisationUnitUser User { get; set; }
    }
}
