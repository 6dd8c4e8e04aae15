/*
 * Reads CollectionSite rows from a SQLite file named by a path, and runs raw checks and updates on
 * other tables in the same file. Most static methods build SQLite options from the path, open a
 * short-lived context, run one query and dispose it before returning, so the entities they return
 * are not tracked by a live context. DatasetHasExternalRefOrAltMatNumbers bypasses EF Core and
 * counts rows over a plain SqliteConnection. GetContext is the only member that hands back an open
 * context.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Data.Sqlite;

using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Helpers;

namespace TellaZo.DataLayer2.Context
{
    public class CollectionSiteContext : DbContext
    {
        public CollectionSiteContext(DbContextOptions<CollectionSiteContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keys the entity on collectionSiteUuid, which EF Core's Id naming convention would
            // not find on its own.
            modelBuilder.Entity<CollectionSite>().HasKey(cs => new { cs.collectionSiteUuid });

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Unlike the other static members, this hands back an undisposed context, so the caller
        /// owns it and must dispose it. Its options come from
        /// Options&lt;CollectionSiteContext&gt;.Get rather than a local builder.
        /// </summary>
        public static CollectionSiteContext GetContext(string path) { return new CollectionSiteContext(Options<CollectionSiteContext>.Get(path)); }

        public DbSet<CollectionSite> CollectionSite { get; set; }

        public static async Task<CollectionSite> GetFirstAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionSiteContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionSiteContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionSite.FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Returns true if either AlternativeMaterialNumber or ExternalReferenceNumber holds any
        /// non-null value in AccessionMaterialApp. For example, zero alternative numbers and three
        /// external references give 0, then 3, so the result is true.
        /// </summary>
        public static async Task<bool> DatasetHasExternalRefOrAltMatNumbers(string path)
        {
            using (var conn = new SqliteConnection($"Data Source={path}"))
            {
                await conn.OpenAsync();

                // count(*) always yields exactly one row, so the null check only guards the
                // conversion. If the table does not exist, the command throws instead of returning
                // false.
                using (SqliteCommand selectCommand = new SqliteCommand("select count(*) from AccessionMaterialApp where not AlternativeMaterialNumber is null"))
                {
                    selectCommand.Connection = conn;

                    var result = await selectCommand.ExecuteScalarAsync();
                    if (result != null && Convert.ToInt32(result) > 0)
                    {
                        return true;
                    }
                }

                // This runs only when the first count was zero, reusing the same open connection.
                using (SqliteCommand selectCommand = new SqliteCommand("select count(*) from AccessionMaterialApp where not ExternalReferenceNumber is null"))
                {
                    selectCommand.Connection = conn;

                    var result = await selectCommand.ExecuteScalarAsync();
                    if (result != null && Convert.ToInt32(result) > 0)
                    {
                        return true;
                    }
                }
            }

            // Both counts were zero.
            return false;
        }

        public static async Task<bool> AnyAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionSiteContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionSiteContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionSite.AnyAsync();
            }
        }

        /// <summary>
        /// ToListAsync materialises every row before the context is disposed. Edits to the returned
        /// objects are saved only if they are attached to another context.
        /// </summary>
        public static async Task<List<CollectionSite>> GetAllAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionSiteContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionSiteContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionSite.ToListAsync();
            }
        }

        /// <summary>
        /// Translated to a WHERE clause on the key column. Returns null when no row matches.
        /// </summary>
        public static async Task<CollectionSite> GetCollectionAsync(string path, Guid collectoinSiteUuid)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionSiteContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionSiteContext(optionsBuilder.Options))
            {
                return await dbContext.CollectionSite.FirstOrDefaultAsync(c => c.collectionSiteUuid == collectoinSiteUuid);
            }
        }

        /// <summary>
        /// Runs four raw updates with fixed literals. It sets the key columns of every Institution
        /// and Collection row, and sets PersInit and LogonInit to 'ad' for the Personnel row named
        /// Administrator. It then changes PersInit from 'admin' to 'ad' in UserRoleAuth. Each
        /// statement commits on its own, so a failure leaves the earlier ones applied.
        /// </summary>
        public static void ProcessDownloadedDatabaseForDebugging(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CollectionSiteContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new CollectionSiteContext(optionsBuilder.Options))
            {
                dbContext.Database.ExecuteSqlCommand($"UPDATE Institution Set InstUuId = '12345678-9101-1121-3141-151617181920'");
                dbContext.Database.ExecuteSqlCommand($"UPDATE Collection Set CollUuid = '34b0427f-685c-4656-b994-8f527a2805b9'");
                dbContext.Database.ExecuteSqlCommand($"UPDATE Personnel Set PersInit = 'ad', LogonInit = 'ad' WHERE FullName = 'Administrator'");
                dbContext.Database.ExecuteSqlCommand($"UPDATE UserRoleAuth Set PersInit = 'ad' WHERE PersInit = 'admin'");
            }
        }
    }
}
