// Stand-in for ServiceStack.OrmLite, which no registry here serves: the connection factory, the
// dialect providers that open SQL Server and SQLite connections, and the IDbConnection extensions
// that the code calls. SQL is made from the class (the [Alias] of the class or its name as the table,
// its public read-write properties of simple types as columns, [Ignore] skipped) and run through Dapper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dapper;
using ServiceStack.DataAnnotations;

namespace ServiceStack.OrmLite
{
    /// <summary>Opens the connections of one database kind.</summary>
    public interface IOrmLiteDialectProvider
    {
        IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options);
    }

    public abstract class OrmLiteDialectProviderBase : IOrmLiteDialectProvider
    {
        public abstract IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options);
    }

    public static class OrmLiteConfig
    {
        /// <summary>The provider used where no other is named.</summary>
        public static IOrmLiteDialectProvider DialectProvider { get; set; }
    }

    public static class SqliteDialect
    {
        public static IOrmLiteDialectProvider Provider { get; } = new Sqlite.SqliteOrmLiteDialectProvider();
    }

    public static class SqlServerDialect
    {
        public static IOrmLiteDialectProvider Provider => SqlServer.SqlServerOrmLiteDialectProvider.Instance;
    }

    /// <summary>
    /// Opens connections through a dialect provider: the default one given to the constructor, or
    /// one registered under a name.
    /// </summary>
    public class OrmLiteConnectionFactory
    {
        private readonly Dictionary<string, (string ConnectionString, IOrmLiteDialectProvider Provider)> _named =
            new Dictionary<string, (string, IOrmLiteDialectProvider)>();

        public OrmLiteConnectionFactory()
        {
        }

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            ConnectionString = connectionString;
            DialectProvider = dialectProvider;
        }

        public string ConnectionString { get; }

        public IOrmLiteDialectProvider DialectProvider { get; }

        public void RegisterConnection(string namedConnection, string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            _named[namedConnection] = (connectionString, dialectProvider);
        }

        public bool IsRegistered(string namedConnection) => _named.ContainsKey(namedConnection);

        public IDbConnection Open() => OpenDbConnection();

        public IDbConnection OpenDbConnection()
        {
            return OpenConnection(ConnectionString, DialectProvider ?? OrmLiteConfig.DialectProvider);
        }

        public IDbConnection OpenDbConnection(string namedConnection)
        {
            if (!_named.TryGetValue(namedConnection, out var named))
            {
                throw new KeyNotFoundException($"No connection is registered under the name '{namedConnection}'.");
            }

            return OpenConnection(named.ConnectionString, named.Provider);
        }

        private static IDbConnection OpenConnection(string connectionString, IOrmLiteDialectProvider provider)
        {
            if (provider == null)
            {
                throw new InvalidOperationException("No dialect provider is set.");
            }

            var connection = provider.CreateConnection(connectionString, null)
                             ?? throw new InvalidOperationException("The dialect provider gave no connection.");
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            return connection;
        }
    }

    /// <summary>
    /// The OrmLite calls on a connection. A transaction opened with OpenTransaction is passed to
    /// every later call on that connection until it is committed or rolled back.
    /// </summary>
    public static class OrmLiteConnectionExtensions
    {
        private static readonly ConditionalWeakTable<IDbConnection, IDbTransaction> Transactions =
            new ConditionalWeakTable<IDbConnection, IDbTransaction>();

        private static readonly ConcurrentDictionary<Type, TableInfo> Tables = new ConcurrentDictionary<Type, TableInfo>();

        public static IDbTransaction OpenTransaction(this IDbConnection db)
        {
            var transaction = db.BeginTransaction();
            Transactions.Remove(db);
            Transactions.Add(db, transaction);
            return new OpenedTransaction(db, transaction);
        }

        /// <summary>
        /// Inserts every column of the row. With selectIdentity the id the database gave the row is
        /// returned, else the number of rows written.
        /// </summary>
        public static long Insert<T>(this IDbConnection db, T obj, bool selectIdentity = false)
        {
            var table = TableOf(typeof(T));
            var parameters = new DynamicParameters();
            for (var i = 0; i < table.Columns.Length; i++)
            {
                parameters.Add("p" + i, table.Columns[i].Property.GetValue(obj));
            }

            // Every column, the key included, is listed in the INSERT, so a key the database
            // should number is written with the object's current value (0 for an unset int). Real
            // OrmLite leaves [AutoIncrement] columns out of the insert.
            var sql = $"INSERT INTO {Quote(table.Name)} ({string.Join(", ", table.Columns.Select(c => Quote(c.Name)))}) " +
                      $"VALUES ({string.Join(", ", table.Columns.Select((c, i) => "@p" + i))})";
            if (!selectIdentity)
            {
                return db.Execute(sql, parameters, TransactionOf(db));
            }

            if (db is SqlConnection)
            {
                return Convert.ToInt64(db.ExecuteScalar(sql + "; SELECT SCOPE_IDENTITY()", parameters, TransactionOf(db)));
            }

            db.Execute(sql, parameters, TransactionOf(db));
            return db.ExecuteScalar<long>("SELECT last_insert_rowid()", transaction: TransactionOf(db));
        }

        public static List<T> Select<T>(this IDbConnection db)
        {
            // Rows are mapped back by Dapper, which matches column names to property names and
            // ignores [Alias]. A column stored under an alias therefore does not fill its property
            // here, whereas real OrmLite reads aliased columns back into their properties.
            return db.Query<T>($"SELECT * FROM {Quote(TableOf(typeof(T)).Name)}", transaction: TransactionOf(db)).ToList();
        }

        /// <summary>
        /// The equality tests joined by && in the predicate narrow the rows in SQL; the predicate
        /// itself then decides which of them are returned.
        /// </summary>
        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            var table = TableOf(typeof(T));
            var parameters = new DynamicParameters();
            var conditions = new List<string>();
            CollectEqualities(predicate.Body, predicate.Parameters[0], table, conditions, parameters);

            var sql = $"SELECT * FROM {Quote(table.Name)}";
            if (conditions.Count > 0)
            {
                // Only these equalities reach the SQL. Real OrmLite translates the whole predicate
                // into the WHERE clause, including ||, comparisons and method calls.
                sql += " WHERE " + string.Join(" AND ", conditions);
            }

            var test = predicate.Compile();
            return db.Query<T>(sql, parameters, TransactionOf(db)).Where(test).ToList();
        }

        /// <summary>The first row the predicate accepts, or null.</summary>
        public static T Single<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            // Every row that passes the SQL filter is read before the first is taken, unlike real
            // OrmLite, which limits the query to one row.
            return db.Select(predicate).FirstOrDefault();
        }

        public static long Count<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            // Rows are loaded and counted in memory, whereas real OrmLite runs a SELECT COUNT(*)
            // in the database.
            return db.Select(predicate).Count;
        }

        public static int ExecuteSql(this IDbConnection db, string sql)
        {
            return db.Execute(sql, transaction: TransactionOf(db));
        }

        public static T Scalar<T>(this IDbConnection db, string sql)
        {
            return db.ExecuteScalar<T>(sql, transaction: TransactionOf(db));
        }

        public static int ExecuteSql(this IDbConnection db, string sql, object parameters)
        {
            return db.Execute(sql, parameters, TransactionOf(db));
        }

        /// <summary>The first row of a query of the caller's own SQL, or the default of T.</summary>
        public static T Single<T>(this IDbConnection db, string sql, object parameters)
        {
            return db.QueryFirstOrDefault<T>(sql, parameters, TransactionOf(db));
        }

        /// <summary>
        /// Writes every column of the row to the row with the same primary key (the [PrimaryKey]
        /// property, else Id, else the first column).
        /// </summary>
        public static int Update<T>(this IDbConnection db, T obj)
        {
            var table = TableOf(typeof(T));
            var key = table.PrimaryKey;
            var parameters = new DynamicParameters();
            for (var i = 0; i < table.Columns.Length; i++)
            {
                parameters.Add("p" + i, table.Columns[i].Property.GetValue(obj));
            }

            var sql = $"UPDATE {Quote(table.Name)} SET " +
                      string.Join(", ", table.Columns.Select((c, i) => c == key ? null : $"{Quote(c.Name)} = @p{i}").Where(c => c != null)) +
                      $" WHERE {Quote(key.Name)} = @p{Array.IndexOf(table.Columns, key)}";
            return db.Execute(sql, parameters, TransactionOf(db));
        }

        /// <summary>Updates the row with the same primary key, or inserts it when there is none; true when inserted.</summary>
        public static bool Save<T>(this IDbConnection db, T obj)
        {
            if (db.Update(obj) > 0)
            {
                return false;
            }

            db.Insert(obj);
            return true;
        }

        /// <summary>Saves each row; the number of rows inserted.</summary>
        public static int SaveAll<T>(this IDbConnection db, IEnumerable<T> objs)
        {
            return objs.Count(obj => db.Save(obj));
        }

        public static bool TableExists<T>(this IDbConnection db)
        {
            var name = TableOf(typeof(T)).Name;
            var sql = db is SqlConnection
                ? "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name"
                : "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE";
            return db.ExecuteScalar<long>(sql, new { name }, TransactionOf(db)) > 0;
        }

        public static bool ColumnExists(this IDbConnection db, string columnName, string tableName)
        {
            if (db is SqlConnection)
            {
                return db.ExecuteScalar<long>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName",
                    new { tableName, columnName }, TransactionOf(db)) > 0;
            }

            return db.Query<(long Cid, string Name)>($"SELECT cid, name FROM pragma_table_info({Quote(tableName)})", transaction: TransactionOf(db))
                .Any(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        private static IDbTransaction TransactionOf(IDbConnection db)
        {
            return Transactions.TryGetValue(db, out var transaction) ? transaction : null;
        }

        private static string Quote(string name) => "\"" + name + "\"";

        private static void CollectEqualities(Expression body, ParameterExpression row, TableInfo table, List<string> conditions, DynamicParameters parameters)
        {
            if (body.NodeType == ExpressionType.AndAlso)
            {
                var and = (BinaryExpression) body;
                CollectEqualities(and.Left, row, table, conditions, parameters);
                CollectEqualities(and.Right, row, table, conditions, parameters);
                return;
            }

            if (body.NodeType != ExpressionType.Equal)
            {
                return;
            }

            var equal = (BinaryExpression) body;
            var leftColumn = ColumnOf(equal.Left, row, table);
            var column = leftColumn ?? ColumnOf(equal.Right, row, table);
            var other = leftColumn != null ? equal.Right : equal.Left;
            if (column == null || !IsFreeOf(other, row))
            {
                return;
            }

            var value = Expression.Lambda(Expression.Convert(other, typeof(object))).Compile().DynamicInvoke();
            if (value == null)
            {
                conditions.Add($"{Quote(column.Name)} IS NULL");
                return;
            }

            var name = "w" + conditions.Count;
            // Enums are bound here as their underlying number, and Dapper does the same for enum
            // values written by Insert and Update, so [EnumAsInt] changes nothing in this stub.
            // Real OrmLite stores an enum as its name unless [EnumAsInt] is set.
            parameters.Add(name, value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value);
            conditions.Add($"{Quote(column.Name)} = @{name}");
        }

        private static ColumnInfo ColumnOf(Expression expression, ParameterExpression row, TableInfo table)
        {
            while (expression.NodeType == ExpressionType.Convert)
            {
                expression = ((UnaryExpression) expression).Operand;
            }

            return expression is MemberExpression member && member.Expression == row
                ? table.Columns.FirstOrDefault(c => c.Property.Name == member.Member.Name)
                : null;
        }

        private static bool IsFreeOf(Expression expression, ParameterExpression row)
        {
            var finder = new ParameterFinder(row);
            finder.Visit(expression);
            return !finder.Found;
        }

        private static TableInfo TableOf(Type type) => Tables.GetOrAdd(type, t => new TableInfo(t));

        /// <summary>
        /// The transaction handed to the caller: once it is committed, rolled back or disposed,
        /// later calls on the connection run without it.
        /// </summary>
        private sealed class OpenedTransaction : IDbTransaction
        {
            private readonly IDbTransaction _transaction;

            public OpenedTransaction(IDbConnection connection, IDbTransaction transaction)
            {
                Connection = connection;
                _transaction = transaction;
            }

            public IDbConnection Connection { get; }

            public IsolationLevel IsolationLevel => _transaction.IsolationLevel;

            public void Commit()
            {
                _transaction.Commit();
                Transactions.Remove(Connection);
            }

            public void Rollback()
            {
                _transaction.Rollback();
                Transactions.Remove(Connection);
            }

            public void Dispose()
            {
                Transactions.Remove(Connection);
                _transaction.Dispose();
            }
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression _row;

            public ParameterFinder(ParameterExpression row)
            {
                _row = row;
            }

            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found |= node == _row;
                return node;
            }
        }

        private sealed class ColumnInfo
        {
            public PropertyInfo Property;
            public string Name;
        }

        private sealed class TableInfo
        {
            public TableInfo(Type type)
            {
                Name = type.GetCustomAttribute<AliasAttribute>()?.Name ?? type.Name;
                // Properties whose type is not simple are left out as columns. Real OrmLite keeps
                // them and stores their serialized text in a column.
                Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)
                                && p.GetCustomAttribute<IgnoreAttribute>() == null)
                    .Select(p => new ColumnInfo { Property = p, Name = p.GetCustomAttribute<AliasAttribute>()?.Name ?? p.Name })
                    .ToArray();
            }

            public string Name { get; }

            public ColumnInfo[] Columns { get; }

            public ColumnInfo PrimaryKey =>
                Columns.FirstOrDefault(c => c.Property.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                ?? Columns.FirstOrDefault(c => c.Property.Name == "Id") ?? Columns[0];

            private static bool IsSimple(Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                       || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
            }
        }
    }
}

namespace ServiceStack.OrmLite.Sqlite
{
    /// <summary>Opens System.Data.SQLite connections.</summary>
    public class SqliteOrmLiteDialectProvider : OrmLiteDialectProviderBase
    {
        public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options)
        {
            return new System.Data.SQLite.SQLiteConnection(connectionString);
        }
    }

}

namespace ServiceStack.OrmLite.SqlServer
{
    /// <summary>Opens SQL Server connections.</summary>
    public class SqlServerOrmLiteDialectProvider : OrmLiteDialectProviderBase
    {
        public static SqlServerOrmLiteDialectProvider Instance { get; } = new SqlServerOrmLiteDialectProvider();

        public override IDbConnection CreateConnection(string connectionString, Dictionary<string, string> options)
        {
            return new SqlConnection(connectionString);
        }
    }

}
