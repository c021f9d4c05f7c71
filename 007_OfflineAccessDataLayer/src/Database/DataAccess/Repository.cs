using AppUtils.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using OfflineAccessDataLayer.Database.Context;
using OfflineAccessDataLayer.Database.ContextExtension;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Transactions;
using Z.EntityFramework.Plus;

namespace OfflineAccessDataLayer.Database.DataAccess {
    /// <summary>
    /// Holds one long-lived context for queries, transactions and raw SQL, while Add, Update and
    /// related writes each open a short-lived context through NewContext and dispose it after
    /// SaveChanges.
    /// </summary>
    public class Repository : IRepository, IDisposable {
        private readonly DbContext _currentContext;
        private readonly int _batchSize;
        private readonly IGenericContextProvider _genericContextProvider;
        private readonly IsolationLevel _transactionIsolationLevel;
        private IDbContextTransaction _transaction;

        public IGenericContextProvider ContextProvider {
            get { return _genericContextProvider; }
        }

        public SyncSettings Sync { get; } = new SyncSettings();

        public Repository(IGenericContextProvider genericContextProvider, IsolationLevel transactionIsolationLevel, int batchSize = 0) {
            _transactionIsolationLevel = transactionIsolationLevel;
            _batchSize = batchSize;
            _genericContextProvider = genericContextProvider;
            _currentContext = NewContext();
        }

        public Repository(IGenericContextProvider genericContextProvider, int batchSize = 0) {
            _transactionIsolationLevel = IsolationLevel.ReadCommitted;
            _batchSize = batchSize;
            _genericContextProvider = genericContextProvider;
            _currentContext = NewContext();
        }

        /// <summary>
        /// With ThrowIfVersionDontMatch, a database that lacks migrations of the model is refused.
        /// </summary>
        public Repository(IGenericContextProvider genericContextProvider, VersionHandling versionHandling) : this(genericContextProvider) {
            if (versionHandling == VersionHandling.ThrowIfVersionDontMatch && _currentContext.Database.GetPendingMigrations().Any()) {
                throw new InvalidOperationException("Repository: the database version does not match the model.");
            }
        }

        /// <summary>
        /// Leaves the context and the provider null, so every member that uses them throws.
        /// </summary>
        public Repository() {
        }

        /// <summary>
        /// Liefert eine noch nicht ausgeführte Abfrage für die Entity t
        /// </summary>
        /// <typeparam name="T">Angefragter Entity-Typ</typeparam>
        public IQueryable<T> Query<T>() where T : class, IMtoEntity {
            // AsNoTracking means the returned entities are detached. Changes made to them must be
            // saved through Update or Add.
            return _currentContext.Set<T>().AsNoTracking();
        }

        /// <summary>
        /// Liefert eine noch nicht ausgeführte Abfrage für die Entity t mit den angegebenen Bedingungen
        /// </summary>
        /// <typeparam name="T">Angefragter Entity-Typ</typeparam>
        /// <param name="where">Where-Bedingungen</param>
        /// <param name="navigationProperties">Navigation Properties</param>
        public IQueryable<T> QueryWhere<T>(Expression<Func<T, bool>>? @where = null, NavigationProperties<T>? navigationProperties = null) where T : class, IMtoEntity {
            var query = Query<T>();

            if (navigationProperties != null) {
                var useIncludeFilter = navigationProperties.IncludeFilter;
                if (navigationProperties.PropertyIncludes != null) {
                    foreach (var navigationProperty in navigationProperties.PropertyIncludes) {
                        // IncludeFilter and Include are not mixed in one query. The IncludeFilter
                        // flag applies to every include in the list.
                        if (useIncludeFilter) {
                            query = query.IncludeFilter(navigationProperty);
                        } else {
                            query = query.Include(navigationProperty);
                        }
                    }
                }

                if (navigationProperties.ListIncludes != null) {
                    foreach (var navigationProperty in navigationProperties.ListIncludes) {
                        if (useIncludeFilter) {
                            query = query.IncludeFilter(navigationProperty);
                        } else {
                            query = query.Include(navigationProperty);
                        }
                    }
                }
            }

            if (where != null) {
                query = query.Where(where);
            }

            return query;
        }

