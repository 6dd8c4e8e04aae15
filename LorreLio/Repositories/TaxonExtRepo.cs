/*
 * Returns one flattened record per matching name by joining each taxon to its NameStatus 0 name
 * row and to that name's group. The group name is exposed as Genus and the group's NameSort as
 * SortName. Rows are ordered by SortName, then TaxonID.
 */
using System.Collections.Generic;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;

namespace LorreLio.Repositories
{
    public class TaxonExtRepo : RepositoryBase
    {
        #region SQL
        /// <summary>
        /// Inner joins drop any taxon that lacks a NameStatus 0 name or a matching group. A taxon
        /// with several such names yields several rows.
        /// </summary>
        private const string selectSql = "SELECT t0.TaxonID, t1.TaxonName, t1.GroupID, t2.GroupIDParent, t2.GroupName as Genus, t1.Species, t1.InfraType1, t1.InfraName1, t1.Cultivar, t2.NameSort AS SortName\r\nFROM Taxon t0\r\nJOIN TaxonName t1 ON t0.TaxonID = t1.TaxonID  AND t1.NameStatus = 0 \r\nJOIN TaxGroup t2 ON t1.GroupID = t2.GroupID ORDER BY t2.NameSort, t0.TaxonID";
        #endregion

        public TaxonExtRepo(string domainID)
            : base(domainID)
        {
        }
        public List<TaxonExt> FetchAll()
        {
            return Db.Query<TaxonExt>(selectSql).ToList();
        }
    }
}
