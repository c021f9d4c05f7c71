/*
 * Turns an AdClass value's name into text, with underscores replaced by hyphens.
 */
using System;

namespace AlleRo
{
    public static class AdClassExtension
    {
        public static string ToClassString(this AdClass adClass)
        {
            return adClass.ToString().Replace("_", "-");
        }
    }
}