        public bool Any<T>(Expression<Func<T, bool>>? where = null) where T : class, IMtoEntity {
            return QueryWhere(where).Any();
        }

        public List<T> Get<T>(Expression<Func<T, bool>>? where = null, NavigationProperties<T>? navigationProperties = null) where T : class, IMtoEntity {
            return QueryWhere(where, navigationProperties).ToList();
        }

        public List<T> GetFirst<T>(int first, Expression<Func<T, bool>>? where = null, NavigationProperties<T>? navigationProperties = null) where T : class, IMtoEntity {
            return QueryWhere(where, navigationProperties).Take(first).ToList();
        }

        public T GetSingleOrDefault<T>(Expression<Func<T, bool>>? where = null, NavigationProperties<T>? navigationProperties = null) where T : class, IMtoEntity {
            return QueryWhere(where, navigationProperties).SingleOrDefault();
        }

        public T GetFirstOrDefault<T>(Expression<Func<T, bool>>? where = null, NavigationProperties<T>? navigationProperties = null) where T : class, IMtoEntity {
            return QueryWhere(where, navigationProperties).FirstOrDefault();
        }

        public IList<T> GetPagedList<T>(Expression<Func<T, bool>> where, int skip, int take, string order, bool orderDesc,
            params Expression<Func<T, object>>[] navigationProperties)
            where T : class, IMtoEntity {
            var query = Query<T>();
            query = navigationProperties.Aggregate(query, (current, navigationProperty) => current.Include(navigationProperty));
            var entity = Expression.Parameter(typeof(T), "");
            // The order name must match a public property of T exactly. GetProperty returns null
            // for an unknown name, and the call below then fails with an exception.
            var navProperty = typeof(T).GetProperty(order);
            // The OrderBy or OrderByDescending call is built by hand so the sort key's real
            // property type is used. A Func<T, object> key would box value types, and the provider
            // may not translate that.
            query = query.Provider.CreateQuery<T>(
                    Expression.Call(
                        typeof(Queryable),
                        orderDesc ? "OrderByDescending" : "OrderBy",
                        new Type[] { typeof(T), navProperty.PropertyType },
                        query.Expression,
                        Expression.Lambda(
                            Expression.Property(entity, navProperty),
                            new[] { entity }
                        )
                    )
                );

            // The ordering is applied before Where, Skip and Take, so paging runs over the sorted
            // set. For example, skip 20 and take 10 returns rows 21 to 30 in that order.
            return query
                .Where(where)
                .Skip(skip)
                .Take(take)
                .ToList();
        }

        /// <summary>
        /// Basisfunktion zur Listen-Abfrage
        /// </summary>
        /// <typeparam name="T">Typ des Listenelements</typeparam>
        /// <param name="where">Where Queryanteil</param>
        /// <param name="navigationProperties">Liste der zu inkludierenden Navigations</param>
        /// <returns>die in der Datenbank gefundenen Entities</returns>
        public virtual IList<T> GetList<T>(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties) where T : class, IMtoEntity {
            return GetList(where, 0, navigationProperties);
        }

        public virtual IList<T> GetList<T>(Expression<Func<T, bool>> where, int count = 0, params Expression<Func<T, object>>[] navigationProperties) where T : class, IMtoEntity {
            var query = Query<T>();
            query = navigationProperties.Aggregate(query, (current, navigationProperty) => current.Include(navigationProperty));
            var querycollection = query.AsNoTracking()
                                        .Where(where);
            // A count of 0 means no limit. Any other value limits the result through Take.
            if (count != 0) {
                querycollection = querycollection.Take(count);
            }
            return querycollection.ToList();
        }

