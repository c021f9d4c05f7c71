using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace AlleRo
{
    public static class CertificateExtensions
    {
        public static List<string> SubjectAlternativeNames(this X509Certificate2 certificate, bool removeDnsNamePrefix = true)
        {
            // A null certificate gives null, while a certificate without the extension gives an
            // empty list.
            if (certificate == null)
            {
                return null;
            }

            var result = new List<string>();
            var value = certificate.Extensions.Cast<X509Extension>()
                         .Where(n => n.Oid.Value.Equals("2.5.29.17"))
                         .Select(n => new AsnEncodedData(n.Oid, n.RawData))
                         .Select(n => n.Format(true))
                         .FirstOrDefault();

            if (value != null)
            {
                // Split tries "\r\n" first, so a CRLF counts as one break; empty lines are kept as
                // empty strings.
                var names = value.Split(new[] {"\r\n", "\r", "\n"}, System.StringSplitOptions.None);
                if (removeDnsNamePrefix == false)
                {
                    result.AddRange(names);
                    return result;
                }

                foreach (var name in names)
                {
                    // Groups always has a second entry, which is empty when the pattern does not
                    // match. A line without a DNS Name= or DNS-Name= prefix is therefore added
                    // unchanged, while DNS Name=host gives host.
                    var matches = Regex.Match(name, @"^DNS[\-\s]Name=(.*)").Groups;
                    if (matches.Count > 0 && string.IsNullOrEmpty(matches[1].Value) == false)
                    {
                        result.Add(matches[1].Value);
                    }
                    else
                    {
                        result.Add(name);
                    }
                }
            }

            return result;
        }
    }
}
