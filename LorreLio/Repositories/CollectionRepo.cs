/*
 * Reads and inserts Collection rows. The constructor can take over a caller's connection and
 * registers the table name that FormatWithTableNames places into the {0} slot of each select.
 * FetchAll and FetchAllAsync return every collection except CollID 0, while FetchForBreifcase
 * filters on the CollID of a BriefcaseFilter; SQLStatement supplies the insert text and leaves
 * other update types to the base class.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using ServiceStack.OrmLite;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorreLio.Repositories
{
    public class CollectionRepo : RepositoryBase
    {
        /// <summary>
        /// CollName is cut at the first char(30) and REPLACE then drops that trailing separator: a
        /// name of three letters, char(30), then more text comes back as just the three letters; a
        /// name without char(30) comes back whole.
        /// </summary>
        private const string sql = "SELECT CollID, CollCode, CollUuid, REPLACE(COALESCE(SUBSTRING(CollName ,1,NULLIF(CHARINDEX(char(30),CollName),0)), CollName), char(30), '') AS CollName, AccNoType, AccNoFormat, ObjectNoFormat, ItemNoFormat, MeasureUnit, CollType, ItemTypes, CollMapID FROM {0} WHERE CollID <> 0 ";
        private const string sql2 = "SELECT CollID, CollCode, CollUuid, REPLACE(COALESCE(SUBSTRING(CollName ,1,NULLIF(CHARINDEX(char(30),CollName),0)), CollName), char(30), '') AS CollName, AccNoType, AccNoFormat, ObjectNoFormat, ItemNoFormat, MeasureUnit, CollType, ItemTypes, CollMapID FROM {0} ";

        private const string sqlInsert = "INSERT INTO Collection(CollId,CollCode,CollUuid, CollName,AccNoType,AccNoFormat,ObjectNoFormat,ItemNoFormat,CollMapID,CollType,ItemTypes,MeasureUnit) " +
                                                    "VALUES(@CollId,@CollCode,@CollUuid, @CollName,@AccNoType,@AccNoFormat,@ObjectNoFormat,@ItemNoFormat,@CollMapID,@CollType,@ItemTypes,@MeasureUnit) ";
        private const string sqlUpdate = "UPDATE Collection SET CollCode = @CollCode,CollUuid = @CollUuid, CollName = @CollName,AccNoType = @AccNoType,AccNoFormat = @AccNoFormat," +
                                                    "ObjectNoFormat = @ObjectNoFormat,ItemNoFormat = @ItemNoFormat,CollMapID = @CollMapID,CollType = @CollType,ItemTypes = @ItemTypes,MeasureUnit = @MeasureUnit " +
                                                    "WHERE CollId = @CollId ";

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            if (_updateType == SQLUpdateType.Insert)
            {
                return sqlInsert;
            }

            return base.SQLStatement(_updateType);
        }

        /// <summary>
        /// The external connection is handed to the base before the table name is registered; both
        /// ConnectionType branches add the same name, once per instance.
        /// </summary>
        public CollectionRepo(string _domainID, IDbConnection externalConnection = null) : base(_domainID)
        {
            if (externalConnection != null)
            {
                SetExternalConnection(externalConnection);
            }

            if (ConnectionType == ConnectionType.Service)
            {
                TableName.Add("Collection");
            }
            else
            {
                TableName.Add("Collection");
            }
        }

        public List<global::TellaZo.DataLayer.Model.Collection> FetchAll()
        {
            return Db.Query<Collection>(FormatWithTableNames(sql)).ToList();
        }

        public async Task<IEnumerable<Collection>> FetchAllAsync()
        {
            return await Db.QueryAsync<Collection>(FormatWithTableNames(sql));
        }

        public List<Collection> FetchForBreifcase(BriefcaseFilter filter)
        {
            // The query runs inside a SuspendChangeTracking scope that is disposed when the method
            // returns or throws.
            using (new SuspendChangeTracking())
            {
                StringBuilder sb = new StringBuilder();
                var param = new DynamicParameters();

                StringBuilderHelper.AddWhereStmt(sb, "CollID = @CollID");
                param.Add("CollID", filter.CollID);

                // sql2 carries no WHERE of its own, so the CollID condition built in sb is the
                // only filter and, unlike FetchAll, CollID 0 can be returned.
                return Db.Query<Collection>(FormatWithTableNames(sql2+ sb.ToString()), param).ToList();
            }
        }
    }

}
