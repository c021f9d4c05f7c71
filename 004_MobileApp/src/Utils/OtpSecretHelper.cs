/*
 * Reads the secret query parameter from a scanned OTP link and checks strings against the Base32
 * letters.
 */
using System.Linq;
using System.Web;

namespace MobileApp.Utils
{
    public static class OtpSecretHelper
    {
        public static string ParseSecretFromScannedQrString(string urlData)
        {
            urlData = urlData.Replace("otpauth://", "http://");
            var uri = new System.Uri(urlData);
            var parsedSecret = HttpUtility.ParseQueryString(uri.Query).Get("secret");

            if (string.IsNullOrWhiteSpace(parsedSecret))
                return null;

            return parsedSecret;
        }

        public static bool IsBase32String(this string target)
        {
            if (target == null)
                return true;
            // Null and empty input pass, and lowercase letters pass; padding "=" fails.
            return target.All(x => x >= '2' && x <= '7' || x >= 'A' && x <= 'Z' || x >= 'a' && x <= 'z');
        }
    }
}
