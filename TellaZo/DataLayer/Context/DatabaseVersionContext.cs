/*
 * Exposes the DatabaseVersion table through Entity Framework. It also offers static checks that
 * ask a SQLite file directly, without building a context, whether that table exists.
 */
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer.Model;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;

namespace TellaZo.DataLayer.Context
{
    public class DatabaseVersionContext : DbContext
    {
        public DatabaseVersionContext(DbContextOptions<DatabaseVersionContext> options)
            :base(options) { }

        public DbSet<DatabaseVersion> DatabaseVersion { get; set; }

        public static bool TableExists(string path)
        {
            using (var conn = new SqliteConnection($"Data Source={path}"))
            {
                conn.Open();
                // Counts sqlite_master rows of type table named DatabaseVersion. A database
                // without the table gives 0 and false, and only a count of exactly 1 returns true.
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='DatabaseVersion'"))
                {
                    command.Connection = conn;
                    var dbResult = command.ExecuteScalar();
                    return dbResult != null && dbResult.ToString() == "1";
                }
            }
        }

        /// <summary>
        /// Runs the same check as TableExists, but opens the connection and runs the query
        /// asynchronously.
        /// </summary>
        public static async Task<bool> TableExistsAsync(string path)
        {
            using (var conn = new SqliteConnection($"Data Source={path}"))
            {
                await conn.OpenAsync();
                using (var command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='DatabaseVersion'"))
                {
                    command.Connection = conn;
                    var dbResult = await command.ExecuteScalarAsync();
                    return dbResult != null && dbResult.ToString() == "1";
                }
            }
        }

    }
}
