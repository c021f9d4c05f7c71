using System;

namespace MobileApp.Interfaces
{
    /// <summary>
    /// A view shown in a popup that raises ConfirmButtonEventHandler when it is confirmed or
    /// cancelled; Result holds the answer, WasCancelled tells a cancel apart.
    /// </summary>
    public interface IConfirmable<T>
    {
        event EventHandler ConfirmButtonEventHandler;

        T Result { get; }

        bool WasCancelled { get; }
    }
}
