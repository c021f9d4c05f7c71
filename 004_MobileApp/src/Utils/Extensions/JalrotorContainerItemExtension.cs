/*
 * Converts between the typed fields of a container item and a single string form. GetValueAsString
 * reads the field that matches the item type, translating booleans and decrypting protected types
 * through the current session. SetValueAsString parses a string into the matching field and clears
 * Value when a typed field takes the data. When parsing fails, SetValueAsString changes the item
 * type to String, so a later GetValueAsString returns the raw text from Value.
 */
using MobileApp.View;
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using MobileApp.Session;
using MobileApp.Utils.Exception;

namespace MobileApp.Utils.Extensions
{
    public static class JalrotorContainerItemExtension
    {
        /// <summary>
        /// Gibt den Wert des ContainerItems als String zurück
        /// </summary>
        /// <param name="containerItem">Container, dessen Wert zurückgegeben werden soll. Das ggf. verschlüsselte Item wird entschlüsselt.</param>
        /// <returns>Wert des Containers. Im Fehlerfall null</returns>
        public static string GetValueAsString(this MtoContainerItem containerItem , string reason = "" )
        {
            // Titles carry no value here, so they return null before the switch; types not listed
            // below reach the default and throw.
            if (containerItem == null || containerItem.ContainerItemType == MtoContainerItemType.Title)
                return null;

            switch (containerItem.ContainerItemType)
            {
                // These types keep their text in Value as is.
                case MtoContainerItemType.String:
                case MtoContainerItemType.Memo:
                case MtoContainerItemType.Email:
                case MtoContainerItemType.Catalog:
                case MtoContainerItemType.Html:
                case MtoContainerItemType.Uri:
                case MtoContainerItemType.PasswordWithComments:
                case MtoContainerItemType.SupportContact:
                case MtoContainerItemType.Otp:
                case MtoContainerItemType.OTPSecret:
                case MtoContainerItemType.OtpSecretWithPassword:
                    //wird untersetzt
                    return containerItem.Value;


                case MtoContainerItemType.Date:
                    // Formatted with the current culture's short date pattern; a missing date
                    // gives null.
                    return containerItem.ValueDate?.ToShortDateString();
                case MtoContainerItemType.Bool:
                    // A missing bool counts as false, so it shows the "No" translation.
                    return TranslateExtension.Instant(containerItem.ValueBool.GetValueOrDefault() ? "Global.Yes" : "Global.No");
                case MtoContainerItemType.Password:
                case MtoContainerItemType.OTP:
                case MtoContainerItemType.EncryptedString:
                case MtoContainerItemType.EncryptedComment:
                case MtoContainerItemType.Shortid:
                    try
                    {
                        // Protected types are decrypted through the current session's container
                        // operations, which receive the reason and a true flag.
                        return AppSession.GetCurrentSession().DataAccess.Operations.ContainerOperations.DecryptContainerItem(containerItem, reason, true);
                    }
                    catch (System.Exception ex)
                    {
                        // On failure the user sees the error and the caller gets null, the same
                        // result as for an item without a value.
                        ExceptionNotificationHelper.ShowMessage(ex);
                        return null;
                    }

                case MtoContainerItemType.Int:
                    return containerItem.ValueInt?.ToString();
                case MtoContainerItemType.Decimal:
                    return containerItem.ValueDecimal?.ToString();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
		
		/// <summary>
		/// Setzt den Wert des Containers, die eingegebenen Daten werden in die entsprechende Eigenschaft korrekt eingefügt. 
		/// </summary>
		/// <remarks>Der Typ des ContainerItems muss im Vorfeld richtig gesetzt sein.</remarks>
		public static void SetValueAsString(this MtoContainerItem containerItem, string value)
        {
            // A null value leaves the item unchanged; an empty string is still processed.
            if (containerItem == null || value == null)
                return;

            switch (containerItem.ContainerItemType)
            {
                case MtoContainerItemType.Bool:

                    // Only "1", "wahr" or "true", in any letter case, give true; any other text,
                    // including an empty string, gives false.
                    containerItem.ValueBool = value == "1" || value.ToLower() == "wahr" || value.ToLower() == "true";
                    break;

                case MtoContainerItemType.Date:
                    // Blank input clears both the date and Value.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        containerItem.ValueDate = null;
                        containerItem.Value = null;
                    }
                    else
                    {
                        // Parsing uses the current culture's date formats, so the same text can
                        // succeed or fail depending on device settings.
                        if (DateTime.TryParse(value, out var date))
                        {
                            containerItem.ValueDate = date;
                            containerItem.Value = null;
                        }
                        else
                        {
                            // Text that is not a date turns the item into a String item holding
                            // the raw text, so no input is lost.
                            containerItem.ContainerItemType = MtoContainerItemType.String;
                            containerItem.Value = value;
                        }
                    }
                    break;

                case MtoContainerItemType.Int:
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        containerItem.ValueInt = null;
                        containerItem.Value = null;
                    }
                    else
                    {
                        // Int32.TryParse also fails on overflow, so "3000000000" turns the item
                        // into a String item with that text.
                        if (Int32.TryParse(value, out var i))
                        {
                            containerItem.ValueInt = i;
                            containerItem.Value = null;
                        }
                        else
                        {
                            containerItem.Value = value;
                            containerItem.ContainerItemType = MtoContainerItemType.String;
                        }
                    }
                    break;

                case MtoContainerItemType.Decimal:
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        containerItem.ValueDecimal = null;
                        containerItem.Value = null;
                    }
                    else
                    {
                        // Decimal parsing uses the current culture's separators, so whether "1,5"
                        // parses depends on device settings.
                        if (decimal.TryParse(value, out var i))
                        {
                            containerItem.ValueDecimal = i;
                            containerItem.Value = null;
                        }
                        else
                        {
                            containerItem.ContainerItemType = MtoContainerItemType.String;
                            containerItem.Value = value;
                        }
                    }
                    break;

                // Titles keep their text in Name, not Value.
                case MtoContainerItemType.Title:
                    containerItem.Name= value;
                    break;

                // All other types, including the protected ones, store the string in Value
                // unchanged.
                default:
                    containerItem.Value = value;

                    break;
            }
        }

    }
}
