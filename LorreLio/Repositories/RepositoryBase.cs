using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dapper;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Utils;

namespace LorreLio.Repositories
{
    /// <summary>
    /// Base of the repositories. The connection of the domain is opened the first time Db is read,
    /// so a "LOCAL" repository may be made before its file is chosen. Tables named in TableName fill
    /// the {0}, {1}, ... of FormatWithTableNames; DetailRepositories write the detail lists of an
    /// entity (Details(i) goes to DetailRepositories[i]).
    /// </summary>
    public abstract class RepositoryBase : IDisposable
    {
        private IDbConnection _db;
        private bool _externalConnection;

        static RepositoryBase()
        {
            SqlMapper.AddTypeHandler(new StringDateTypeHandler());
        }

        protected RepositoryBase(string domainID)
        {
            DomainID = domainID;
        }

        public string DomainID { get; }

        /// <summary>
        /// A handheld file (Local) or the Iris database (Service): taken from an external connection
        /// when one is set, else from the domain name. It never opens a connection.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get
            {
                if (_externalConnection)
                {
                    return _db is SQLiteConnection ? ConnectionType.Local : ConnectionType.Service;
                }

                return DomainID == "LOCAL" ? ConnectionType.Local : ConnectionType.Service;
            }
        }

        public IDbConnection Db => _db ?? (_db = ConnectionFactory.Open(DomainID));

        public List<string> TableName { get; } = new List<string>();

        public List<RepositoryBase> DetailRepositories { get; } = new List<RepositoryBase>();

        public string FormatWithTableNames(string format)
        {
            return string.Format(format, TableName.Cast<object>().ToArray());
        }

        /// <summary>
        /// The repository's SQL for the kind of write; a repository without one throws.
        /// </summary>
        public virtual string SQLStatement(SQLUpdateType updateType)
        {
            throw new NotSupportedException($"{GetType().Name} has no {updateType} statement.");
        }

        /// <summary>
        /// The user's search text as a LIKE pattern: * and ? become % and _, and a text without a
        /// wildcard matches as a prefix.
        /// </summary>
        public string SqlLikeExpression(string text)
        {
            var pattern = text.Trim().Replace('*', '%').Replace('?', '_');
            return pattern.Contains("%") ? pattern : pattern + "%";
        }

        /// <summary>
        /// The ids as the list of an IN clause, e.g. "(1,2,3)".
        /// </summary>
        public string SqlInExpression(int[] ids)
        {
            return "(" + string.Join(",", ids) + ")";
        }

        /// <summary>
        /// Use the caller's connection instead of the domain's.
        /// </summary>
        public void SetExternalConnection(IDbConnection connection)
        {
            _db = connection;
            _externalConnection = true;
        }

        /// <summary>
        /// Inserts the rows with the Insert statement, in one transaction; returns the number of rows
        /// written.
        /// </summary>
        public int BulkInsert<T>(IList<T> list)
        {
            return BulkInsert(list, false);
        }

        /// <summary>
        /// With withDetails, the detail lists of each row are inserted too, each by its detail
        /// repository, and their rows counted.
        /// </summary>
        public int BulkInsert<T>(IList<T> list, bool withDetails)
        {
            return list == null ? 0 : InsertRows(list.Cast<object>(), withDetails, null);
        }

        private int InsertRows(IEnumerable<object> rows, bool withDetails, IDbTransaction outer)
        {
            var sql = SQLStatement(SQLUpdateType.Insert);
            var names = Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
            var own = outer != null && outer.Connection == Db ? null : Db.BeginTransaction();
            var transaction = own ?? outer;
            var count = 0;
            try
            {
                foreach (var row in rows)
                {
                    count += Db.Execute(sql, ParametersFor(names, row), transaction);
                    if (withDetails && row is EntityBase entity)
                    {
                        for (var i = 0; i < entity.DetailCount; i++)
                        {
                            var details = entity.Details(i);
                            if (details != null)
                            {
                                count += DetailRepositories[i].InsertRows(details, true, transaction);
                            }
                        }
                    }
                }

                own?.Commit();
            }
            finally
            {
                own?.Dispose();
            }

            return count;
        }

        /// <summary>
        /// The values of the row for the @names of the statement, whatever their case: SQLite binds
        /// parameter names case-sensitively, and the statements do not always spell a column as its
        /// property. A name the row has no property for is bound to null.
        /// </summary>
        private static DynamicParameters ParametersFor(IEnumerable<string> names, object row)
        {
            var parameters = new DynamicParameters();
            foreach (var name in names)
            {
                var property = row.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                parameters.Add(name, property?.GetValue(row));
            }

            return parameters;
        }

        public void Dispose()
        {
            foreach (var detail in DetailRepositories)
            {
                detail.Dispose();
            }

            _db?.Close();
        }

        /// <summary>
        /// Iris date columns are read into and written from StringDate as their date string.
        /// </summary>
        private class StringDateTypeHandler : SqlMapper.TypeHandler<StringDate>
        {
            public override void SetValue(IDbDataParameter parameter, StringDate value)
            {
                parameter.DbType = DbType.String;
                parameter.Value = (object) value?.DateString ?? DBNull.Value;
            }

            public override StringDate Parse(object value)
            {
                return value == null || value is DBNull ? null : new StringDate(Convert.ToString(value));
            }
        }
    }
}
