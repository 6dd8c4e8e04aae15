/*
 * Defines how exported item records are written as CSV columns with CsvHelper, turning database
 * ids into readable codes. LoadLists reads six lookup tables through OrmLite into static lists,
 * and the converters set up by BuildMap search those lists for each record written. LoadLists
 * therefore has to run before any writing. The lists are shared by every map instance and are
 * replaced whole on each load. An id with no matching lookup row is written as an empty string
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    /// <summary>
    /// Because the lookups are static, a new CollItemMap carries no data of its own and reads the
    /// same lists as any other map built with BuildMap.
    /// </summary>
    public class CollItemMap : ClassMap<ExportCollItem>
    {
        /// <summary>
        /// Holds rows from every code list type, so each lookup that uses it also filters on
        /// CodeListTypeID to pick the intended list.
        /// </summary>
        private static List<CodeList> _codeLists;
        private static List<ItemType> _itemTypes;
        private static List<ItemStatus> _itemStatuses;
        private static List<CollLocation> _locations;
        private static List<LabelType> _labelTypes;
        private static List<Restriction> _restrictions;

        /// <summary>
        /// Adds every column mapping to the given map, so a map other than this class can reuse the
        /// same layout. The first four columns are placed by position and the rest are placed by
        /// header name.
        /// </summary>
        public static void BuildMap(ClassMap<ExportCollItem> map)
        {
            map.Map(m => m.Action).Index(0);
            map.Map(m => m.Repeat).Index(1);
            map.Map(m => m.ItemId).Index(2);
            map.Map(m => m.ObjectId).Index(3);
            // Searches the type list by id for each record written. For example, an id with no
            // ItemType row gives an empty ItemType cell. If LoadLists has not run, the list is
            // null and FirstOrDefault throws.
            map.Map(m => m.ItemTypeId).ConvertUsing(arg => _itemTypes.FirstOrDefault(c => c.ItemTypeID == arg.ItemTypeId)?.ItemTypeCode ?? string.Empty).Name("ItemType");
            map.Map(m => m.StatusId).ConvertUsing(arg => _itemStatuses.FirstOrDefault(c => c.StatusID == arg.StatusId)?.StatusCode ?? string.Empty).Name("ItemStatusCode");
            map.Map(m => m.StatusDate).Name("ItemStatusDate");
            map.Map(m => m.StatusPerson).Name("ItemStatusPerson");
            map.Map(m => m.PlaceId).ConvertUsing(arg => _locations.FirstOrDefault(c => c.PlaceID == arg.PlaceId)?.PlaceCode ?? string.Empty).Name("ItemLocation");
            map.Map(m => m.PlaceRef).Name("ItemLocationRef");
            map.Map(m => m.PlaceSubRef).Name("ItemLocationSubRef");
            map.Map(m => m.CoordLatDD).Name("ItemCoordLat");
            map.Map(m => m.CoordLongDD).Name("ItemCoordLong");
            map.Map(m => m.Altitude).Name("ItemAltitude");
            map.Map(m => m.Condition).Name("ItemCondition");
            map.Map(m => m.SpecimenCount).Name("ItemSpecCount");
            // Two label slots are mapped the same way. Each pairs a label type code, a status code
            // from code list type 35 and a count.
            map.Map(m => m.LabelTypeId).ConvertUsing(arg => _labelTypes.FirstOrDefault(c => c.LabelTypeID == arg.LabelTypeId)?.LabelCode ?? string.Empty).Name("LabelTypeCode1");
            map.Map(m => m.LabelStatusId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.LabelStatusId && c.CodeListTypeID == 35)?.CodeValue ?? string.Empty).Name("LabelStatusCode1");
            map.Map(m => m.LabelCount).Name("LabelCount1");
            map.Map(m => m.LabelTypeId2).ConvertUsing(arg => _labelTypes.FirstOrDefault(c => c.LabelTypeID == arg.LabelTypeId2)?.LabelCode ?? string.Empty).Name("LabelTypeCode2");
            map.Map(m => m.LabelStatusId2).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.LabelStatusId2 && c.CodeListTypeID == 35)?.CodeValue ?? string.Empty).Name("LabelStatusCode2");
            map.Map(m => m.LabelCount2).Name("LabelCount2");
            // A RestrictId with no Restriction row, or a null id that matches nothing, is written
            // as an empty ItemRestrictCode.
            map.Map(m => m.RestrictId).ConvertUsing(arg => _restrictions.FirstOrDefault(c => c.RestrictID == arg.RestrictId)?.RestrictCode ?? string.Empty).Name("ItemRestrictCode");
            map.Map(m => m.PropContainer).Name("PropContainer");
            map.Map(m => m.ItemConsNo).Name("ItemConsNo");
            map.Map(m => m.ExternalRef).Name("ItemExtRef");
            map.Map(m => m.Height).Name("ItemHeight");
            map.Map(m => m.Height).Name("ItemHeight");
            map.Map(m => m.Trunks).Name("ItemTrunks");
            map.Map(m => m.StemDiam).Name("ItemStemDiam");
            map.Map(m => m.StemGirth).Name("ItemStemGirth");
            map.Map(m => m.CrownN).Name("ItemCrownN");
            map.Map(m => m.CrownS).Name("ItemCrownS");
            map.Map(m => m.CrownW).Name("ItemCrownW");
            map.Map(m => m.CrownE).Name("ItemCrownE");
            map.Map(m => m.Comment).Name("ItemComment");
        }

        public CollItemMap()
        {
            BuildMap(this);
        }
        
        /// <summary>
        /// Replaces all six lists from the database, loading each one fully into memory so that
        /// later lookups need no connection. If a query fails partway, the lists already assigned
        /// hold the new rows and the remaining lists keep their earlier contents.
        /// </summary>
        public static void LoadLists(IDbConnection dbConnection)
        {
            _codeLists = dbConnection.Select<CodeList>().ToList();
            _itemTypes = dbConnection.Select<ItemType>().ToList();
            _itemStatuses = dbConnection.Select<ItemStatus>().ToList();
            _locations = dbConnection.Select<CollLocation>().ToList();
            _labelTypes = dbConnection.Select<LabelType>().ToList();
            _restrictions = dbConnection.Select<Restriction>().ToList();
        }
    }
}
