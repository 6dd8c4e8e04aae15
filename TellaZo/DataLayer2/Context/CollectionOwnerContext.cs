/*
 * Reads CollectionOwner rows from a SQLite file named by a path, and rewrites some columns in it
 * with raw SQL. Each static method builds its own options from the path, opens a short-lived
 * context, runs one command and disposes the context before returning.
 */
using Microsoft.EntityFrameworkCore;

using System.Threading.Tasks;

using Microsoft.Data.Sqlite;

using TellaZo.DataLayer2.Model;

namespace TellaZo.DataLayer2.Context
{
    public class CollectionOwnerContext : DbContext
    {
        public CollectionOwnerContext(DbContextOptions<CollectionOwnerContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Maps ownerUuid as the primary key. EF Core's convention looks for a property named
            // Id or CollectionOwnerId, so without this line model building fails for lack of a
            // key.
            modelBuilder.Entity<CollectionOwner>().HasKey(o => new { o.ownerUuid });

            base.OnModelCreating(modelBuilder);
        }

        public DbSet<CollectionOwner> CollectionOwner { get; set; }

        /// <summary>
        /// Returns null when the table is empty. No ordering is applied, so with several rows
        /// SQLite decides which one comes back.
        /// </summary>
        public static async Task<CollectionOwner> GetFirstAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionOwnerContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionOwnerContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionOwner.FirstOrDefaultAsync();
            }
        }

        public static async Task<bool> AnyAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionOwnerContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionOwnerContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionOwner.AnyAsync();
            }
        }

        /// <summary>
        /// Overwrites columns with the literals shown in every CollectionOwner and CollectionSite
        /// row, and in Person rows whose fullName is Administrator. Raw SQL lets it touch tables
        /// this context does not map. No transaction wraps the three statements, so if one fails
        /// the earlier ones stay applied.
        /// </summary>
        public static void ProcessDownloadedDatabaseForDebugging(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionOwnerContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionOwnerContext(optionsBuilder.Options))
            {
                dbContext.Database.ExecuteSqlCommand($"UPDATE CollectionOwner Set datasetOwnerUuid = '12345678-4000-4000-3141-151617181920'");
                dbContext.Database.ExecuteSqlCommand($"UPDATE CollectionSite Set datasetUuid = 'ca28255a-b5e8-449c-a944-b9aaedafe67a'");
                dbContext.Database.ExecuteSqlCommand($"UPDATE Person Set initials = 'dbg', username = 'dbg' WHERE fullName = 'Administrator'");
            }
        }
    }
}
