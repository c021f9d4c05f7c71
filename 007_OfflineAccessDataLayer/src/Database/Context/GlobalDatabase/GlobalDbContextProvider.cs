/*
 * Context provider for the global database: it builds GlobalDbContext instances from the options
 * it receives and reports that fast creation is unavailable, so FastCreateDbIfNotExists only
 * throws.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace OfflineAccessDataLayer.Database.Context.GlobalDatabase
{
    internal class GlobalDbContextProvider : ContextProviderFromPath<GlobalDbContext>
    {
        public GlobalDbContextProvider(string dbPath) : base(dbPath)
        {
        }

        internal override GlobalDbContext CreateNewContext(DbContextOptions<GlobalDbContext> options)
        {
            return new GlobalDbContext(options);
        }

        internal override void FastCreateDbIfNotExists()
        {
            throw new NotSupportedException();
        }

        internal override bool CanFastCreateDb()
        {
            return false;
        }
    }
}
