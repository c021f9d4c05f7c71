/*
 * Builds the suggestion text for one sync error. Its Recommendation is parsed as a
 * VelrivikApiExceptionCode and looked up in the solution resources through ExceptionHelper; when
 * that gives blank text, a translated no-suggestion template is filled with the error message. A
 * Recommendation that does not parse shows the raw error message, and any value that is not a
 * SyncError gives an empty string.
 */
using System;
using System.Globalization;
using MobileApp.Resources;
using MobileApp.Utils.Extensions;
using OfflineAccessDataLayer.Sync;
using VelrivikApi;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Resolves the suggestion of a SyncError
    /// </summary>
    public class GetSingleSyncErrorSuggestionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resolvedSyncError = string.Empty;

            if (value is SyncError syncError)
            {
                // Enum.TryParse also accepts numeric strings, including values that have no named
                // member.
                if (Enum.TryParse(syncError.Recommendation, out VelrivikApiExceptionCode exceptionCode))
                {
                    resolvedSyncError = Utils.Exception.ExceptionHelper.GetExceptionSuggestionTextByExceptionCode(exceptionCode);

                    if (string.IsNullOrWhiteSpace(resolvedSyncError))
                    {
                        resolvedSyncError = string.Format(TranslateExtension.Instant("SyncErrorResolver.NoSuggestionForErrorCode"), syncError.ErrorMessage);
                    }
                }
                else
                {
                    resolvedSyncError = syncError.ErrorMessage;
                }
            }

            return resolvedSyncError;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
