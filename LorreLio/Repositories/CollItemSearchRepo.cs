/*
 * Searches the items of one collection, building a parameterised WHERE clause from whichever
 * filters are set in CollItemSearchParams. The connection type picks the SQL. A service connection
 * joins CollItem with its object, status, taxon name and location tables under the aliases t1 to
 * t5. Any other connection reads the same fifteen columns from the single table CollItem01. Each
 * filter goes through StringBuilderHelper with the alias of the table that holds its column and
 * the isService flag, and its value goes into one shared DynamicParameters, so clause text and
 * bound values are added in step.
 */
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DynamicParameters = Dapper.DynamicParameters;

namespace LorreLio.Repositories
{
    public class CollItemSearchRepo : RepositoryBase
    {
        /// <summary>
        /// Only taxon names with NameStatus = 0 are joined, and the inner joins drop any item that
        /// lacks an object, a status, such a name or a location. The item's own coordinates and its
        /// place's coordinates both come back, the latter kept apart by the aliases PlaceCoordLatDD
        /// and PlaceCoordLongDD.
        /// </summary>
        private const string sqlSelectService =  @"              
            SELECT  t1.ObjectID,
                    t1.ItemID, 
                    t1.ItemAccNoFull, 
                    t4.TaxonName,
                    t5.Placecode, 
                    t5.PlaceName, 
                    t1.CoordLatDD, 
                    t1.CoordLongDD,
                    t5.CoordLatDD AS PlaceCoordLatDD,
                    t5.CoordLongDD AS PlaceCoordLongDD  ,
                    t1.StatusID , 
                    t1.PlaceID, 
                    t2.TaxonID, 
                    t4.GroupID, 
                    t4.GroupIDParent  
            FROM CollItem t1  
                INNER JOIN 
                CollObject t2 ON t1.ObjectID = t2.ObjectID 
                INNER JOIN 
                ItemStatus t3 ON t1.StatusID = t3.StatusID 
                INNER JOIN 
                TaxonName02 t4 ON t2.TaxonID = t4.TaxonID AND t4.NameStatus = 0 
                INNER JOIN 
                CollLocation t5 ON t1.PlaceID = t5.PlaceID 
            ";
        private const string sqlSelectLocal =  @"              
            SELECT  ObjectID,
                    ItemID, 
                    ItemAccNoFull, 
                    TaxonName,
                    Placecode, 
                    PlaceName, 
                    CoordLatDD, 
                    CoordLongDD,
                    PlaceCoordLatDD,
                    PlaceCoordLongDD  ,
                    StatusID , 
                    PlaceID,
                    TaxonID,
                    GroupID,
                    GroupIDParent  
            FROM CollItem01
            ";

        public CollItemSearchRepo(String _domainID) : base(_domainID) {}


        public List<CollItemSearch> SearchFor(CollItemSearchParams options)
        {
            bool isService = (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service);

            StringBuilder whereStmt = new StringBuilder();
            DynamicParameters p = new DynamicParameters();

            // When options is null, no clause and no parameter are added, so the query returns
            // every row of the chosen source, not even limited to one collection.
            if (options != null)
            {
                // always add filter for CollID - required
                StringBuilderHelper.AddWhereStmt(whereStmt, "CollID = @CollID", "t2.", isService);
                // CollID goes first because it is the only filter added with AddWhereStmt, and
                // every later filter is joined on with AddAndStmt.
                p.Add("CollID", options.CollID);

                if (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service)
                {
                    // Already carries its t1. alias, so no prefix or flag is passed. Local
                    // connections get no IsCurrent filter at this point.
                    StringBuilderHelper.AddAndStmt(whereStmt, "t1.IsCurrent <> 0");
                }

                // Each nullable ID filter below is added only when set. A value of 0 is not null,
                // so it still filters.
                if (options.ItemTypeID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "ItemTypeID = @ItemTypeID", "t1.", isService);
                    p.Add("ItemTypeID", options.ItemTypeID);
                }

                if (options.GroupID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "GroupID = @GroupID", "t4.", isService);
                    p.Add("GroupID", options.GroupID);
                }

                if (options.GroupIDParent != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "GroupIDParent = @GroupIDParent", "t4.", isService);
                    p.Add("GroupIDParent", options.GroupIDParent);
                }

                if (options.TaxonID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "TaxonID = @TaxonID", "t2.", isService);
                    p.Add("TaxonID", options.TaxonID);
                }

                if (options.PlaceID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "PlaceID = @PlaceID", "t1.", isService);
                    p.Add("PlaceID", options.PlaceID);
                }

                if (options.ObjectID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "ObjectID = @ObjectID", "t1.", isService);
                    p.Add("ObjectID", options.ObjectID);
                }

                if (options.ItemID != null)
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "ItemID = @ItemID", "t1.", isService);
                    p.Add("ItemID", options.ItemID);
                }

                // Empty or whitespace-only text adds no filter. Otherwise the text is bound
                // through SqlLikeExpression for a LIKE match.
                if (!string.IsNullOrWhiteSpace(options.TaxonName))
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "TaxonName LIKE @TaxonName", "t4.", isService);
                    p.Add("TaxonName", SqlLikeExpression(options.TaxonName));
                }

                if (!string.IsNullOrWhiteSpace(options.ItemAccNoFull))
                {
                    StringBuilderHelper.AddAndStmt(whereStmt, "ItemAccNoFull LIKE @ItemAccNoFull", "t1.", isService);
                    p.Add("ItemAccNoFull", SqlLikeExpression(options.ItemAccNoFull));
                }

                // StatusGroup 0 adds no status filter, and a value not listed here also falls
                // through with none.
                switch (options.StatusGroup)
                {
                    case 0:
                        break;
                    case StatusTypeGroup.Active:
                        StringBuilderHelper.AddAndStmt(whereStmt, "StatusType IN @StatusType", "t3.", isService);
                        // Dapper expands the int array into an IN list, so Active matches
                        // StatusType 1 or 3.
                        p.AddDynamicParams(new { StatusType = new int[] { 1, 3 } });
                        break;
                    case StatusTypeGroup.NotActive:
                        // NotActive matches StatusType 0 and Missing matches 2, each as a single
                        // bound value.
                        StringBuilderHelper.AddAndStmt(whereStmt, "StatusType = @StatusType", "t3.", isService);
                        p.Add("StatusType", 0);
                        break;
                    case StatusTypeGroup.Missing:
                        StringBuilderHelper.AddAndStmt(whereStmt, "StatusType = @StatusType", "t3.", isService);
                        p.Add("StatusType", 2);
                        break;
                }
            }

            // The WHERE text is appended straight after the FROM clause, and both SQL constants
            // end in whitespace so the two join cleanly. buffered: true reads all rows before
            // ToList builds the returned list.
            if (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service)
            {
                return Db.Query<CollItemSearch>(sqlSelectService + whereStmt.ToString(), p, buffered: true).ToList();
            }
            else
            {
                return Db.Query<CollItemSearch>(sqlSelectLocal + whereStmt.ToString(), p, buffered: true).ToList();
            }
        }
    }
}
