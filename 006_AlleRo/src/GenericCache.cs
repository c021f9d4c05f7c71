using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace AlleRo
{
    /// <summary>
    ///     Ein einfacher Cache,welcher beliebige Objekte vorhalten kann.
    /// </summary>
    public class GenericCache : IGenericCache
    {
        /// <summary>
        /// Holds one HashSet per element type, so each type T has its own store keyed by typeof(T).
        /// </summary>
        private readonly Dictionary<Type, object> _caches;

        /// <summary>
        ///     Erstellt eine neue Instanz des <see cref="GenericCache" />.
        ///     Dieses Objekt sollte aufgrund von Race-Conditions immer als Lock verwendet werden.
        /// </summary>
        public GenericCache()
        {
            // Created empty; the per-type sets are only added on first access through
            // GetGenericHashset.
            _caches = new Dictionary<Type, object>();
            // Enabled has no setter, so it stays true for the lifetime of the instance.
            Enabled = true;
        }

        /// <summary>
        ///     Legt fest, ob der Cache gerade aktiv ist.
        /// </summary>
        public bool Enabled { get; }

        /// <summary>
        ///     Gibt einen generischen <see cref="HashSet{T}" /> zurück.
        ///     Wird das HashSet zum ersten Mal angefordert, so wird es auch Instanziiert.
        /// </summary>
        /// <typeparam name="T">Der Typ, welcher gehalten werden soll.</typeparam>
        /// <returns>Gibt eine neue oder bereits bestehende Instanz des <see cref="HashSet{T}" />.</returns>
        private HashSet<T> GetGenericHashset<T>()
        {
            var type = typeof(T);

            // Returns the existing set for T when there is one; otherwise a new set is created and
            // registered below.
            if (_caches.ContainsKey(type))
            {
                var item = _caches[type];
                if (item != null)
                {
                    return item as HashSet<T>;
                }
            }

            // The set uses the comparer from FunctionEqualityComparerFactory, so Contains, Remove
            // and Get match by that comparer and not necessarily by reference.
            var newItem = new HashSet<T>(FunctionEqualityComparerFactory.CreateByMostSuitable<T>());
            _caches.Add(type, newItem);
            return newItem;
        }

        /// <summary>
        ///     Aktualisiert ein Item im Cache.
        ///     Hat es bereits einen Wert abweichend vom Cache gegeben, so wird der alte Wert entfernt.
        /// </summary>
        /// <typeparam name="T">Der Typ des Objektes, welches aktualisiert werden soll.</typeparam>
        /// <param name="itemToUpdate">Das zu aktualisierende Item.</param>
        public void Update<T>(T itemToUpdate)
        {
            // Guid is rejected because Guid calls belong to the Remove<T>(Guid) and Get<T>(Guid)
            // overloads, which look up items by id.
            if (typeof(T) == typeof(Guid))
            {
                throw new ArgumentException("Guids können nicht in den Cache geschrieben werden.");
            }

            var cache = GetGenericHashset<T>();
            // HashSet.Add keeps the existing equal element, so the old one is removed first; this
            // makes the newly passed instance the one that is stored.
            if (cache.Contains(itemToUpdate))
            {
                cache.Remove(itemToUpdate);
            }

            cache.Add(itemToUpdate);
        }

        /// <summary>
        ///     Entfernt ein Item aus dem Cache.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu entfernenden Objektes.</typeparam>
        /// <param name="itemToRemove">Das zu entfernende Item.</param>
        public void Remove<T>(T itemToRemove)
        {
            // The same Guid guard as in Update; a Guid passed as T would otherwise be taken for an
            // item to remove.
            if (typeof(T) == typeof(Guid))
            {
                throw new ArgumentException("Guids können nicht aus dem Cache entfernt werden. " +
                                            "Evtl Programmierfehler? War Aufruf von Remove<T>(Guid) gemeint anstatt von Remove(Guid)");
            }

            var cache = GetGenericHashset<T>();
            if (cache.Contains(itemToRemove))
            {
                cache.Remove(itemToRemove);
            }
        }

        /// <summary>
        ///     Entfernt ein Item aus dem Cache über dessen ID.
        ///     Soll ein Item mit einer bestimmten Guid entfernt werden, hier dem <see cref="Remove{T}" />-Overload mit
        ///     Generischem Typ benutzen.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu entfernenden Objekts.</typeparam>
        /// <param name="id">Die ID des zu entfernenden Objekts.</param>
        public void Remove<T>(Guid id) where T : IObjectWithId
        {
            var instance = Activator.CreateInstance<T>();
            // Reads the compiler-generated backing field of an auto-property Id; if Id is not an
            // auto-property, the field is missing and nothing is removed.
            var field = typeof(T).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
            {
                return;
            }

            // The dummy only carries the id, so removal works only if the set's comparer matches
            // items by Id.
            field.SetValue(instance, id);
            Remove(instance);
        }

        /// <summary>
        ///     Entfernt alle Items aus dem Cache, welche die Abfragebedingung erfüllen.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu entfernenden Objekts.</typeparam>
        /// <param name="where">Der Filter, welcher die Items heraussucht.</param>
        public IList<T> RemoveWhere<T>(Expression<Func<T, bool>> @where)
        {
            var items = GetGenericHashset<T>();
            // The matches are copied to a list first, because removing from a HashSet while
            // enumerating it throws.
            var itemsToRemove = items.Where(@where.Compile()).ToList();
            foreach (var item in itemsToRemove)
            {
                items.Remove(item);
            }
            return itemsToRemove;
        }

        /// <summary>
        ///     Entferne alle Items des angegebenen Typen aus dem Cache
        /// </summary>
        /// <typeparam name="T">Der Typ des zu entfernenden Objekts.</typeparam>
        public void RemoveAll<T>()
        {
            var type = typeof(T);
            if (_caches.ContainsKey(type))
            {
                // Drops the whole set for T; the next access creates a new, empty one.
                _caches.Remove(type);
            }
        }

        /// <summary>
        ///     Gibt ein Item aus dem Cache aus, welches dem gegebenen Dummy entspricht.
        ///     Dabei wird der Rückgabe-Wert über die angegebene EqualityComparer bestimmt.
        ///     Null wird zurückgegeben, falls es keine Entsprechung gibt.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="dummyObject">Ein Dummy-Objekt, zum Vergleich.</param>
        /// <returns>Das im Cache zu findene Objekt.</returns>
        public T Get<T>(T dummyObject)
        {
            var genericHashset = GetGenericHashset<T>();
            if (genericHashset.Contains(dummyObject))
            {
                // The comparer finds the stored instance that equals the dummy, and that instance
                // is returned rather than the dummy itself.
                var dummyHash = genericHashset.Comparer.GetHashCode(dummyObject);
                return genericHashset.FirstOrDefault(x => genericHashset.Comparer.GetHashCode(x) == dummyHash &&
                                                          genericHashset.Comparer.Equals(x, dummyObject));
            }

            // Returns default(T), which is null for reference types, when nothing matches.
            return default;
        }

        /// <summary>
        ///     Gibt ein Item aus dem Cache aus, welches dem über die Guid angegebenen Element entspricht.
        ///     Null wird zurückgegeben, falls es keine Entsprechung gibt.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="id">Die ID des zu suchenden Elements.</param>
        /// <returns>Das im Cache zu findene Objekt.</returns>
        public T Get<T>(Guid id) where T : IObjectWithId
        {
            var instance = Activator.CreateInstance<T>();
            // Builds a dummy with the given id, as Remove<T>(Guid) does; returns default if T has
            // no Id backing field.
            var field = typeof(T).GetField("<Id>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
            {
                return default;
            }

            field.SetValue(instance, id);
            return Get(instance);
        }

        /// <summary>
        ///     Stellt fest, ob ein Objekt im Cache vorhanden ist.
        ///     Der Rückgabewert basiert auf der von T benutzten EqualityComparer bzw dem <see cref="object.Equals(object)" />.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="dummyObject">Das zu suchende Objekt.</param>
        /// <returns>True, sollte das Objekt bereits im Cache vorhanden sein.</returns>
        public bool Contains<T>(T dummyObject)
        {
            // Guid is rejected here for the same reason as in Update and Remove.
            if (typeof(T) == typeof(Guid))
            {
                throw new ArgumentException("Guids können nicht gecached werden. " +
                                            "Evtl Programmierfehler? War Aufruf von Contains<T>(Guid) gemeint anstatt von Contains(Guid)");
            }

            var cache = GetGenericHashset<T>();
            return cache.Contains(dummyObject);
        }

        /// <summary>
        ///     Stellt fest, ob ein Objekt mit einer bestimmten Guid im Cache vorhanden ist.
        /// </summary>
        /// <typeparam name="T">Der Typ des zu suchenden Objekts.</typeparam>
        /// <param name="id">Die ID, welche die zu suchende Person besitzt.</param>
        /// <returns>True, sollte ein Objekt mit der gegebenen ID sich bereits im Cache befinden.</returns>
        public bool Contains<T>(Guid id) where T : IObjectWithId
        {
            var cache = GetGenericHashset<T>();
            // Scans the whole set and compares Id directly, so the result does not depend on the
            // set's comparer.
            return cache.Any(x => x.Id == id);
        }
    }
}
