/*
 * Reads all institutions and supplies their insert statement. The constructor records the
 * Institution table name and, when one is given, switches the repository to a connection the
 * caller supplies. Both fetch methods then run the same ordered select, one synchronously and one
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
    public class InstitutionRepo : RepositoryBase
    {
        /// <summary>
        /// FormatWithTableNames fills {0} with the table name. Rows come back ordered by InstID.
        /// </summary>
        private const string sql = "SELECT InstID, InstUuid, InstCode, InstName, Address, PostOffice, CountryCode, ContactPersInit, EMail, WebSiteUrl, Comment FROM {0} ORDER BY InstID ";

        private const string sqlInsert = @"INSERT INTO Institution(InstID, InstUuid, InstCode, InstName, Address, PostOffice, CountryCode, ContactPersInit, EMail, WebSiteUrl, Comment) VALUES(@InstID, @InstUuid, @InstCode, @InstName, @Address, @PostOffice, @CountryCode, @ContactPersInit, @EMail, @WebSiteUrl, @Comment) ";

		private const string sqlUpdate = @"UPDATE Institution SET InstID=@InstID, InstUuid=@InstUuid, InstCode=@InstCode, InstName=@InstName, Address=@Address, PostOffice=@PostOffice, CountryCode=@CountryCode, ContactPersInit=@ContactPersInit, EMail=@EMail, WebSiteUrl=@WebSiteUrl, Comment=@Comment WHERE InstID=@InstID";

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }

		public InstitutionRepo(string domainId, IDbConnection externalConnection = null) : base(domainId)
        {
            if (ConnectionType == ConnectionType.STANDARD)
            {
                TableName.Add(nameof(Institution));
            }
            else
            {
                TableName.Add(nameof(Institution));
            }

            // Only a non-null connection is passed to SetExternalConnection; with null, the
            // constructor makes no change to the connection.
            if (externalConnection != null)
                SetExternalConnection(externalConnection);
        }


        public List<Institution> FetchAll()
        {
            return Db.Query<Institution>(FormatWithTableNames(sql)).ToList<Institution>();
        }

        /// <summary>
        /// Awaits Dapper's QueryAsync and returns its sequence as it is, without copying it into a
        /// list as FetchAll does.
        /// </summary>
        public async Task<IEnumerable<Institution>> FetchAllAsync()
        {
            return await Db.QueryAsync<Institution>(FormatWithTableNames(sql));
        }
    }
}
