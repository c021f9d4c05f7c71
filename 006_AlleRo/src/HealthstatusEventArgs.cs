using System;

namespace AlleRo
{
    /// <summary>
    ///     EventArgs, welche Änderungen zum Healthstatus mittteilen.
    /// </summary>
    public class HealthstatusEventArgs : EventArgs
    {
        /// <summary>
        ///     Ein Objekt, welches sich mit der Echtzeit-Prüfung beschäftigt.
        /// </summary>
        public IHealthStatusService HealthStatusChecker { get; }

        /// <summary>
        ///     Legt fest, ob der Server, bei welchem sich angemeldet wurde, online ist
        /// </summary>
        public bool IsServerOnline { get; }
        
        /// <summary>
        ///     Erstellt eine neue Instanz der Klasse <see cref="HealthstatusEventArgs"/>.
        /// </summary>
        public HealthstatusEventArgs(IHealthStatusService healthStatusChecker, bool isServerOnline)
        {
            // Carries both the checking service and the online flag to the handlers.
            HealthStatusChecker = healthStatusChecker;
            IsServerOnline = isServerOnline;
        }
    }
}
