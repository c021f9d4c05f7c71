/*
 * Writes logbook entries that link an event and optional info text to a named data object, stamped
 * with UTC time and the current user's id. Repeat calls with the same key within five seconds are
 * dropped via a shared in-memory cache, and only then is the entry added to the repository.
 */
using System;
using AlleRo;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.UserContext;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Manager
{
    public class LogbookManager : BaseManager
    {
        public LogbookManager(Repository repository, UserContext.UserContext userContext)
            : base(repository, userContext)
        {
        }

        public void AddLogbookEntry(MtoLogbookEvent logbookEvent, INamedMtoDataObject dataObject, string info = "")
        {
            var cache = AlleRo.InMemoryCache<string>.Instance;
            // The key joins event, object id and info with no separator, so the same event on the
            // same object with the same info maps to one key.
            var cacheKey = $"InternalAddLogbookEntryAsync_{logbookEvent}{dataObject.Id}{info}";
            if (cache.Contains(cacheKey))
                return;

            // The key is kept for five seconds; a repeat inside that window returns at the
            // Contains check.
            cache.GetOrAdd(cacheKey, TimeSpan.FromSeconds(5), cacheKey);

            // Prefers the loaded user's Id, then the context's UserId; null if neither is
            // available.
            var organisationUnitId = (UserContext?.User?.Id) ?? UserContext?.UserId;
            var entry = new MtoLogbook
            {
                Id = Guid.NewGuid(),
                DataId = dataObject.Id,
                DataType = dataObject.DataType(),
                DataName = dataObject.DataName(),
                LogbookEvent = logbookEvent,
                Info = info,
                TimeStampUtc = DateTime.UtcNow,
                OrganisationUnitId = organisationUnitId,
                ClientIpAdress = null,
                ClientMacAdress = null,
                ClientUser = null,
                ClientComputerName = null,
                ClientType = null,
                EntityState = MtoEntityState.Added,
            };
            Repository.Add(entry);
        }
    }
}