        /// <summary>
        /// Join für die Daten, die nicht in der DB stehen
        ///  - kann manchmal nicht mit LINQ to Entities gemacht werden, wenn die DB einen älteren LINQ to Entities Datenprovider benutzt (z. B. DB2)
        /// </summary>
        /// <typeparam name="S">das zu joinende Element in der DB</typeparam>
        /// <typeparam name="T">Liste von ANdzeige-Klassen in denen die PrimaryKeys für die DB-Klassen gespeichert sind</typeparam>
        /// <param name="items">die geliefiferte Liste an Modellen (Andzeigeklassen)</param>
        /// <param name="compareIdForLeft"> Kriterium in dem Model nach dem gejoint wird</param>
        /// <param name="compareIdForRight">Kriterium in der Datenbank nach dem gejoint wird</param>
        public IQueryable<S> GetQueryableForJoin<S, T>(IQueryable<T> items,
                Expression<Func<T, Guid>> compareIdForLeft,
                Expression<Func<S, Guid>> compareIdForRight)
                where S : class, IMtoEntity
                where T : class, IMtoEntity {
            if (compareIdForLeft == null || compareIdForRight == null) {
                throw new ArgumentException("Both Expressions have to be set");
            }
            IQueryable<S> collection = Query<S>();
            IQueryable<S> result = null;
            // The join stays in the database only when the items come from the provider whose type
            // name matches here. For any other provider, such as EF Core, the keys are loaded into
            // memory and turned into a Contains filter.
            if (items.Provider.GetType().ToString() == "System.Data.Entity.Internal.Linq.DbQueryProvider")
            {
                result = collection.Join(items, compareIdForRight, compareIdForLeft, (subitem, data) => subitem);
            } else {
                // The ToList call runs the items query now. A large key list becomes a large IN
                // clause.
                var parentIds = items.Select(compareIdForLeft).ToList();
                var expr = ExpressionHelper.Contains<S>(parentIds, compareIdForRight);
                result = collection.Where(expr);
            }
            return result;
        }

        /// <summary>
        /// BulkInsert realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der einzufügenden Items vom Typ T</param>
        public void BulkInsert<T>(List<T> items) where T : class, IMtoEntity {
            _currentContext.VelrivikBulkInsert(items);
        }

        /// <summary>
        /// BulkInsert realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="item">Item vom Typ T</param>
        public void BulkInsert<T>(T item) where T : class, IMtoEntity {
            _currentContext.VelrivikBulkInsert(new List<T>() { item });
        }

        /// <summary>
        /// BulkUpdate realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die aktualisiert werden sollen</param>
        /// <param name="includedProperties">Properties, die aktualisiert werden sollen</param>
        public void BulkUpdate<T>(List<T> items, NavigationProperties<T> includedProperties) {
            // Only PropertyIncludes is passed on. ListIncludes have no effect on a bulk update.
            var properties = includedProperties.PropertyIncludes.ToArray();
            _currentContext.VelrivikBulkUpdate(items, properties);
        }

        /// <summary>
        /// BulkDelete realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die gelöscht werden sollen</param>
        public void BulkDelete<T>(List<T> items) {
            _currentContext.VelrivikBulkDelete(items);
        }

        /// <summary>
        /// BulkUpdate realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die aktualisiert werden sollen</param>
        /// <param name="includedProperties">Properties, die aktualisiert werden sollen</param>
        public void BulkUpdate<T>(List<T> items, params Expression<Func<T, object>>[] includedProperties) where T : class, IMtoEntity {
            _currentContext.VelrivikBulkUpdate(items, includedProperties);
        }

        /// <summary>
        /// BulkUpdate realisiert über Bulk-Z-Extension
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="item">Item vom Typ T, die aktualisiert werden sollen</param>
        /// <param name="includedProperties">Properties, die aktualisiert werden sollen</param>
        public void BulkUpdate<T>(T item, params Expression<Func<T, object>>[] includedProperties) where T : class, IMtoEntity {
            var list = new List<T> { item };
            _currentContext.VelrivikBulkUpdate(list, includedProperties);
        }

