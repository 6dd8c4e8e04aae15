using Microsoft.EntityFrameworkCore;


using Microsoft.Data.Sqlite;

using System.Threading.Tasks;

using TellaZo.DataLayer2.Model;

namespace TellaZo.DataLayer2.Context
{
    /// <summary>
    /// Note: The Database Version table doesn't exist in older AppManager databases!
    /// </summary>
    public class DatabaseVersionContext : DbContext
    {
        /// <summary>
        /// Check TableExists or TableExistsAsync before any query here, since older files have no
        /// DatabaseVersion table and a query on it would fail.
        /// </summary>
        public DatabaseVersionContext(DbContextOptions<DatabaseVersionContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DatabaseVersion>().HasKey(dv => new { dv.VersionId });

            base.OnModelCreating(modelBuilder);
        }

        public DbSet<DatabaseVersion> DatabaseVersion { get; set; }

        public static bool TableExists(string path)
        {
            using (var conn = new SqliteConnection($"Data Source={path}"))
            {
                conn.Open();

                // sqlite_master lists every table in the file. The count is 1 when DatabaseVersion
                // exists and 0 otherwise.
                using (var selectCommand = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='DatabaseVersion'"))
                {
                    selectCommand.Connection = conn;

                    var result = selectCommand.ExecuteScalar();
                    // The count is compared as text, so 1 reads as "1" and any other count gives
                    // false.
                    return result != null && result.ToString() == "1";
                }
            }
        }

        public static async Task<bool> TableExistsAsync(string path)
        {
            using (var conn = new SqliteConnection($"Data Source={path}"))
            {
                await conn.OpenAsync();

                using (var selectCommand = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='DatabaseVersion'"))
                {
                    selectCommand.Connection = conn;

                    var result = await selectCommand.ExecuteScalarAsync();
                    return result != null && result.ToString() == "1";
                }
            }
        }

        /// <summary>
        /// Returns null when the table is empty.
        /// </summary>
        public static async Task<DatabaseVersion> GetFirstAsync(string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<DatabaseVersionContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new DatabaseVersionContext(optionsBuilder.Options))
            {
                return await dbContext.DatabaseVersion.FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Copies the four version fields from version onto the first stored row and saves. When the
        /// table is empty, or the id differs, that row is replaced by a new row with version's id.
        /// That row is tracked by this context, so its changes are tracked and SaveChangesAsync
        /// writes them; the object passed in is never attached. Returns the updated stored row.
        /// </summary>
        public static async Task<DatabaseVersion> UpdateAsync(DatabaseVersion version, string path)
        {
            var optionsBuilder = new DbContextOptionsBuilder<DatabaseVersionContext>();
            optionsBuilder.UseSqlite($"Data Source={path}");

            using (var dbContext = new DatabaseVersionContext(optionsBuilder.Options))
            {
                DatabaseVersion dbVersion = await dbContext.DatabaseVersion.FirstOrDefaultAsync();

                if (dbVersion == null || dbVersion.VersionId != version.VersionId)
                {
                    if (dbVersion != null)
                        dbContext.DatabaseVersion.Remove(dbVersion);
                    dbVersion = new DatabaseVersion { VersionId = version.VersionId };
                    dbContext.DatabaseVersion.Add(dbVersion);
                }

                dbVersion.VersionId = version.VersionId;
                dbVersion.AppManagerVersion = version.AppManagerVersion;
                dbVersion.HandheldVersion = version.HandheldVersion;
                dbVersion.SchemaVersion = version.SchemaVersion;

                await dbContext.SaveChangesAsync();

                return dbVersion;
            }
        }
    }
}
