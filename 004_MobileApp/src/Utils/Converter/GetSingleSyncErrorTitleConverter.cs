/*
 * Builds a one-line title for a sync error in the form DataName: error text. The ErrorMessage is
 * parsed as a VelrivikApiExceptionCode and translated through ExceptionHelper; a message that does
 * not parse, or whose translation is blank, is shown as is. A blank DataName is replaced by a
 * translated unknown-name label, and a non-SyncError value gives null.
 */
using MobileApp.Utils.Extensions;
using VelrivikApi;
using System;
using System.Globalization;
using Xamarin.Forms;
using OfflineAccessDataLayer.Sync;

namespace MobileApp.Utils.Converter
{
    /// <summary>
    /// Resolves ErrorCode and ErrorNames of a SyncError => ErrorName: Error
    /// </summary>
    public class GetSingleSyncErrorTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SyncError syncError)
            {
                string resolvedVelrivikApiExceptionCode = string.Empty;
                string dataName = syncError.DataName;

                if (Enum.TryParse(syncError.ErrorMessage, out VelrivikApiExceptionCode exceptionCode))
                {
                    resolvedVelrivikApiExceptionCode = Utils.Exception.ExceptionHelper.GetExceptionTextByExceptionCode(exceptionCode);
                }

                // The code lookup itself never returns null, so this catches a failed parse or a
                // blank resource; DataName Order with the unparsable message Timeout gives Order:
                // Timeout.
                if (string.IsNullOrWhiteSpace(resolvedVelrivikApiExceptionCode))
                {
                    resolvedVelrivikApiExceptionCode = syncError.ErrorMessage;
                }

                if (string.IsNullOrWhiteSpace(dataName))
                {
                    dataName = TranslateExtension.Instant("SyncErrorResolver.UnknownName");
                }

                return $"{dataName}: {resolvedVelrivikApiExceptionCode}";
            }

            return null; // ignore invalid bindings
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
