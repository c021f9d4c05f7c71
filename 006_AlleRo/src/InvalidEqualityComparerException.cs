/*
 * Signals that no comparer could be built for a type; the German message asks for IObjectWithId or
 * a [PartOfKey] property.
 */
using System;

namespace AlleRo
{
    public class InvalidEqualityComparerException : System.Exception
    {
        public InvalidEqualityComparerException(Type type) : base($"Für den Typ: {type} konnte kein IEqualityComparer erstellt werden. Es muss entweder das Interface: \"{nameof(IObjectWithId)}\" implementiert werden, oder an mindestens einem Property der Klasse das Attribut: [PartOfKey] existieren")
        {
            
        }
    }
}
