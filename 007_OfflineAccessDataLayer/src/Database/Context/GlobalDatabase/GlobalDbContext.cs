/*
 * Entity Framework Core model for the global SQLite database: it maps KeyStoreMetadata with Id as
 * its primary key, indexes ContainerId, UserProfileId and Url, and turns off change tracking for
 * every query.
 */
using Microsoft.EntityFrameworkCore;
using OfflineAccessDataLayer.Database.GlobalDb;

namespace OfflineAccessDataLayer.Database.Context.GlobalDatabase
{
    public class GlobalDbContext : DbContext
    {
        public GlobalDbContext(DbContextOptions<GlobalDbContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // With no tracking as the default, entities loaded here are detached, so SaveChanges
            // ignores changes to them unless they are attached or updated explicitly.
            optionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            CreateIndizes(modelBuilder);
            CreateMappings(modelBuilder);
        }

        private void CreateMappings(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<KeyStoreMetadata>().HasKey(x => x.Id);
        }

        private void CreateIndizes(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<KeyStoreMetadata>().HasIndex(x => x.ContainerId);
            modelBuilder.Entity<KeyStoreMetadata>().HasIndex(x => x.UserProfileId);
            modelBuilder.Entity<KeyStoreMetadata>().HasIndex(x => x.Url);
        }
    }
}
