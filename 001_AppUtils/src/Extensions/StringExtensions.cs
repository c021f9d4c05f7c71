using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AppUtils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        ///     Konvertierung von string nach byte[]
        /// </summary>
        public static byte[] GetBytes(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        ///     Konvertierung von byte[] nach string
        /// </summary>
        public static string GetText(this byte[] value)
        {
            return Encoding.UTF8.GetString(value);
        }


        public static string CheckAndCorrectUrl(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (!text.Contains(Uri.SchemeDelimiter))
            {
                text = Uri.UriSchemeHttp + Uri.SchemeDelimiter + text;
            }

            return text;
        }

        /// <summary>
        ///     Prüft, ob die übergebene Zeichenkette eine gültige eMailadresse enthält.
        /// </summary>
        public static bool IsValidEmail(this string input)
        {
            if (input == null)
            {
                return false;
            }

            input = Regex.Replace(input.Trim(), "^mailto:", "");
            return Regex.IsMatch(
                input,
                @"^[a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$");
        }

        /// <summary>
        ///     Prüft, ob die übergebene Zeichenkette eine gültige url enthält.
        /// </summary>
        public static bool IsValidUrl(this string input)
        {
            if (input == null)
            {
                return false;
            }

            input = Regex.Replace(input.Trim(), "^https?://", "");

            return Uri.TryCreate("http://" + input, UriKind.RelativeOrAbsolute, out var myUri) &&
                   (myUri.Scheme == Uri.UriSchemeHttp || myUri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        ///     Sucht bei einer übergeben url die Domäne heraus (z.B. www.webbrowsertools.com -> webbrowsertools.com)
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="checkSubDomain">soll Subdomäne berücksichtigt werden?</param>
        /// <example>
        ///     Get-Domainname www.viele.schau.webbrowsertools.com -checkSubDomains -> viele.schau.webbrowsertools.com (
        ///     single point is removed)
        /// </example>
        public static string GetDomain(this string url, bool checkSubDomain = false)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            // Without a scheme the Uri constructor would throw on a bare host name.
            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }

            try
            {
                var uri = new Uri(url);

                var name = uri.Host;

                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (checkSubDomain)
                    {
                        // Wenn Subdomains berücksichtigt werden sollen, die www. Vorsatz der Hauptdomäne entfernen.
                        return name.Replace("www.", "");
                    }

                    return name.Substring(name.LastIndexOf(".", name.LastIndexOf(".", StringComparison.Ordinal) - 1,
                        StringComparison.Ordinal) + 1);
                }
            }
            catch (Exception)
            {
                return url;
            }

            return url;
        }

        /// <summary>
        ///     Gibt bei einem string zum Beispiel die maximale Länge von 150 Zeichen zurück
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength">Die maximale Länge des Textes</param>
        /// <returns></returns>
        public static string Truncate(this string value, int maxLength)
        {
            // A negative maxLength makes Substring throw; null input gives null.
            return value?.Substring(0, Math.Min(value.Length, maxLength));
        }



        /// <summary>
        ///     Prüft, ob eine übergebene Zeichenkette ein numerischer Wert ist.
        /// </summary>
        
        public static bool IsNumeric(this string value)
        {
            // char.IsNumber also accepts non-ASCII digits and fractions, and signs or decimal
            // points make it false.
            return !string.IsNullOrEmpty(value) && value.All(char.IsNumber);
        }

        public static bool ContainsIgnoreCase(this string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            // Despite the name, comp can be any comparison; a null source gives false.
            return source?.IndexOf(toCheck, comp) >= 0;
        }


        public static IEnumerable<string> SplitText(this string text, int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, @"Must be greater then 0");
            }

            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }

            // The last chunk may be shorter, e.g. "abcde" with length 2 gives "ab", "cd", "e".
            for (var i = 0; i < text.Length; i += length)
            {
                yield return text.Substring(i, Math.Min(length, text.Length - i));
            }
        }
    }
}
