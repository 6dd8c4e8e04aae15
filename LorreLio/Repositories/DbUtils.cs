/*
 * Creates and opens SQLite database files. CreateLocalDatabase builds a new file from an embedded
 * SQL script picked by the data-set model. ExecuteSqlSqliteCommand runs one scalar query against a
 * file. GetSqliteConnection switches OrmLite's global dialect to SQLite and then hands back an
 * open connection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Sqlite;
using TellaZo.DataLayer;
using LorreLio.Repositories.SolrivoV2;

namespace LorreLio.Repositories
{
    public static class DbUtils
    {
        public static void CreateLocalDatabase(string filename, DataSetModelEnum model)
        {
            SQLiteConnection.CreateFile(filename);
            using (var connection = new SQLiteConnection("Data Source=" + filename + ";Version=3;"))
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // IRIS selects CreateDatabase.sql and every other model gets
                // CreateSolrivoDatabase.sql. If the resource is missing, the stream is null and
                // InvalidOperationException is thrown.
                var resourceName = model == DataSetModelEnum.IRIS ? "LorreLio.Repositories.CreateDatabase.sql" : "LorreLio.Repositories.CreateSolrivoDatabase.sql";
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					using (Stream stream = assembly.GetManifestResourceStream(resourceName))
					using (StreamReader reader = new StreamReader(stream ?? throw new InvalidOperationException()))
					{
						string sqlStatements = reader.ReadToEnd();
						// The script is split on every ';', so semicolons may appear only as
						// statement separators; empty pieces are skipped.
						foreach (var sqlStatement in sqlStatements.Split(';'))
						{
							if (string.IsNullOrEmpty(sqlStatement))
								continue;
							// IDENTITY is rewritten to AUTOINCREMENT wherever it occurs in the
							// statement before SQLite runs it.
							command.CommandText = string.Format(sqlStatement.Replace("IDENTITY", "AUTOINCREMENT"));
							command.ExecuteNonQuery();
						}
                    }
				}
            }
        }

        public static object ExecuteSqlSqliteCommand(string filename, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + filename + ";Version=3;"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // Returns the first column of the first row, or null when there are no rows.
                    // The command behaviour closes the connection once the value is read.
                    return command.ExecuteScalar(CommandBehavior.CloseConnection);
                }
            }
        }

        public static SQLiteConnection GetSqliteConnection(string sqliteDbPath)
        {
            // Changes a process-wide OrmLite setting, so it affects every later OrmLite call. The
            // connection is returned already open and the caller must dispose it.
            OrmLiteConfig.DialectProvider = new SqliteOrmLiteDialectProvider();
            var conn = new SQLiteConnection("Data Source=" + sqliteDbPath + ";Version=3;");

            conn.Open();
            return conn;
        }



    }
}
