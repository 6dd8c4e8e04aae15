/*
 * Reads item statuses, either all of them or those for one item type, and supplies their insert
 * statement. Each read picks the service or the local select text by connection type. FetchAll is
 * static, so it works on a connection and a connection type taken from another repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using System.Data;

namespace LorreLio.Repositories
{
	public class ItemStatusRepo : RepositoryBase
	{
        /// <summary>
        /// Both select texts end with a space. The appended WHERE text starts without one, so it
        /// depends on that space.
        /// </summary>
        private const String sqlSelectService = "SELECT StatusID, StatusCode, StatusText, StatusType, StatusContext, IsDefault, ItemTypeID FROM ItemStatus ";
        private const String sqlSelectLocal = "SELECT StatusID, StatusCode, StatusText, StatusType, StatusContext, IsDefault, ItemTypeID FROM ItemStatus ";
        private const String ItemTypeIDSQL = "WHERE ItemTypeID = @ItemTypeID ";
		private const String OrderBySQL = " ORDER BY ItemTypeID, SortSeq ";

		private const string sqlInsert = @"INSERT INTO ItemStatus(StatusId,ItemTypeID,StatusCode,StatusText,StatusType,StatusContext,IsDefault,Sortseq) VALUES(@StatusId,@ItemTypeID,@StatusCode,@StatusText,@StatusType,@StatusContext,@IsDefault,@Sortseq) ";

		private const string sqlUpdate = @"UPDATE ItemStatus SET ItemTypeID = @ItemTypeID,StatusCode = @StatusCode,StatusText = @StatusText,StatusType = @StatusType,StatusContext = @StatusContext,IsDefault = @IsDefault,Sortseq = @Sortseq WHERE StatusId = @StatusId ";

		public override string SQLStatement(SQLUpdateType _updateType)
		{
			return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
		}

		public ItemStatusRepo(string _domainID) : base(_domainID)
		{
		}

		/// <summary>
		/// Uses sender only for its connection type and queries through conn. It returns every
		/// status of every item type, ordered by ItemTypeID and then SortSeq.
		/// </summary>
		internal static List<ItemStatus> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
			
			if (sender.ConnectionType == ConnectionType.STANDARD)
				return conn.Query<ItemStatus>(sqlSelectService + OrderBySQL).ToList();
			else
				return conn.Query<ItemStatus>(sqlSelectLocal + OrderBySQL).ToList();
		}

		/// <summary>
		/// Called without an argument, it returns only the statuses of item type 1, ordered by
		/// SortSeq.
		/// </summary>
		public List<ItemStatus> SearchFor(int itemTypeID = 1)
        {
			if (ConnectionType == ConnectionType.STANDARD)
				return Db.Query<ItemStatus>(sqlSelectService + ItemTypeIDSQL + OrderBySQL, new { ItemTypeID = itemTypeID }).ToList();
			else
				return Db.Query<ItemStatus>(sqlSelectLocal + ItemTypeIDSQL + OrderBySQL, new { ItemTypeID = itemTypeID }).ToList();
		}

        /// <summary>
        /// Returns every status with no ORDER BY, so the rows come in whatever order the database
        /// yields.
        /// </summary>
        public List<ItemStatus> GetAll()
        {
			if (ConnectionType == ConnectionType.STANDARD)
				return Db.Query<ItemStatus>(sqlSelectService).ToList();
			else
				return Db.Query<ItemStatus>(sqlSelectLocal).ToList();
		}
    }

}
