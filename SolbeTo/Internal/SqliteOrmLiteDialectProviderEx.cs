/*
 * Subclasses the OrmLite SQLite dialect so that CreateConnection hands back one shared connection
 * rather than building one. SetNewConnection sets that connection from a file path, and the static
 * Instance holds it. CreateConnection returns null until SetNewConnection has been called.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using ServiceStack.OrmLite.Sqlite;

namespace SolbeTo.Internal
{
	public class SqliteOrmLiteDialectProviderEx : SqliteOrmLiteDialectProvider
	{
		IDbConnection _existingConnection;

		public void SetNewConnection(string path)
		{
			try
			{
				// Errors from closing the previous connection are swallowed, so switching files
				// always goes ahead. The new connection is not opened here.
				_existingConnection?.Close();
			}
			catch
			{
				// ignored
			}

			_existingConnection = new SQLiteConnection("Data Source=" + path);
		}

		public void CloseConnection()
		{
			if ((_existingConnection == null) || (_existingConnection?.State == ConnectionState.Closed))
			{
				return;
			}
			_existingConnection?.Close();
			_existingConnection = null;
		}

		public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options)
		{
			return _existingConnection;
		}

		public static SqliteOrmLiteDialectProviderEx Instance = new SqliteOrmLiteDialectProviderEx();
	}
}
