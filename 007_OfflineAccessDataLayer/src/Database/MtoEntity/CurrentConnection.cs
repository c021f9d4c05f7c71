using System;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Database.MtoEntity
{
    /// <summary>The client connection a login came from, and the organisation unit that logged in.</summary>
    public class CurrentConnection
    {
        public Guid ClientInstanceId { get; set; }
        public string ClientIpAdress { get; set; }
        public string ClientUser { get; set; }
        public string ClientComputerName { get; set; }
        public string ClientType { get; set; }
        public string ClientVersion { get; set; }
        public JalrotorOrganisationUnit OrganisationUnit { get; set; }
    }
}
