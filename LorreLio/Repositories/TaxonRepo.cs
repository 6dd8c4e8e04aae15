/*
 * Searches and lists taxon rows, with SQL text that depends on whether the connection is a service
 * or a local one. The sqlSelect and sqlJoin properties pick the template and the join clause for
 * the connection type. buildSql fills the template's two placeholders with an optional join and a
 * filter fragment. SearchFor builds that fragment and its Dapper parameters from the filter
 * object. FetchAll runs the same query with neither join nor filter, and every result is distinct
 * and ordered by SortName.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorreLio.Repositories
{
    public class TaxonRepo : RepositoryBase
    {
        /// <summary>
        /// {0} takes the optional CollObject join and {1} the filter fragment. In this variant
        /// RestrictID comes from the joined Taxon table, and NameStatus is also returned.
        /// </summary>
        private const string sqlSelectService = "SELECT DISTINCT t1.TaxonID, t1.TaxonName, tr.RestrictID, t1.GroupID, t1.GroupIDParent, t1.SortName, t1.NameStatus FROM TaxonNamePda t1 {0} JOIN Taxon tr ON t1.TaxonID = tr.TaxonID {1} ORDER BY t1.SortName ";
        /// <summary>
        /// The local variant reads every column from Taxon itself; {0} and {1} are filled as in the
        /// service template.
        /// </summary>
        private const string sqlSelectLocal = "SELECT DISTINCT t1.TaxonID, t1.TaxonName, t1.RestrictID, t1.GroupID, t1.GroupIDParent, t1.SortName FROM Taxon t1 {0} {1} ORDER BY t1.SortName ";
        private const string sqlJoinService = " JOIN CollObject t2 ON t1.TaxonID = t2.TaxonID ";
        private const string sqlJoinLocal = " JOIN CollObject t2 ON t1.TaxonID = t2.TaxonID ";
        private const string sqlInsert = "INSERT INTO Taxon(TaxonId,TaxonName,RestrictID, GroupId,GroupIDParent,SortName) VALUES(@TaxonId, @TaxonName, @RestrictID, @GroupId, @GroupIDParent, @SortName) ";
        private const string sqlUpdate = "UPDATE Taxon SET TaxonName = @TaxonName, RestrictID = @RestrictID, GroupId = @GroupId, GroupIDParent = @GroupIDParent,SortName = @SortName  WHERE TaxonId = @TaxonId ";
        #region Constructor
        public TaxonRepo(string _domainID)
            : base(_domainID)
        {
            // These table names are registered, but the queries below use the fixed templates
            // through string.Format, not FormatWithTableNames.
            if (ConnectionType == ConnectionType.Service)
            {
                TableName.Add("TaxonNamePda");
                TableName.Add("CollObject");
            }
            else
            {
                TableName.Add("Taxon");
                TableName.Add("CollObject");
            }
        }
        #endregion
        #region Sql Statement(s)
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            if (_updateType == SQLUpdateType.Insert)
                return sqlInsert;
            else
                return base.SQLStatement(_updateType);
        }
        #endregion


        #region SQL Query builder

        public string sqlSelect
        {
            get
            {
                if (ConnectionType == ConnectionType.Service)
                {
                    return sqlSelectService;
                }
                else
                {
                    return sqlSelectLocal;
                }
            }
        }
        public string sqlJoin
        {
            get
            {
                if (ConnectionType == ConnectionType.Service)
                {
                    return sqlJoinService;
                }
                else
                {
                    return sqlJoinLocal;
                }
            }
        }

        /// <summary>
        /// When withJoin is false, {0} becomes empty, so only the filter text passed in {1} changes
        /// the query.
        /// </summary>
        private string buildSql(string parameters, bool withJoin)
        {
            if (withJoin)
            {
                // The join keeps only taxa with at least one CollObject row. DISTINCT in the
                // template collapses the duplicates that several objects for one taxon would
                // produce.
                return string.Format(sqlSelect, sqlJoin, parameters);
            }
            return string.Format(sqlSelect, string.Empty, parameters);
        }

        #endregion

        #region Data Access
        public List<Taxon> SearchFor(TaxonParams p)
        {
            StringBuilder where = new StringBuilder();
            var parameters = new DynamicParameters();

            // Each filter that is present adds one condition through AddWhereStmt and one matching
            // named parameter, so the SQL text and the parameter set stay in step. With no filters
            // the fragment stays empty and every row matches.
            if (p.GroupID.HasValue)
            {
                StringBuilderHelper.AddWhereStmt(where, "t1.GroupID = @GroupID");
                parameters.Add("GroupID", p.GroupID);
            }
            if (p.GroupIDParent.HasValue)
            {
                StringBuilderHelper.AddWhereStmt(where, "t1.GroupIDParent = @GroupIDParent");
                parameters.Add("GroupIDParent", p.GroupIDParent);
            }

            if (!string.IsNullOrWhiteSpace(p.TaxonName))
            {
                StringBuilderHelper.AddWhereStmt(where, "t1.TaxonName LIKE @TaxonName");
                // The name goes through SqlLikeExpression and is then bound as a parameter, so the
                // pattern is never concatenated into the SQL text.
                parameters.Add("TaxonName", SqlLikeExpression(p.TaxonName));
            }

            // HasObjects alone decides whether the CollObject join is added.
            if (p.HasObjects)
            {
                return Db.Query<Taxon>(buildSql(where.ToString(), true), parameters).ToList();
            }
            else
            {
                return Db.Query<Taxon>(buildSql(where.ToString(), false), parameters).ToList();
            }
        }

        public List<Taxon> FetchAll()
        {
            return Db.Query<Taxon>(buildSql(string.Empty, false)).ToList();
        }

        #endregion
    }
}
