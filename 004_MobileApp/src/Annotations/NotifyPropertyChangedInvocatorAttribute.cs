using System;

namespace MobileApp.Annotations
{
    /// <summary>
    /// Marks the method that raises PropertyChanged (a hint for code analysis only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
