/*
 * Normalizes a loosely written address through UriBuilder, which supplies a default http scheme
 * when none is given. It returns null for null input or when building the URI throws.
 */
using System;

namespace AppUtils.Helper
{
    public static class VelrivikUriHelper
    {
        /// <summary>
        ///     unformatierten URI mit evtl. fehlendem http:// formatieren
        /// </summary>
        public static string CreateUri(string unformattedUri)
        {
            if (unformattedUri == null)
            {
                return null;
            }

            try
            {
                var ub = new UriBuilder(unformattedUri);

                return ub.Uri.ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
