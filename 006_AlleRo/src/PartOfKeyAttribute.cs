using System;

namespace AlleRo
{
    /// <summary>
    /// Marks a property or field as part of the key that
    /// <see cref="FunctionEqualityComparerFactory.CreateByAttributes{T}" /> compares and hashes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PartOfKeyAttribute : Attribute
    {
    }
}
