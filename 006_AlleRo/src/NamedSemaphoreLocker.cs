using System.Collections.Concurrent;

namespace AlleRo
{
    /// <summary>
    /// Bietet eine Möglichkeit abhängig von einer Zeichenkette eine neue lock Structure zu erzeugen.
    /// </summary>
    public class NamedSemaphoreLocker
    {
        private readonly ConcurrentDictionary<string, SemaphoreLocker> _lockDict = new ConcurrentDictionary<string, SemaphoreLocker>();

        /// <summary>
        /// Gibt ein bereits existierendes lock-Objekt bzw ein neues objekt zurück.
        /// </summary>
        public SemaphoreLocker GetLock(string name)
        {
            // Returns one SemaphoreLocker per name, created on first request.
            return _lockDict.GetOrAdd(name, s => new SemaphoreLocker());
        }
    }
}
