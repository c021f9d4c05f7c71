using System;
using System.Linq;
using System.Text.RegularExpressions;
using AppUtils.Exceptions;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi;

namespace OfflineAccessDataLayer.Utils
{
    public static class ContainerItemValidator
    {
        /// <summary>
        /// Checks an item's value against its rules (mandatory, minimum and maximum length, allowed characters,
        /// regular expression); the rules of the base item, when given, replace the item's own. Returns the first
        /// rule broken, or null.
        /// </summary>
        public static MtoExceptionPlausibilityItem CheckContainerItem(MtoContainerItem item, MtoContainerItem baseItem)
        {
            var rules = baseItem ?? item;
            var value = item.Value;

            if (string.IsNullOrEmpty(value))
                return rules.Mandatory ? Error(item, MtoExceptionPlausibilityType.IsNull) : null;
            if (rules.MinLength > 0 && value.Length < rules.MinLength)
                return Error(item, MtoExceptionPlausibilityType.TooFewChars);
            if (rules.MaxLength > 0 && value.Length > rules.MaxLength)
                return Error(item, MtoExceptionPlausibilityType.TooMuchChars);
            if (!string.IsNullOrEmpty(rules.AllowedChars) && value.Any(c => rules.AllowedChars.IndexOf(c) < 0))
                return Error(item, MtoExceptionPlausibilityType.NotAllowedChars);
            if (!string.IsNullOrEmpty(rules.Regex) && !Regex.IsMatch(value, rules.Regex))
                return Error(item, MtoExceptionPlausibilityType.RegexNotMatch);
            return null;
        }

        private static MtoExceptionPlausibilityItem Error(MtoContainerItem item, MtoExceptionPlausibilityType type)
        {
            // The app shows the text of the code: a value too long has the code the store gives a too long item,
            // every other rule the code of its own name.
            return new MtoExceptionPlausibilityItem("CheckContainerItem: " + type,
                type == MtoExceptionPlausibilityType.TooMuchChars ? VelrivikApiExceptionCode.PLAUSI_CONTAINER_ITEM_TOO_LONG
                    : (VelrivikApiExceptionCode)Enum.Parse(typeof(VelrivikApiExceptionCode), type.ToString()))
            {
                PlausibilityObjectName = item.Name,
                PlausibilityType = type
            };
        }
    }
}