        /// <summary>
        /// Speichert die übergebenen Objekte in der Datenbank 
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void Add<T>(params T[] items) where T : class, IMtoEntity {
            Add(null, items);
        }

        /// <summary>
        /// Aktualisiert die übergebenen Objekte in der Datenbank 
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die aktualisiert werden sollen</param>
        public void Update<T>(params T[] items) where T : class, IMtoEntity {
            Update(null, items);
        }

        /// <summary>
        /// Aktualisiert die übergebene Objekt in der Datenbank 
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die aktualisiert werden sollen</param>
        /// <param name="excludedProperties">Properties, die nicht aktualisiert werden sollen</param>
        public void Update<T>(List<T> items, NavigationProperties<T>? excludedProperties = null) where T : class, IMtoEntity {
            Update(null, items, excludedProperties);
        }

        /// <summary>
        /// Aktualisiert die übergebenen Objekte in der Datenbank im jeweiligen Zustand
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void UpdateByEntityState<T>(params T[] items) where T : class, IMtoEntity {
            UpdateByEntityState(null, items);
        }

        /// <summary>
        /// Speichert die übergebenen Items vom Typ T. Speichert außerdem Related Items von Relations.
        /// Wird insbesondere für Many-To-One Relations verwendet.
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="prepareItemsAction">Action wird am jeden Item ausgeführt durchgeführt, kann genutzt werden, um eigenschaften zu setzen</param>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void Add<T>(Action<DbContext> prepareItemsAction, params T[] items) where T : class, IMtoEntity {
            using (var context = NewContext()) {
                context.Set<T>().AddRange(items);
                if (prepareItemsAction != null) {
                    prepareItemsAction.Invoke(context);
                }
                context.SaveChanges();
            }
        }


        /// <summary>
        /// Speichert die übergebenen Items vom Typ T. Speichert außerdem Related Items von Relations.
        /// Wird insbesondere für Many-To-One Relations verwendet.
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="prepareItemsAction">Action wird am jeden Item ausgeführt durchgeführt, kann genutzt werden, um eigenschaften zu setzen</param>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void Update<T>(Action<DbContext> prepareItemsAction, params T[] items) where T : class, IMtoEntity {
            Update(prepareItemsAction, items.ToList());
        }

