// Stand-in for NetTools.IPAddressRange of the IPAddressRange package (not served by any registry):
// a range of addresses from Begin to End with the members AlleRo's NetworkFilters calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Numerics;

namespace NetTools
{
    public class IPAddressRange : IEnumerable<IPAddress>
    {
        public IPAddress Begin { get; }

        public IPAddress End { get; }

        public IPAddressRange(IPAddress begin, IPAddress end)
        {
            Begin = begin;
            End = end;
        }

        /// <summary>
        /// Parses "network/subnetmask", e.g. "192.168.178.0/255.255.255.0".
        /// </summary>
        public static IPAddressRange Parse(string ipRangeString)
        {
            var parts = ipRangeString.Split('/');
            var network = IPAddress.Parse(parts[0]).GetAddressBytes();
            var mask = IPAddress.Parse(parts[1]).GetAddressBytes();
            var begin = network.Select((b, i) => (byte)(b & mask[i])).ToArray();
            var end = begin.Select((b, i) => (byte)(b | ~mask[i])).ToArray();
            return new IPAddressRange(new IPAddress(begin), new IPAddress(end));
        }

        public bool Contains(IPAddress ipaddress)
        {
            if (ipaddress.AddressFamily != Begin.AddressFamily)
            {
                return false;
            }
            var value = ToNumber(ipaddress);
            return value >= ToNumber(Begin) && value <= ToNumber(End);
        }

        public IEnumerator<IPAddress> GetEnumerator()
        {
            var length = Begin.GetAddressBytes().Length;
            var end = ToNumber(End);
            for (var value = ToNumber(Begin); value <= end; value++)
            {
                yield return new IPAddress(value.ToByteArray().Concat(new byte[length]).Take(length).Reverse().ToArray());
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static BigInteger ToNumber(IPAddress address)
        {
            // Big-endian address bytes to an unsigned number (the trailing 0 keeps it positive).
            return new BigInteger(address.GetAddressBytes().Reverse().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
