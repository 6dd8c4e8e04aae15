/*
 * Subclasses the OrmLite SQL Server dialect so that each connection it hands out is a newly opened
 * SqlConnection built from the string given to the constructor. The connectionString argument to
 * CreateConnection is ignored. GetConnection returns the same kind of opened connection for direct
 * use.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ServiceStack.OrmLite.SqlServer;

namespace SolbeTo.Internal
{
	public class SqlServerOrmLiteDialectProviderEx : SqlServerOrmLiteDialectProvider
	{
		public static SqlServerOrmLiteDialectProviderEx Instance;

		readonly IDbConnection _existingConnection;
		readonly string _connectionString;

		public SqlServerOrmLiteDialectProviderEx(IDbConnection existingConnection, string connString)
		{
			_connectionString = connString;
			_existingConnection = existingConnection;
		}

		public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options)
		{
			// A new connection is opened on every call, and the caller owns it.
			var sc = new SqlConnection() { ConnectionString = _connectionString };
			sc.Open();
			return sc;
		}

		public IDbConnection GetConnection()
		{
			var sc = new SqlConnection() { ConnectionString = _connectionString };
			sc.Open();
			return sc;
		}
	}

}
