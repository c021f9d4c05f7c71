using System;

namespace AppUtils.Helper
{
    public static class VelrivikConnectionHelper
    {
        public static string GetConnectionUrl(string serverAddress)
        {
            // Throws UriFormatException for input UriBuilder cannot parse; the result is only used
            // for the port check.
            var builder = new UriBuilder(serverAddress);

            if (builder.Uri.Port == 11016)
            {
                return serverAddress;
            }

            if (serverAddress.EndsWith("/api", StringComparison.CurrentCultureIgnoreCase))
            {
                return serverAddress;
            }

            return serverAddress + "/api";
        }
    }
}
