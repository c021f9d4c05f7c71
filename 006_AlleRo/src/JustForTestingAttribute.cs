using System;

namespace AlleRo
{
    /// <summary>
    /// Dieses Attribut kann auf Methoden verwendet werden, welche nur 
    /// im Testsystem verwendet werden dürfen.
    /// Sollten diese Funktionen im Enduser-Code vorkommen ist dies 
    /// definitiv ein Programmierfehler
    /// </summary>
    public class JustForTestingAttribute : Attribute
    {
    }
}
