/*
 * Reads exchange jobs, along with the collection objects and items attached to a job, and supplies
 * the insert statement for new jobs. Job reads use sqlSelectFmt or sqlSelectTopFmt, whose {0} slot
 * goes through FormatWithTableNames. The object and item reads join fixed tables by JobID.
 * SQLStatement returns sqlInsert for inserts and defers to the base class otherwise.
 */
using System.Collections.Generic;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Linq;
using System.Threading.Tasks;

namespace LorreLio.Repositories
{

    public class ExJobRepo : RepositoryBase
    {
        /// <summary>
        /// Ends in "FROM {0} " with a trailing space so WhereJobID can be appended directly.
        /// </summary>
        private const string sqlSelectFmt = "SELECT JobID, CollID, ExJobStatus, ExJobKind, SourceType, SourceName, " +
                                "SourceVersion, StatusInfo, ModInit, ModDate, RegInit, RegDate " +
                                "FROM {0} ";

        /// <summary>
        /// TOP 1000 with ORDER BY ModDate DESC keeps the thousand most recently modified jobs,
        /// newest first.
        /// </summary>
        private const string sqlSelectTopFmt = "SELECT TOP 1000 JobID, CollID, ExJobStatus, ExJobKind, SourceType, SourceName, " +
                        "SourceVersion, StatusInfo, ModInit, ModDate, RegInit, RegDate " +
                        "FROM {0} " +
                        "ORDER BY ModDate DESC";
        

        const string WhereJobID = "WHERE JobID = @JobID";

        /// <summary>
        /// An exchanged object matches a CollObject only when both AccYear and AccNo agree. Rows
        /// missing a partner on either side of the join are left out.
        /// </summary>
        const string sqlSelectExCollObjects = "SELECT c.* " +
                   "FROM CollObject c INNER JOIN ExCollObject e " +
                   "ON e.AccYear = c.AccYear AND e.AccNo = c.AccNo " +
                   "WHERE e.JobID = @JobID";

        /// <summary>
        /// SQL Script to Fetch Items of the Exchange job
        /// </summary>
        const string sqlSelectExCollItems = "SELECT c.* " +
                   "FROM CollItem c INNER JOIN ExCollItem e " +
                   "ON e.ItemUuid = c.ItemUuid " +
                   "WHERE c.IsCurrent = 1 AND e.JobID = @JobID";

        /// <summary>
        /// Insert query for ExJob table
        /// </summary>
        private const string sqlInsert = @"INSERT INTO [dbo].[ExJob]
           ([JobID]
           ,[CollID]
           ,[ExJobStatus]
           ,[ExJobKind]
           ,[SourceType]
           ,[SourceName]
           ,[SourceVersion]
           ,[StatusInfo]
           ,[ModInit]
           ,[ModDate]
           ,[RegInit]
           ,[RegDate])
     VALUES
           (@JobID
           ,@CollID
           ,@ExJobStatus
           ,@ExJobKind
           ,@SourceType
           ,@SourceName
           ,@SourceVersion
           ,@StatusInfo
           ,@ModInit
           ,@ModDate
           ,@RegInit
           ,@RegDate)";

        public ExJobRepo(string _domainID)
            : base(_domainID)
        {
            if (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service)
            {
                TableName.Add("ExJob");
            }
            else
            {
                TableName.Add("ExJob");
            }
        }

        /// <summary>
        /// Appends WhereJobID after the formatted FROM clause, and returns null when no job has
        /// that ID.
        /// </summary>
        public ExJob GetByID(int exJobId)
        {
            var result = Db.Query<ExJob>(FormatWithTableNames(sqlSelectFmt) + WhereJobID, new { JobID = exJobId }).FirstOrDefault();

            return result;
        }


        public List<CollObject> GetCollObjectsByJobID(int exJobId)
        {
            return Db.Query<CollObject>(sqlSelectExCollObjects, new { JobID = exJobId }).ToList();
        }

        /// <summary>
        /// Returns only items flagged IsCurrent = 1, joined to the job's exchange rows by ItemUuid.
        /// </summary>
        public List<CollItem> GetCollItemsByJobID(int exJobId)
        {
            return Db.Query<CollItem>(sqlSelectExCollItems, new { JobID = exJobId }).ToList();
        }
        /// <summary>
        /// Returns every job in no stated order. FetchLast1000Async gives a bounded, ordered read.
        /// </summary>
        public async Task<IEnumerable<ExJob>> FetchAllAsync()
        {
            var result = await Db.QueryAsync<ExJob>(FormatWithTableNames(sqlSelectFmt));
            return result;
        }

        public async Task<IEnumerable<ExJob>> FetchLast1000Async()
        {
            var result = await Db.QueryAsync<ExJob>(FormatWithTableNames(sqlSelectTopFmt));
            return result;
        }

        /// <summary>
        /// sqlInsert names [dbo].[ExJob] directly rather than using the registered table name. It
        /// binds JobID explicitly, so the object passed for the insert must carry it.
        /// </summary>
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            if (_updateType == SQLUpdateType.Insert)
                return sqlInsert;
            else
                return base.SQLStatement(_updateType);
        }

    }
}
