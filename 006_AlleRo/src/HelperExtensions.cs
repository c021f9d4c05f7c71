using System;

namespace AlleRo
{
    /// <summary>
    ///     Enthält Hilfsmethoden, welche die Verwendung von ADND wesentlich erleichtern.
    /// </summary>
    public static class HelperExtensions
    {
        /// <summary>
        ///     Vergleicht zwei Daten, so dass leichte Abweichungen wegignoriert werden.
        /// </summary>
        /// <param name="obj1">Das erste Datum.</param>
        /// <param name="obj2">Das zweite Datum.</param>
        /// <returns>
        ///     True, sollten beide Daten als gleich gelten.
        /// </returns>
        public static bool DateEquals(this DateTime? obj1, DateTime? obj2)
        {
            // Two values are compared with the 0.4-second tolerance below.
            if (obj1.HasValue && obj2.HasValue)
            {
                return DateEquals(obj1.Value, obj2.Value);
            }
            // If exactly one side is null, the result is false; if both are null, it is true.
            if (obj1 != obj2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Vergleicht zwei Daten, so dass leichte Abweichungen wegignoriert werden.
        /// </summary>
        /// <param name="obj1">Das erste Datum.</param>
        /// <param name="obj2">Das zweite Datum.</param>
        /// <returns>
        ///     True, sollten beide Daten als gleich gelten.
        /// </returns>
        public static bool DateEquals(this DateTime obj1, DateTime? obj2)
        {
            // A non-null date never equals null.
            if (!obj2.HasValue)
            {
                return false;
            }

            return DateEquals(obj1, obj2.Value);
        }

        /// <summary>
        ///     Vergleicht zwei Daten, so dass leichte Abweichungen wegignoriert werden.
        /// </summary>
        /// <param name="obj1">Das erste Datum.</param>
        /// <param name="obj2">Das zweite Datum.</param>
        /// <returns>
        ///     True, sollten beide Daten als gleich gelten.
        /// </returns>
        public static bool DateEquals(this DateTime obj1, DateTime obj2)
        {
            // Both sides are brought to UTC before subtracting, so that values of different kinds
            // can be compared.
            if (obj1.Kind == DateTimeKind.Local)
            {
                obj1 = obj1.ToUniversalTime();
            }

            if (obj2.Kind == DateTimeKind.Local)
            {
                obj2 = obj2.ToUniversalTime();
            }

            // ToUniversalTime treats an Unspecified value as local time.
            if (obj1.Kind == DateTimeKind.Unspecified)
            {
                obj1 = obj1.ToUniversalTime();
            }

            if (obj2.Kind == DateTimeKind.Unspecified)
            {
                obj2 = obj2.ToUniversalTime();
            }

            // The tolerance is 0.4 seconds, e.g. a 300 ms difference counts as equal and 500 ms
            // does not.
            if (Math.Abs((obj1 - obj2).TotalSeconds) > 0.4)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Konvertiert das aktuell eingestellte Datum in die lokale Zeit, ignoriert jedoch
        ///     DateTime.MinValue.
        ///     Wandelt man DateTime.MinValue um, so entspricht dies dann deinem Wert > DateTime.Now.
        /// </summary>
        public static DateTime ToLocalTimeIgnoreMinValue(this DateTime date)
        {

            // MinValue is returned unchanged, because converting it would shift it by the local
            // offset.
            if (date == DateTime.MinValue)
            {
                return DateTime.MinValue;
            }
            else
            {
                return date.ToLocalTime();
            }
        }


        /// <summary>
        ///     Überprüft die DateTimeKind des Objektes, zusammen mit ggf. auftretenden Sonderfällen
        ///     und korrigiert diese korrekt in das zugehörige Element.
        /// </summary>
        /// <param name="date">Das zu prüfende Datum.</param>
        /// <returns>Das geprüfte Datum mit einer aktualisierten DateTimeKind.</returns>
        public static DateTime CorrectDateTimeKind(this DateTime date)
        {
            if (date.Kind == DateTimeKind.Unspecified)
            {
                // Unspecified is assumed to be UTC already, so only the kind changes and the ticks
                // do not; only Local values are converted.
                date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
            }

            if (date.Kind == DateTimeKind.Local)
            {
                date = date.ToUniversalTime();
            }

            return date;
        }

        /// <summary>
        ///     Überprüft die DateTimeKind des Objektes, zusammen mit ggf. auftretenden Sonderfällen
        ///     und korrigiert diese korrekt in das zugehörige Element.
        /// </summary>
        /// <param name="date">Das zu prüfende Datum.</param>
        /// <returns>Das geprüfte Datum mit einer aktualisierten DateTimeKind.</returns>
        public static DateTime? CorrectDateTimeKind(this DateTime? date)
        {
            if (!date.HasValue)
            {
                return null;
            }
            return date.Value.CorrectDateTimeKind();
        }
        


        /// <summary>
        ///     Überprüft die DateTimeKind des Objektes, zusammen mit ggf. auftretenden Sonderfällen
        ///     und korrigiert diese korrekt in das zugehörige Element.
        /// </summary>
        /// <param name="date">Das zu prüfende Datum.</param>
        /// <returns>Das geprüfte Datum mit einer aktualisierten DateTimeKind.</returns>
        public static DateTime CorrectDateTimeKindLocal(this DateTime date)
        {
            if (date.Kind == DateTimeKind.Unspecified)
            {
                // Mirror of CorrectDateTimeKind: Unspecified is assumed to be local time, and only
                // Utc values are converted.
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            }

            if (date.Kind == DateTimeKind.Utc)
            {
                date = date.ToLocalTime();
            }

            return date;
        }

        /// <summary>
        ///     Überprüft die DateTimeKind des Objektes, zusammen mit ggf. auftretenden Sonderfällen
        ///     und korrigiert diese korrekt in das zugehörige Element.
        /// </summary>
        /// <param name="date">Das zu prüfende Datum.</param>
        /// <returns>Das geprüfte Datum mit einer aktualisierten DateTimeKind.</returns>
        public static DateTime? CorrectDateTimeKindLocal(this DateTime? date)
        {
            if (date == null)
            {
                return null;
            }
            return date.Value.CorrectDateTimeKindLocal();
        }


    }
}
