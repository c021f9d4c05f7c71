/*
 * Context provider for a per-user database: it builds MobileDbContext instances and can write a
 * new database file by copying an empty template database embedded in the assembly.
 */
using System.IO;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace OfflineAccessDataLayer.Database.Context.UserDatabase
{
    internal class MobileDbContextProvider : ContextProviderFromPath<MobileDbContext>
    {
        public MobileDbContextProvider(string dbPath) : base(dbPath)
        {
        }

        internal override MobileDbContext CreateNewContext(DbContextOptions<MobileDbContext> options)
        {
            return new MobileDbContext(options);
        }

        internal override void FastCreateDbIfNotExists()
        {
            var assembly = Assembly.GetExecutingAssembly();
            const string resourceName =
                "OfflineAccessDataLayer.Resources.emptyDatabase.db";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                var buffer = new byte[1024];

                // FileMode.Create overwrites any existing file at DatabasePath, and the loop
                // copies the resource in 1024-byte chunks until Read returns zero.
                using (var fileStream = new FileStream(DatabasePath, FileMode.Create))
                {
                    int readAmount;
                    while ((readAmount = stream.Read(buffer, 0, buffer.Length)) > 0)
                        fileStream.Write(buffer, 0, readAmount);
                }
            }
        }

        internal override bool CanFastCreateDb()
        {
            return false;
        }
    }
}
