/*
 * Reads item types and supplies their insert statement, choosing the service or local select by
 * connection type. The static FetchAll takes another repository's connection type and an open
 * connection; the instance FetchAll uses this repository's own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
	public class ItemTypeRepo : RepositoryBase
	{
		/// <summary>
		/// For STANDARD connections, ItemTypeName is cut at its first char(30). When the name has
		/// no char(30), NULLIF yields NULL and COALESCE returns the whole name.
		/// </summary>
		private const string sqlSelectService = "SELECT ItemTypeID, ItemTypeCode, COALESCE(SUBSTRING(ItemTypeName ,1,NULLIF(CHARINDEX(char(30),ItemTypeName ),0)), ItemTypeName ) AS ItemTypeName, ItemKindType, ItemImage FROM ItemType ";
		/// <summary>
		/// Returns ItemTypeName exactly as stored.
		/// </summary>
		private const string sqlSelectLocal = "SELECT ItemTypeID, ItemTypeCode, ItemTypeName, ItemKindType, ItemImage FROM ItemType ";

		private const string sqlInsert = @"INSERT INTO ItemType(ItemTypeID, ItemTypeCode, ItemTypeName, ItemKindType, ItemImage ) VALUES(@ItemTypeID, @ItemTypeCode, @ItemTypeName, @ItemKindType, @ItemImage ) ";

		private const string sqlUpdate = @"UPDATE ItemType SET ItemTypeCode = @ItemTypeCode, ItemTypeName = @ItemTypeName, ItemKindType = @ItemKindType, ItemImage = @ItemImage WHERE ItemTypeID = @ItemTypeID ";

		public override string SQLStatement(SQLUpdateType _updateType)
		{
			return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
		}

		public ItemTypeRepo(string _domainID) : base(_domainID)
		{
		}


        internal static List<ItemType> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
			if (sender.ConnectionType == ConnectionType.STANDARD)
				return conn.Query<ItemType>(sqlSelectService).ToList();
			else
				return conn.Query<ItemType>(sqlSelectLocal).ToList();
		}

		public List<ItemType> FetchAll()
        {
			if (ConnectionType == ConnectionType.STANDARD)
				return Db.Query<ItemType>(sqlSelectService).ToList();
			else
				return Db.Query<ItemType>(sqlSelectLocal).ToList();
		}
    }

}
