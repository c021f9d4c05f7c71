using System;
using System.Collections.Concurrent;

namespace AlleRo
{
    /// <summary>
    /// Bietet eine Möglichkeit abhängig von eienr Zeichenkete eine neue lock Structure zu erzeugen.
    /// </summary>
    public class NamedLocker
    {
        private readonly ConcurrentDictionary<string, object> _lockDict = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Gibt ein bereits existierendes lock-Objekt bzw ein neues objekt zurück.
        /// </summary>
        public object GetLock(string name)
        {
            // The same name always returns the same lock object, until RemoveLock removes it.
            return _lockDict.GetOrAdd(name, s => new object());
        }

        /// <summary>
        /// Gibt ein bereits existierendes lock-Objekt bzw ein neues objekt zurück.
        /// </summary>
        /// <typeparam name="TResult">Der Rückgabetyp des Funktion.</typeparam>
        /// <param name="name">Der Name des lock-Objekts.</param>
        /// <param name="func">Die auszuführende Methode.</param>
        /// <returns>Das Ergebnis dieser ausgeführten Methode.</returns>
        public TResult RunWithLock<TResult>(string name, Func<TResult> func)
        {
            lock (_lockDict.GetOrAdd(name, s => new object()))
            {
                return func.Invoke();
            }
        }

        /// <summary>
        /// Gibt ein bereits existierendes lock-Objekt bzw ein neues objekt zurück.
        /// </summary>
        /// <param name="name">Der Name des lock-Objekts.</param>
        /// <param name="body">Die auszuführende Methode.</param>
        public void RunWithLock(string name, Action body)
        {
            lock (_lockDict.GetOrAdd(name, s => new object()))
            {
                body.Invoke();
            }
        }

        /// <summary>
        /// Entfernt ein lock-objekt aus dem Speicher.
        /// </summary>
        /// <param name="name">Der Name des lock-Objekts.</param>
        public void RemoveLock(string name)
        {
            // After removal, the next GetLock call for this name creates a new object, so it no
            // longer excludes callers that still hold the old one.
            _lockDict.TryRemove(name, out var _);
        }

    }
}
