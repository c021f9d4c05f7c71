using System;
using System.IO;
using System.Threading.Tasks;
using RemoteAppServiceClient;
using Xamarin.Essentials;

namespace MobileApp.Logging
{
    /// <summary>
    /// Reads, shares, sends and deletes the log file that CrossLoggingService writes.
    /// </summary>
    public class LogfileAccess
    {
        public LogfileAccess()
        {
        }

        /// <summary>
        /// The log text; empty when there is no log file.
        /// </summary>
        public string ReadLogfile()
        {
            lock (CrossLoggingService.LogfileLock)
            {
                return File.Exists(CrossLoggingService.LogfilePath) ? File.ReadAllText(CrossLoggingService.LogfilePath) : string.Empty;
            }
        }

        /// <summary>
        /// Hands the log file to the device, which offers the apps that can take it.
        /// </summary>
        public async Task ShareLogfile()
        {
            if (!File.Exists(CrossLoggingService.LogfilePath))
                return;

            await Launcher.OpenAsync(new Uri(CrossLoggingService.LogfilePath));
        }

        /// <summary>
        /// False when there was no log file to delete.
        /// </summary>
        public bool DeleteLogfile()
        {
            lock (CrossLoggingService.LogfileLock)
            {
                if (!File.Exists(CrossLoggingService.LogfilePath))
                    return false;

                File.Delete(CrossLoggingService.LogfilePath);
                return true;
            }
        }

        /// <summary>
        /// Sends the log file to the remote app service at the given address.
        /// </summary>
        public void SendLogfile(string ip)
        {
            byte[] logfileBytes;
            lock (CrossLoggingService.LogfileLock)
            {
                logfileBytes = File.ReadAllBytes(CrossLoggingService.LogfilePath);
            }

            new RemoteAppService(ip).WriteFile(Path.GetFileName(CrossLoggingService.LogfilePath), logfileBytes);
        }
    }
}
