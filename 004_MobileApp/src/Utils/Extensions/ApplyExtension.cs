using System;

namespace MobileApp.Utils.Extensions
{
    public static class ApplyExtension
    {
        /// <summary>
        /// Runs the action on the object and returns the object, for use inside initializers.
        /// </summary>
        public static T Apply<T>(this T target, Action<T> action)
        {
            action(target);
            return target;
        }
    }
}