        /// <summary>
        /// Speichert die übergebenen Items vom Typ T. Speichert außerdem Related Items von Relations.
        /// Wird insbesondere für Many-To-One Relations verwendet.
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="prepareItemsAction">Action wird am jeden Item ausgeführt durchgeführt, kann genutzt werden, um eigenschaften zu setzen</param>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void Update<T>(Action<DbContext> prepareItemsAction, List<T> items, NavigationProperties<T>? excludedProperties = null) where T : class, IMtoEntity {
            using (var context = NewContext()) {
                context.Set<T>().UpdateRange(items);
                if (prepareItemsAction != null) {
                    prepareItemsAction.Invoke(context);
                }
                if (excludedProperties != null) {
                    // When excludedProperties is given, only PropertyIncludes is read.
                    // ListIncludes are ignored here.
                    foreach (var excludedProperty in excludedProperties.PropertyIncludes) {
                        foreach (var item in items) {
                            // This runs after prepareItemsAction, so the excluded properties stay
                            // unwritten even if the action marks them as modified.
                            context.Entry(item).Property(excludedProperty).IsModified = false;
                        }
                    }
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Speichert die übergebenen Items vom Typ T. Speichert außerdem Related Items von Relations.
        /// Wird insbesondere für Many-To-One Relations verwendet.
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="prepareItemsAction">Action wird am jeden Item ausgeführt durchgeführt, kann genutzt werden, um eigenschaften zu setzen</param>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void UpdateProperties<T>(Action<DbContext> prepareItemsAction, List<T> items, NavigationProperties<T> includedProperties) where T : class, IMtoEntity {
            using (var context = NewContext()) {
                context.Set<T>().UpdateRange(items);
                if (prepareItemsAction != null) {
                    prepareItemsAction.Invoke(context);
                }

                // Every property is first marked unchanged, so only the included properties below
                // are written. The order matters: doing it the other way round would clear the
                // included ones again.
                foreach (var item in items) {
                    foreach (var property in context.Entry(item).Properties) {
                        property.IsModified = false;
                    }
                }

                foreach (var includedProperty in includedProperties.PropertyIncludes) {
                    foreach (var item in items) {
                        context.Entry(item).Property(includedProperty).IsModified = true;
                    }
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Speichert die übergebenen Items vom Typ T im in dem Zustand, den ihr enittyState beschreibt. Speichert außerdem Related Items von Relations.
        /// Wird insbesondere für Many-To-One Relations verwendet.
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="prepareItemsAction">Action wird am jeden Item ausgeführt durchgeführt, kann genutzt werden, um eigenschaften zu setzen</param>
        /// <param name="items">Liste der Items vom Typ T, die gespeichert werden sollen</param>
        public void UpdateByEntityState<T>(Action<DbContext> prepareItemsAction, params T[] items) where T : class, IMtoEntity {
            using (var context = NewContext()) {
                // AddRange is used only to attach the whole object graph. Every tracked
                // IMtoEntity, including related ones, then gets the state its own EntityState
                // value asks for.
                context.Set<T>().AddRange(items);
                if (prepareItemsAction != null) {
                    prepareItemsAction.Invoke(context);
                }
                foreach (var entry in context.ChangeTracker.Entries<IMtoEntity>().ToList()) {
                    entry.State = GetEntityState(entry.Entity.EntityState);
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Aktualisiert die durch where spezifizierten Items vom Typ T direkt in der Datenbank
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="where">Bedingung, welche Items aktualisiert werden sollen</param>
        /// <param name="what">Ausdruck, der die neuen Werte beschreibt</param>
        /// <returns>Datenzeilen, die aktualisiert wurden</returns>
        public int UpdateWhere<T>(Expression<Func<T, bool>> where, Expression<Func<T, T>> what) where T : class, IMtoEntity {
            // Runs as one set-based UPDATE in the database, with no change tracking. Entities
            // already loaded are not refreshed.
            return Query<T>().Where(where).Update(what);
        }

        public void Destroy<T>(params T[] items) where T : class, IMtoEntity {
        }

        /// <summary>
        /// Löscht die durch where spezifizierten Items vom Typ T
        /// </summary>
        /// <typeparam name="T">Typ der DB-Klasse</typeparam>
        /// <param name="where">Abfrage, welche Items vom Typ T gelöscht werden sollen.</param>
        public int DestroyWhere<T>(Expression<Func<T, bool>>? where = null) where T : class, IMtoEntity {
            var query = Query<T>();
            if (where != null) {
                query = query.Where(where);
            }
            // A batch size of 0 means the library's default delete. Any other value is passed on
            // as the batch size.
            if (_batchSize == 0) {
                return query.Delete();
            } else {
                return query.Delete(x => { x.BatchSize = _batchSize; });
            }
        }

        public void AbstractUpdateProperties<T>(List<T> items, NavigationProperties<T> includedProperties) where T : class, IMtoEntity {
            using (var context = NewContext()) {
                context.UpdateRange(items);

                foreach (var item in items) {
                    foreach (var property in context.Entry(item).Properties) {
                        property.IsModified = false;
                    }
                }

                foreach (var includedProperty in includedProperties.PropertyIncludes) {
                    // The expression is turned into a property name, unlike UpdateProperties,
                    // which passes the expression to Property directly.
                    var propertyName = ExpressionHelper.GetPropertyNameFromExpression(includedProperty);
                    foreach (var item in items) {
                        context.Entry(item).Property(propertyName).IsModified = true;
                    }
                }
                context.SaveChanges();
            }
        }

        public void BeginTransaction() {
            // A transaction that is still open is disposed before the new one starts, so starting
            // twice without Commit or Rollback drops the first one's work.
            _transaction?.Dispose();
            _transaction = _currentContext.Database.BeginTransaction(
                (System.Data.IsolationLevel)Enum.Parse(typeof(System.Data.IsolationLevel), _transactionIsolationLevel.ToString()));
        }

        public void Commit() {
            // The check uses the context's CurrentTransaction and not _transaction, so a
            // transaction begun on the context directly can also be committed here. In that case
            // _transaction is null and the Dispose call below throws.
            if (_currentContext.Database.CurrentTransaction == null) {
                throw new Exception("Cannot Commit because there is currently no transaction. Call Begin Transaction first");
            }
            _currentContext.Database.CurrentTransaction.Commit();

            _transaction.Dispose();
            _transaction = null;
        }

        public void Rollback() {
            if (_currentContext.Database.CurrentTransaction == null) {
                throw new Exception("Cannot Rollback because there is currently no transaction. Call Begin Transaction first");
            }
            _currentContext.Database.CurrentTransaction.Rollback();
            _transaction.Dispose();
            _transaction = null;
        }

        public void Dispose() {
            _currentContext?.Dispose();
            _transaction?.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Generiert einen neuen DbContext für eine Operation.
        /// Wird verwendet, um das Problem, dass ein DbContext keine parallelen Operationen unterstützt, zu umgehen. 
        /// </summary>
        /// <returns>Neue Instanz eines Context</returns>
        private DbContext NewContext() {
            var context = _genericContextProvider.CreateGenericDatabaseContext(false);
            if (_transaction != null) {
                // A transaction begun on the long-lived context is shared here, so the short-lived
                // write contexts run inside it. A context created before BeginTransaction does not
                // join it, because the check happens only when the context is created.
                context.Database.UseTransaction(_transaction.GetDbTransaction());
            }
            return context;
        }

        private static EntityState GetEntityState(MtoEntityState entityState) {
            switch (entityState) {
                case MtoEntityState.Unchanged:
                    return EntityState.Unchanged;
                case MtoEntityState.Added:
                    return EntityState.Added;
                case MtoEntityState.Modified:
                    return EntityState.Modified;
                case MtoEntityState.Deleted:
                    return EntityState.Deleted;
                case MtoEntityState.Detatched:
                    return EntityState.Detached;
                default:
                    // Any MtoEntityState without a mapping here stops the whole save before
                    // SaveChanges is called.
                    throw new NotImplementedException("Repo.GetEntityState - Cannot map MtoEntityState: " + entityState.ToString());
            }
        }

        /// <summary>
        /// Deletes the database file even when recreateDatabase is false, so this also serves as a
        /// plain wipe.
        /// </summary>
        public void PrepareEmptyDatabase(bool recreateDatabase = true) {
            using (var context = NewContext()) {
                // The file cannot be deleted and made anew while this repository's shared connection holds it open.
                context.Database.CloseConnection();
                context.Database.GetDbConnection().Close();
                // EnsureCreated builds the schema from the model, not from migrations.
                context.Database.EnsureDeleted();
                if (recreateDatabase) {
                    context.Database.EnsureCreated();
                }
            }
        }

        public JsonStringQueryResult ExecuteQueryToString(string query) {
            return _currentContext.ExecuteQueryToJsonString(query);
        }

        public async Task<ListQueryResult> ExecuteQueryToList(string query) {
            return await _currentContext.ExecuteQueryToList(query);
        }

        /// <summary>
        /// The new repository has its own context and shares no transaction with this one.
        /// </summary>
        public Repository WithNewContext() {
            return new Repository(_genericContextProvider, _transactionIsolationLevel, _batchSize);
        }

        public int Count<T>(Expression<Func<T, bool>>? where = null) where T : class, IMtoEntity {
            return QueryWhere(where).Count();
        }
    }
}
