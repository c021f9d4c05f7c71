/*
 * Wraps a Repository for entities that implement both IMtoEntity and ISynchronizable, adding the
 * offline-sync bookkeeping to every write. Reads, counts, raw queries, transactions and disposal
 * go straight to the repository. Add, Update and Delete first set an MtoEntityState on each item
 * and then give the repository a callback that takes a DbContext, which is PrepareItems. That
 * callback reads the state to stamp the time and local-change flag, protect fields owned by the
 * server, and turn deletions into updates. BulkInsert skips the callback and stamps its items
 * directly with SetAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.Context;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using AppUtils.Extensions;
using RemoteConsoleClient;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.DataAccess
{
    public class DataRepository : IDisposable
    {


        /// <summary>
        /// Every public member delegates to this instance, and disposing the wrapper disposes it,
        /// so the wrapper owns its lifetime.
        /// </summary>
        private readonly Repository _repository;
        public DataRepository(Repository repository)
        {
            _repository = repository;
        }
        public IGenericContextProvider ContextProvider { get; }

        public IQueryable<T> Query<T>() where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.Query<T>();
        }

        public IQueryable<T> QueryWhere<T>(Expression<Func<T, bool>> where = null, NavigationProperties<T> navigationProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.QueryWhere<T>(where, navigationProperties);
        }

        public List<T> Get<T>(Expression<Func<T, bool>> where = null, NavigationProperties<T> navigationProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.Get<T>(where, navigationProperties);
        }

        public List<T> GetFirst<T>(int first, Expression<Func<T, bool>> where = null, NavigationProperties<T> navigationProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetFirst<T>(first, where, navigationProperties);
        }

        public T GetSingleOrDefault<T>(Expression<Func<T, bool>> where = null, NavigationProperties<T> navigationProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetSingleOrDefault<T>(where, navigationProperties);
        }

        /// <summary>
        /// Unlike the other reads, this one catches any exception, logs it, and returns null, so a
        /// caller cannot tell a failed query from a missing row.
        /// </summary>
        public T GetFirstOrDefault<T>(Expression<Func<T, bool>> where = null, NavigationProperties<T> navigationProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            try
            {
                // Logs the repository's ToString before every lookup, not only when the lookup
                // fails.
                RemoteConsole.Log("ExtensionLog: DataRepository Repository: " + _repository?.ToString());

                return _repository.GetFirstOrDefault<T>(where, navigationProperties);

            }
            catch (Exception ex)
            {
                RemoteConsole.Log(ex.Message);
                RemoteConsole.Log(ex.StackTrace);
                // Only one level of inner exception is logged; deeper causes are dropped.
                if (ex.InnerException != null)
                {
                    RemoteConsole.Log(ex.InnerException.Message);
                    RemoteConsole.Log(ex.InnerException.StackTrace);
                }
            }

            // Reached only after an exception was caught and logged; a successful lookup returns
            // from inside the try.
            return default(T);
        }

        public IList<T> GetPagedList<T>(Expression<Func<T, bool>> where, int skip, int take, string order, bool orderDesc, params Expression<Func<T, object>>[] navigationProperties) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetPagedList<T>(where, skip, take, order, orderDesc, navigationProperties);
        }

        public IList<T> GetList<T>(Expression<Func<T, bool>> where, params Expression<Func<T, object>>[] navigationProperties) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetList<T>(where, navigationProperties);
        }
        public IList<T> GetList<T>(Expression<Func<T, bool>> where, int count = 0, params Expression<Func<T, object>>[] navigationProperties) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetList<T>(where, count, navigationProperties);
        }
        public IQueryable<S> GetQueryableForJoin<S, T>(IQueryable<T> items, Expression<Func<T, Guid>> compareIdForLeft, Expression<Func<S, Guid>> compareIdForRight) where S : class, IMtoEntity, ISynchronizable where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.GetQueryableForJoin(items, compareIdForLeft, compareIdForRight);
        }

        /// <summary>
        /// Stamps the list in place with SetAdded before inserting and does not set EntityState, so
        /// PrepareItems is not involved in bulk inserts.
        /// </summary>
        public void BulkInsert<T>(List<T> items)
            where T : class, IMtoEntity, ISynchronizable
        {
            this.SetAdded<T>(items);
            _repository.BulkInsert(items);
        }

        /// <summary>
        /// Every item is marked Added, so PrepareItems resets its server-side flags no matter what
        /// the caller set.
        /// </summary>
        public void Add<T>(params T[] items) where T : class, IMtoEntity, ISynchronizable
        {
            foreach (var item in items)
            {
                item.EntityState = MtoEntityState.Added;
            }
            // must be explicit cast otherwise disambiguation between two functions with action and expression as a parameter
            Action<DbContext> action = ctx => PrepareItems(ctx, false);
            _repository.Add(action, items);
        }
        public void Update<T>(params T[] items) where T : class, IMtoEntity, ISynchronizable
        {
            // Forwards with allowIsDeletedChange false, so any IsDeleted value set on the items is
            // not written.
            Update(items.ToList());
        }
        public void UpdateWithIsDeletedChange<T>(params T[] items) where T : class, IMtoEntity, ISynchronizable
        {
            // Passes true so the IsDeleted column stays marked modified; this is the only public
            // path that can write an undelete through Update.
            Update(items.ToList(), true);
        }
        public void Update<T>(List<T> items, bool allowIsDeletedChange = false, NavigationProperties<T> excludedProperties = null) where T : class, IMtoEntity, ISynchronizable
        {
            // A null exclusion set is replaced with an empty one, so the repository always
            // receives an instance from this overload.
            if (excludedProperties == null)
            {
                excludedProperties = NavigationProperties<T>.New();
            }

            foreach (var item in items)
            {
                item.EntityState = MtoEntityState.Modified;
            }
            // The flag is captured by the closure and read when the repository invokes the
            // callback.
            Action<DbContext> action = ctx => PrepareItems(ctx, allowIsDeletedChange);
            _repository.Update(action, items, excludedProperties);
        }
        /// <summary>
        /// Leaves each item's MtoEntityState as the caller set it, so one call can mix Added,
        /// Modified and Deleted items. Items left NotTracked or Detatched get no sync stamp.
        /// </summary>
        public void UpdateByEntityState<T>(params T[] items) where T : class, IMtoEntity, ISynchronizable
        {
            Action<DbContext> action = ctx => PrepareItems(ctx, false);
            _repository.Update(action, items);
        }
        public int UpdateWhere<T>(Expression<Func<T, bool>> where, Expression<Func<T, T>> what) where T : class, IMtoEntity, ISynchronizable
        {
            // A set-based update of the given members only: no sync stamps are added, so a flag such as
            // RequireResync does not mark the rows as local changes.
            return _repository.UpdateWhere(where, what);
        }


        /// <summary>
        /// Deletion goes through the repository's Update path, not a delete call. PrepareItems then
        /// turns each item into a soft delete.
        /// </summary>
        public void Delete<T>(List<T> items) where T : class, IMtoEntity, ISynchronizable
        {
            foreach (var item in items)
            {
                item.EntityState = MtoEntityState.Deleted;
                
            }
            Action<DbContext> action = ctx => PrepareItems(ctx, false);
            // Unlike Update, which substitutes an empty set, this passes null for the excluded
            // properties.
            _repository.Update(action, items, null);
        }

        /// <summary>
        /// Bracket writes with BeginTransaction, then Commit or Rollback, so that several sync
        /// updates succeed or fail together.
        /// </summary>
        public void BeginTransaction()
        {
            _repository.BeginTransaction();
        }

        public void Commit()
        {
            _repository.Commit();
        }

        public void Rollback()
        {
            _repository.Rollback();
        }

        /// <summary>
        /// Passes a fixed true to the repository's PrepareEmptyDatabase.
        /// </summary>
        public void PrepareEmptyDatabase()
        {
            _repository.PrepareEmptyDatabase(true);
        }

        /// <summary>
        /// The query text is forwarded unchanged; no parameters are bound here.
        /// </summary>
        public JsonStringQueryResult ExecuteQueryToString(string query)
        {
            return _repository.ExecuteQueryToString(query);
        }

        public Task<ListQueryResult> ExecuteQueryToList(string query)
        {
            return _repository.ExecuteQueryToList(query);

        }
        /// <summary>
        /// A null predicate is forwarded as is, and the repository decides what it counts.
        /// </summary>
        public int Count<T>(Expression<Func<T, bool>> where = null) where T : class, IMtoEntity, ISynchronizable
        {
            return _repository.Count(where);
        }

        /// <summary>
        /// An explicit interface implementation, so disposal happens only through a using block or
        /// a cast to IDisposable.
        /// </summary>
        void IDisposable.Dispose()
        {
            _repository.Dispose();
        }


        #region Private Methods

        /// <summary>
        /// Mirrors the Added branch of PrepareItems, but works on the objects themselves because no
        /// change tracker is involved yet.
        /// </summary>
        private void SetAdded<T>(IEnumerable<T> items)
            where T : class, IMtoEntity, ISynchronizable
        {
            // One timestamp is read for the whole batch, so inserting 1,000 items gives all of
            // them the same TimeStampUtc.
            DateTime utcNow = DateTime.UtcNow;
            foreach (T item in items)
            {
                item.TimeStampUtc = utcNow;
                item.HasLocalChanges = true;
                item.ExistsOnServer = false;
                item.IsDeleted = false;
                item.HadErrorWhileSyncToServer = false;
                item.LastSyncToServerError = null;
            }

        }
        /// <summary>
        /// Runs over the context's tracker entries, so the result depends on the MtoEntityState
        /// each entry carries when the repository invokes it.
        /// </summary>
        private void PrepareItems(DbContext ctx, bool allowIsDeletedChange=false)
        {
            // Read once, so every entry handled in this pass, whatever its state, shares one
            // TimeStampUtc.
            DateTime utcNow = DateTime.UtcNow;
            // Used only by the Deleted branch, to choose which columns a soft delete may write.
            var allowChangedProperties = new[] { "IsDeleted", "HasLocalChanges", "TimeStampUtc", "DataStates" };
            // This runs as a callback with the repository's context, so it sees every
            // synchronizable entry in that change tracker, not only the items passed to the
            // calling method. The MtoEntityState set on each item, not the EF state, decides
            // what happens here.
            foreach (var entity in ctx.ChangeTracker.Entries<ISynchronizeableMtoEntity>())
            {
                var item = entity.Entity;
                // Entries marked NotTracked or Detatched are passed over completely: no timestamp,
                // no HasLocalChanges, and no column masking.
                if (item.EntityState != MtoEntityState.NotTracked && item.EntityState != MtoEntityState.Detatched)
                {

                    item.TimeStampUtc = utcNow;
                    item.HasLocalChanges = true;
                    // A new row is forced to look never uploaded and error-free, even if the
                    // object was copied from a synced one.
                    if (item.EntityState == MtoEntityState.Added)
                    {
                        item.ExistsOnServer = false;
                        item.IsDeleted = false;
                        item.HadErrorWhileSyncToServer = false;
                        item.LastSyncToServerError = null;


                    }
                    else if (item.EntityState == MtoEntityState.Modified)
                    {
                        // Setting IsModified to false keeps the column out of the UPDATE, so the
                        // stored value survives even if the object in memory differs.
                        if (!allowIsDeletedChange)
                        {
                            entity.Property("IsDeleted").IsModified = false; // only the server can undelete objects. the client could change this local state without noticing it
                        }
                        entity.Property("ExistsOnServer").IsModified = false; // only the server can change this status.(not the client)
                        entity.Property("HadErrorWhileSyncToServer").IsModified = false;  // not allowed to be set on the client
                        entity.Property("LastSyncToServerError").IsModified = false; // not allowed to be set on the client
                    }
                    else if (item.EntityState == MtoEntityState.Deleted)
                    {
                        item.IsDeleted = true;
                        // Switching the tracked state to Modified makes the save issue an UPDATE
                        // instead of a DELETE, so the row stays in the local database as a soft
                        // delete that can still be uploaded. It marks every column modified, so it
                        // comes before the loop below.
                        entity.State = EntityState.Modified;
                        // Every column except IsDeleted, HasLocalChanges, TimeStampUtc and DataStates
                        // is marked unmodified, so a deletion writes only the deletion flag, the
                        // deleted state and the sync stamp. Any other edits on the object are not saved.
                        foreach (var p in entity.Properties)
                        {
                            // The names are compared exactly and are case-sensitive, so a property
                            // renamed in the model would be masked and stop being written on
                            // delete.
                            if (!allowChangedProperties.Contains(p.Metadata.Name))
                            {
                                p.IsModified = false;
                            }
                        }
                    }
                }
            }
        }

        #endregion

    }

}
