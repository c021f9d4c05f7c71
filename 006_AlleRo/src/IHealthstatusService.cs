/*
 * Defines message severity levels and a service that checks server status and exposes a
 * connection-status event.
 */
using System;

namespace AlleRo
{
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    public interface IHealthStatusService
    {
        event EventHandler<HealthstatusEventArgs> ConnectionStatus;
        void CheckServerStatus(string notUsed = null, string notUsed2 = null);
    }

}
