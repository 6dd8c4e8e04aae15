/*
 * Reads and inserts CodeList rows. The static FetchAll picks one of two selects from the calling
 * repository's ConnectionType, which lets CodeTablesRepo reuse it on its own connection; the
 * instance FetchAll passes itself and Db, and SQLStatement gives the base class the insert text.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorreLio.Repositories
{
    public class CodelistRepo : RepositoryBase
    {
        private const string sqlInsert = "INSERT INTO CodeList(CodeID,CodeListTypeID,CodeValue,CodeName, IsDefault, SortSeq) " +
                                                    "VALUES(@CodeID,@CodeListTypeID,@CodeValue,@CodeName, @IsDefault, @SortSeq) ";
        private const string sqlUpdate = "UPDATE Codelist " +
                                                    "SET CodeListTypeID = @CodeListTypeID,CodeValue = @CodeValue,CodeName = @CodeName, IsDefault = @IsDefault, SortSeq = @SortSeq " +
                                                    "WHERE CodeID = @CodeID ";

        /// <summary>
        /// For Service connections CodeName is cut at the first char(30): if CHARINDEX finds it at
        /// position 4, SUBSTRING keeps characters 1 to 4, the separator included; if it is absent,
        /// NULLIF turns 0 into NULL and COALESCE keeps the whole name. This select also returns
        /// ItemTypeID.
        /// </summary>
        private const string sqlSelectService = "SELECT CodeID, CodeListTypeID, Codevalue, COALESCE(SUBSTRING(CodeName,1,NULLIF(CHARINDEX(char(30),CodeName),0)), CodeName)  AS CodeName, IsDefault, SortSeq, ItemTypeID FROM Codelist ORDER BY CodeListTypeID, SortSeq, CodeName";
        private const string sqlSelectLocal = "SELECT CodeID, CodeListTypeID, Codevalue, CodeName, IsDefault, SortSeq FROM Codelist ORDER BY CodeListTypeID, SortSeq, CodeName";

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            if (_updateType == SQLUpdateType.Insert)
            {
                return sqlInsert;
            }

            return base.SQLStatement(_updateType);
        }

        public CodelistRepo(string _domainID) : base(_domainID) { }

        internal static List<Codelist> FetchAll(RepositoryBase sender, IDbConnection conn, int collID)
        {
            if (sender.ConnectionType == ConnectionType.Service)
            {
                return conn.Query<Codelist>(sqlSelectService).ToList();
            }
            else
            {
                return conn.Query<Codelist>(sqlSelectLocal).ToList();
            }
        }

        public List<Codelist> FetchAll()
        {
            return FetchAll(this, Db, 0);
        }
    }
}
