/*
 * Reads collection-level records with Dapper and maps each row to CollExpl, either one record by
 * CollID or all of them. Both queries start from the sqlSelectFmt column list, whose {0} slot is
 * left for the table name and goes through FormatWithTableNames before any WHERE text is added.
 */
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using DynamicParameters = Dapper.DynamicParameters;

namespace LorreLio.Repositories
{
    public class CollExplRepo : RepositoryBase
    {
        /// <summary>
        /// Ends in "FROM {0} " with a trailing space, so a WHERE clause such as WhereCollID can be
        /// appended directly, as GetByCollID does.
        /// </summary>
        private const string sqlSelectFmt = "SELECT \r\n" + 
       "       CollID\r\n" +
      "      ,WSUrl\r\n" +
      "      ,WSPassword\r\n" +
      "      ,Image01\r\n" +
      "      ,Image02\r\n" +
      "      ,Image03\r\n" +
      "      ,Image04\r\n" +
      "      ,Image05\r\n" +
      "      ,Image06\r\n" +
      "      ,Image07\r\n" +
      "      ,Image08\r\n" +
      "      ,Image09\r\n" +
      "      ,Image10\r\n" +
      "      ,Image11\r\n" +
      "      ,Image12\r\n" +
      "      ,LastModDate\r\n" +
      "      ,LastModText\r\n" +
      "      ,ModInit\r\n" +
      "      ,ModDate\r\n" +

      "  FROM {0} ";

        const string WhereCollID = "WHERE CollID = @CollID";


        public CollExplRepo(string _domainID)
            : base(_domainID)
        {
            if (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service)
            {
                TableName.Add("CollExpl");
            }
            else
            {
                TableName.Add("CollExpl");
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when no row has that CollID.
        /// </summary>
        public CollExpl GetByCollID(int collID)
        {
            var result = Db.Query<CollExpl>(FormatWithTableNames(sqlSelectFmt) + WhereCollID, new { CollID = collID }).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns an empty list when the table has no rows.
        /// </summary>
        public List<CollExpl> FetchAll()
        {
            return Db.Query<CollExpl>(FormatWithTableNames(sqlSelectFmt)).ToList();
        }

    }
}
