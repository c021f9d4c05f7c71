/*
 * Translates enum values, and generic lists of enum values, into display text from the app
 * resources under keys of the form EnumTypeName.MemberName, and maps such text back to an enum
 * member. Convert returns any other value unchanged. ConvertBack compares the bound string with
 * the translation of each member of the target enum, in the order Enum.GetValues returns them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace MobileApp.Utils.Converter
{
    public class EnumToTranslatedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum realValue)
            {
                // Only the type's simple name is used, so enums with equal names in different
                // namespaces share keys; a missing key makes GetString return null, which the
                // binding then receives.
                string resourceKey = value.GetType().Name + "." + realValue;
                
                return Resources.AppResources.ResourceManager.GetString(resourceKey);// -> ContainerTypes.Container = "Container"
            }

            if (value is IList && value.GetType().IsGenericType)
            {
                // The first generic argument is taken as the element type, so a
                // List<ContainerTypes> yields a list of translated strings with a null entry for
                // each member lacking a resource.
                var enumType = value.GetType().GetGenericArguments()[0];
                if (enumType.IsSubclassOf(typeof(Enum)))
                {
                    string enumClass = enumType.Name;
                    
                    return (value as IList).Cast<Enum>()
                        .Select(x => x.ToString())
                        .Select(x => Resources.AppResources.ResourceManager.GetString(enumClass + "." + x))
                        .ToList();
                }

                return value;
            }
            
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Search for resource value in enum and return it
            // only use first enum language match
            string enumClass = targetType.Name;
            // targetType must be an enum type, because Enum.GetValues throws ArgumentException for
            // any other type.
            foreach (var enumValue in Enum.GetValues(targetType))
            {
                string resourceKey = enumClass + "." + enumValue;
                // This is a value comparison, so it matches any bound string equal to the one the
                // resource manager returned. The first enum value that
                // matches wins; otherwise the input is returned.
                if (Equals(Resources.AppResources.ResourceManager.GetString(resourceKey), value))
                {
                    return enumValue;
                }
            }

            return value;
        }
        
        /// <summary>
        /// Yields T for the type itself when it is IEnumerable&lt;T&gt;, then T for each
        /// IEnumerable&lt;T&gt; interface it implements; List&lt;int&gt; therefore yields int
        /// exactly once.
        /// </summary>
        private IEnumerable<Type> GetEnumerableTypes(Type type)
        {
            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                yield return type.GetGenericArguments()[0];
            }
        
            foreach (Type intType in type.GetInterfaces())
            {
                if (intType.IsGenericType && intType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    yield return intType.GetGenericArguments()[0];
                }
            }
        }
    }
}
