/*
 * Turns exceptions and exception codes into user-facing text from the exception resources.
 * GetExceptionText dispatches on the exception type: API and Mto codes are translated by name with
 * a fallback naming the code, plausibility exceptions join a main text with a dashed list of field
 * problems, and other exceptions use their Message. The code lookups also serve the sync-error
 * converters, and the named-object methods put a type-and-name label in front of that text.
 */
using MobileApp.Resources;
using AlleRo;
using VelrivikApi;
using System;
using System.Text;
using AppUtils.Exceptions;

namespace MobileApp.Utils.Exception
{
    public static class ExceptionHelper
    {
        public static string GetExceptionText(System.Exception exception)
        {
            // A null exception is rejected here, so callers must filter it first, as the
            // notification helper does.
            if (exception == null)
            {
                throw new ArgumentNullException("exception", "ExceptionHelper.GetExceptionText: The exception must not be null!");
            }

            // The type tests run in this order, so an exception matching more than one type is
            // rendered by the first matching branch.
            if (exception is VelrivikApiException velrivikApiException)
            {
                return ExceptionResource.ResourceManager.GetString(
                    velrivikApiException.ExceptionCode.ToString()) ?? string.Format("ExceptionCode '{0}' not found:\n{1}",
                        velrivikApiException.ExceptionCode, velrivikApiException.Message); // Default translation
            }

            if (exception is MtoExceptionPlausibility mtoExceptionPlausibility)
            {
                // The remaining-categories code is formatted with the field value; any other code
                // is looked up by name and may be null, which the later branches handle.
                string mainExceptionCodeText = mtoExceptionPlausibility.ExceptionCode == VelrivikApiExceptionCode.PolicyRemainingCategoriesRequired ?
                    string.Format(ExceptionResource.PolicyRemainingCategoriesRequired, mtoExceptionPlausibility.PlausibilityFieldValue) : ExceptionResource
                .ResourceManager.GetString(mtoExceptionPlausibility.ExceptionCode.ToString());

                // Handle plausibility fields
                if (mtoExceptionPlausibility.PlausibilityFields != null && mtoExceptionPlausibility.PlausibilityFields.Count > 0)
                {
                    string plausibilityFieldsString = string.Empty;
                    // Each item adds a newline and a dash followed by its translated text,
                    // prefixed by the field label and quoted object name when one is set; without
                    // a translation it uses PlausibilityInfo, and with neither the item is
                    // skipped.
                    foreach (MtoExceptionPlausibilityItem plausibilityItem in mtoExceptionPlausibility.PlausibilityFields)
                    {
                        string plausibilityItemString = ExceptionResource.ResourceManager.GetString(plausibilityItem.PlausibilityCode.ToString());
                        if (!string.IsNullOrEmpty(plausibilityItemString))
                        {
                            if (string.IsNullOrWhiteSpace(plausibilityItem.PlausibilityObjectName))
                            {
                                plausibilityFieldsString += System.Environment.NewLine + "- " + plausibilityItemString;
                            }
                            else
                            {
                                plausibilityFieldsString += System.Environment.NewLine + "- " + ExceptionResource.PlausibilityField + " '" + plausibilityItem.PlausibilityObjectName + "' " + plausibilityItemString;
                            }
                        }
                        else if (!string.IsNullOrEmpty(plausibilityItem.PlausibilityInfo))
                        {
                            plausibilityFieldsString += System.Environment.NewLine + "- " + plausibilityItem.PlausibilityInfo;
                        }
                    }

                    // Unspecified drops the main text and shows only the fields heading above the
                    // list.
                    if (mtoExceptionPlausibility.ExceptionCode == VelrivikApiExceptionCode.Unspecified)
                    {
                        return ExceptionResource.PlausibilityFields + "\n" + plausibilityFieldsString;
                    }

                    if (!string.IsNullOrEmpty(mainExceptionCodeText))
                    {
                        return mainExceptionCodeText + " " + plausibilityFieldsString;
                    }

                    // Without a main translation, the raw code name stands in, followed by the
                    // heading and the list.
                    return string.Format("ExceptionCode '{0}' {1} {2}",
                    mtoExceptionPlausibility.ExceptionCode, ExceptionResource.PlausibilityFields, plausibilityFieldsString);
                }


                // With no field items and no main translation, a diagnostic naming the code, field
                // and message is returned.
                if (string.IsNullOrEmpty(mainExceptionCodeText))
                {
                    return string.Format("ExceptionCode '{0}' not found:\nMtoExceptionPlausibility {1} '{2}'\n{3}",
                    mtoExceptionPlausibility.ExceptionCode, ExceptionResource.PlausibilityField,
                    mtoExceptionPlausibility.PlausibilityField,
                    mtoExceptionPlausibility.Message);
                }

                // The field value wins over the field name: main text T with value 42 gives T
                // '42', while only a field name F gives F: T.
                if (mtoExceptionPlausibility.PlausibilityFieldValue != null)
                {
                    return mainExceptionCodeText + " '" + mtoExceptionPlausibility.PlausibilityFieldValue + "'";
                }
                if (mtoExceptionPlausibility.PlausibilityField != null)
                {
                    return mtoExceptionPlausibility.PlausibilityField + ": " + mainExceptionCodeText;
                }
                return mainExceptionCodeText;
            }

            if (exception is MtoException mtoException)
            {
                return ExceptionResource.ResourceManager.GetString(
                    mtoException.ExceptionCode.ToString())
                       ?? string.Format("ExceptionCode '{0}' not found:\n{1}", mtoException.ExceptionCode,
                           mtoException.Message); // Default translation
            }

            return exception.Message;
        }

        /// <summary>
        /// Never returns null: an unknown code gives ExceptionCode 'X' not found, which the title
        /// converter then shows unchanged.
        /// </summary>
        public static string GetExceptionTextByExceptionCode(VelrivikApiExceptionCode exceptionCode)
        {
            return ExceptionResource.ResourceManager.GetString(exceptionCode.ToString()) ??
                   string.Format("ExceptionCode '{0}' not found", exceptionCode); // Default translation
        }

        /// <summary>
        /// A null result makes the suggestion converter fall back to its no-suggestion template.
        /// </summary>
        public static string GetExceptionSuggestionTextByExceptionCode(VelrivikApiExceptionCode exceptionCode)
        {
            return ExceptionSolutionResource.ResourceManager.GetString(exceptionCode.ToString()); // might return null
        }

        /// <summary>
        /// Gives TypeName: "Name", so type Contract with name A-1 becomes Contract: "A-1".
        /// </summary>
        public static string GetStringForNamedObject(INamedObject namedObject)
        {
            return namedObject.DataTypeName() + ": \"" + namedObject.ExtendedDataName() + "\"";
        }

        public static string GetErrorStringForNamedObjectWithException(INamedObject namedObject, System.Exception ex)
        {
            string exStr = GetExceptionText(ex);

            string message = GetStringForNamedObject(namedObject);
            // Blank exception text leaves just the object label, with no trailing colon.
            if (!string.IsNullOrWhiteSpace(exStr))
            {
                message += ": " + exStr;
            }

            return message;
        }

        public static string GetExtendedErrorStringForNamedObjectWithException(INamedObject namedObject, System.Exception ex)
        {
            string message = string.Format("{0}\nException:\n{1}",
                GetStringForNamedObject(namedObject),
                ex.ToString()
                );

            // Appends the inner exception's full text under its own heading after the outer
            // exception.
            if (ex.InnerException != null)
            {
                message += string.Format("\nInner Exception:\n{0}", ex.InnerException.ToString());
            }

            return message;
        }
    }
}
