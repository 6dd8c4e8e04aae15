/*
 * Reads SelfPopList rows through Dapper, for local databases only. The constructor throws for
 * service connections before it registers the table name. GetById and FetchAll pass the select's
 * format text through FormatWithTableNames before querying, and GetById adds a SelfPopID filter to
 * fetch a single row.
 */
using System.Collections.Generic;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System;

namespace LorreLio.Repositories
{
    public class SelfPopListRepo : RepositoryBase
    {
        private const string SqlSelectFmt = "SELECT ColumnName, DropdownValue FROM {0} ";
        private const string WhereSelfPopId = "WHERE SelfPopID = @SelfPopID";
        private const string SqlInsert = "INSERT INTO SelfPopList(ColumnName,DropdownValue) VALUES(@ColumnName,@DropdownValue) ";
        private const string SqlUpdate = "UPDATE SelfPopList SET ColumnName = @ColumnName, DropdownValue = @DropdownValue WHERE SelfPopID = @SelfPopID ";
        public override string SQLStatement(SQLUpdateType updateType)
        {
            if (updateType == SQLUpdateType.Insert)
            {
                return SqlInsert;
            }
            return base.SQLStatement(updateType);
        }
        public SelfPopListRepo(string domainId)
            : base(domainId)
        {
            // Service connections are refused here, so no instance of this repository ever exists
            // for them.
            if (this.ConnectionType == ConnectionType.Service)
            {
                throw new NotSupportedException("SelfPopList only exists in local databases");
            }
            else
            {
                TableName.Add("SelfPopList");
            }
        }
        /// <summary>
        /// The id is bound as a Dapper parameter. FirstOrDefault gives null when no row matches,
        /// and the first row when several do.
        /// </summary>
        public SelfPopList GetById(int selfPopID)
        {
            return Db.Query<SelfPopList>(FormatWithTableNames(SqlSelectFmt) + WhereSelfPopId, new { SelfPopID = selfPopID }).FirstOrDefault();
        }
        public List<SelfPopList> FetchAll()
        {
            return Db.Query<SelfPopList>(FormatWithTableNames(SqlSelectFmt)).ToList();
        }
    }
}
