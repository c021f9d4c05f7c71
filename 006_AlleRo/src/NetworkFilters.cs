using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using NetTools;

namespace AlleRo
{
    /// <summary>
    ///     Die Netzwerkdefinition basierend auf einem fixen Schluessel.
    /// </summary>
    [KnownType(typeof(NetworkFilterIpRange))]
    [KnownType(typeof(NetworkFilterNetworkAddress))]
    public abstract class NetworkFilter
    {
        /// <summary>
        ///     Gibt die <see cref="IPAddressRange" /> wieder, welche von diesem <see cref="NetworkFilter" /> vertreten wird.
        /// </summary>
        protected abstract IPAddressRange IpAddressRange { get; }

        /// <summary>
        ///     Gibt alle IP-Addresse in einem angegebenen Range aus.
        /// </summary>
        public List<IPAddress> GenerateListOfAllIpsInThatRange()
        {
            // Lists every address in the range, so a large range produces a very large list.
            return IpAddressRange.AsEnumerable().ToList();
        }

        /// <summary>
        ///     Stellt fest, ob die angegebene IP-Adresse zu diesem Filter gehört oder nicht.
        /// </summary>
        /// <param name="address">Die zu überprüfende IP-Adresse.</param>
        /// <returns>True, sollte diese IP-Addresse in den Netzwerkraum passen.</returns>
        public bool FilterContainsIp(IPAddress address)
        {
            return IpAddressRange.Contains(address);
        }
    }

    /// <summary>
    ///     Ist ein einfacher <see cref="NetworkFilter" />, bei welchem die zu suchenden Ips über einen fixen Umkreis definiert
    ///     werden.
    ///     <example>192.168.178.1 - 192.168.178.100 wird somit alle Ip-Adressen, welche in diesen Raum passen,
    ///     werden in diesem Netzwerkraum definiert.</example>
    /// </summary>
    public class NetworkFilterIpRange : NetworkFilter
    {
        /// <summary>
        ///     Der Beginn des Pools.
        /// </summary>
        public IPAddress IpFrom;

        /// <summary>
        ///     Das Ende des Pools.
        /// </summary>
        public IPAddress IpTo;

        /// <summary>
        ///     Gibt die <see cref="IPAddressRange" /> wieder, welche von diesem
        ///     <see cref="NetworkFilterIpRange" /> vertreten wird.
        /// </summary>
        protected override IPAddressRange IpAddressRange => new IPAddressRange(IpFrom, IpTo);
    }

    /// <summary>
    ///     Ist ein spezieller <see cref="NetworkFilter" />, welcher seinen Ip-Pool auf Basis eines
    ///     Netzwerkschlüssels bildet.
    ///     <example>192.168.178.0/24. Somit bestimmt der Key <c>24</c> die Anzahl der möglichen Ip-Adressen.</example>
    /// </summary>
    public class NetworkFilterNetworkAddress : NetworkFilter
    {
        /// <summary>
        ///     Gibt die Netzwerkadresse wieder.
        /// </summary>
        public IPAddress Network;

        /// <summary>
        ///     Das Subnetz.
        /// </summary>
        public IPAddress Subnetmask;
        
        /// <summary>
        ///     Gibt die <see cref="IPAddressRange" /> wieder, welche von diesem
        ///     <see cref="NetworkFilterNetworkAddress" /> vertreten wird.
        /// </summary>
        protected override IPAddressRange IpAddressRange =>
            IPAddressRange.Parse(string.Format("{0}/{1}", Network, Subnetmask));
    }
}
