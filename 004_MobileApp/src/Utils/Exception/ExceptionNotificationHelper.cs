/*
 * Shows an exception to the user as an error alert and, when logging is enabled, first writes the
 * full technical text of it and of every inner exception to the log. The alert carries only
 * ExceptionHelper's translated text for the outermost exception, while the log holds each
 * exception's ToString, inner ones under numbered headings.
 */
using System;
using System.Text;
using MobileApp.Logging;
using MobileApp.Resources;

namespace MobileApp.Utils.Exception
{
    /// <summary>
    /// Small helper class to show an exception in an error notification
    /// </summary>
    public static class ExceptionNotificationHelper
    {
        /// <summary>
        /// async void: callers cannot await the alert or catch its failures, and a null exception
        /// shows nothing.
        /// </summary>
        public static async void ShowMessage(System.Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // Read once so every logging decision below uses the same setting.
            bool logDetailedErrorInformation = AppSettings.LoggingEnabled;

            StringBuilder displayMessageStringBuilder = new StringBuilder();
            StringBuilder detailedMessageStringBuilder = new StringBuilder();
            string errorString = AppResources.Global_Error;
            string okString = AppResources.Global_Ok;

            // Main information for user
            string exceptionMessage = ExceptionHelper.GetExceptionText(ex);
            displayMessageStringBuilder.AppendLine(exceptionMessage);

            // Technical details for logging/sending to support
            if (logDetailedErrorInformation)
            {
                detailedMessageStringBuilder.AppendLine(ex.ToString());
            }

            System.Exception innerEx = ex.InnerException;
            int innerExLevel = 1;
            // The chain is walked even with logging off; the level counter grows only when a
            // heading is written, so headings read 1, 2, 3 in order.
            while (innerEx != null)
            {
                if (logDetailedErrorInformation)
                {
                    detailedMessageStringBuilder.AppendLine("");
                    detailedMessageStringBuilder.AppendLine($"= = INNER EXCEPTION {innerExLevel++} = =");
                    detailedMessageStringBuilder.AppendLine(innerEx.ToString());
                }

                innerEx = innerEx.InnerException; // search for next inner exception
            }

            if (logDetailedErrorInformation)
            {
                string detailedMessage = detailedMessageStringBuilder.ToString();
                CrossLoggingService.Current.Error(detailedMessage);
            }

            string displayMessage = displayMessageStringBuilder.ToString();
            await PopupHelper.DisplayAlert(errorString, displayMessage, okString, null, false);
        }
    }
}
