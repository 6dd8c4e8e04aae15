/*
 * Builds the CsvHelper column layout for exported collection items, turning foreign-key IDs into
 * readable codes and the item number into the collection's accession-number format. The lookup
 * tables and the collection ID live in static fields shared by every map instance. SetCollectionId
 * must run before a map is constructed, because BuildMap reads the format at that point. LoadLists
 * must run before rows are written, because the converters read the lists for each record.
 * BuildMap is public and static so that CollPropagationItemMap can register the same layout on its
 * own map.
 */
using CsvHelper.Configuration;
using SolbeTo.Internal;
using TellaZo.DataLayer2.Helpers;
using LorreLio.BusinessLayer.Post.Pocos;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack.OrmLite;

namespace SolbeTo.Services.ExportMaps
{
    public class CollItemMap : ClassMap<ExportCollItem>
    {
        /// <summary>
        /// These lists are static, so whatever LoadLists last stored applies to every CollItemMap
        /// and CollPropagationItemMap at once.
        /// </summary>
        private static List<CodeList> _codeLists;
        private static List<ItemType> _itemTypes;
        private static List<ItemStatus> _itemStatuses;
        private static List<CollLocation> _locations;
        private static List<LabelType> _labelTypes;
        private static List<Restriction> _restrictions;
        /// <summary>
        /// Read only inside BuildMap, so changing it after a map is built leaves that map's item
        /// number format unchanged.
        /// </summary>
        private static int _collectionId;

        public CollItemMap()
        {
            BuildMap(this);
        }

        /// <summary>
        /// Registers the columns on the given map rather than on this, so other
        /// ClassMap&lt;ExportCollItem&gt; types can share them. Action, ItemNo and ObjectId get
        /// indexes 0, 1 and 2 so they lead each row.
        /// </summary>
        public static void BuildMap(ClassMap<ExportCollItem> map)
        {
           map.Map(m => m.Action).Index(0);
            // Fetched once per build and captured by the ItemNo converter below, so every row
            // reuses the same format without another database call.
            var accNoFormat = PendingChangesHelper.GetAccNoFormat(_collectionId, ServerConnectionStringService.GetForChanges());
            map.Map(m => m.ItemNo).ConvertUsing(args => AccNoFormatHelper.ConvertItemNo(accNoFormat, args.ItemNo.ToString()).ToString()).Name("ItemNo").Index(1);
            map.Map(m => m.ObjectId).Index(2);
            // Each lookup converter scans its loaded list for the matching ID and writes that
            // entry's code. An ID with no entry, say ItemTypeId 7 when no ItemType has ID 7,
            // yields an empty string.
            map.Map(m => m.ItemTypeId).ConvertUsing(arg => _itemTypes.FirstOrDefault(c => c.ItemTypeID == arg.ItemTypeId)?.ItemTypeCode ?? string.Empty).Name("ItemType");
            map.Map(m => m.StatusId).ConvertUsing(arg => _itemStatuses.FirstOrDefault(c => c.StatusID == arg.StatusId)?.StatusCode ?? string.Empty).Name("ItemStatusCode");
            map.Map(m => m.StatusDate).Name("ItemStatusDate");
            map.Map(m => m.StatusPerson).Name("ItemStatusPerson");
            map.Map(m => m.PlaceId).ConvertUsing(arg => _locations.FirstOrDefault(c => c.PlaceID == arg.PlaceId)?.PlaceCodeTree ?? string.Empty).Name("ItemLocation");
            map.Map(m => m.PlaceRef).Name("ItemLocationRef");
            map.Map(m => m.PlaceSubRef).Name("ItemLocationSubRef");
            map.Map(m => m.MapCoordX).Name("ItemCoordLat");
            map.Map(m => m.MapCoordY).Name("ItemCoordLong");
            map.Map(m => m.Altitude).Name("ItemAltitude");
            map.Map(m => m.Condition).Name("ItemCondition");
            map.Map(m => m.SpecimenCount).Name("ItemSpecCount");
            map.Map(m => m.LabelTypeId).ConvertUsing(arg => _labelTypes.FirstOrDefault(c => c.LabelTypeID == arg.LabelTypeId)?.LabelCode ?? string.Empty).Name("LabelTypeCode1");
            map.Map(m => m.LabelStatusId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.LabelStatusId && c.CodeListTypeID == 35)?.CodeValue ?? string.Empty).Name("LabelStatusCode1");
            map.Map(m => m.LabelCount).Name("LabelCount1");
            map.Map(m => m.LabelTypeId2).ConvertUsing(arg => _labelTypes.FirstOrDefault(c => c.LabelTypeID == arg.LabelTypeId2)?.LabelCode ?? string.Empty).Name("LabelTypeCode2");
            map.Map(m => m.LabelStatusId2).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.LabelStatusId2 && c.CodeListTypeID == 35)?.CodeValue ?? string.Empty).Name("LabelStatusCode2");
            map.Map(m => m.LabelCount2).Name("LabelCount2");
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
            map.Map(m => m.Content).Name("ItemContent");
            map.Map(m => m.ChangeUuId).Name("ChangeUuId");
            // The internal ItemId is exported under the ExtItemId header, separate from the
            // formatted ItemNo column.
            map.Map(m => m.ItemId).Name("ExtItemId");
        }

        /// <summary>
        /// Replaces all lookup lists at once. The code lists come from the caller, and the other
        /// five are read in full from the given connection, with each Select loading every row of
        /// its table.
        /// </summary>
        public static void LoadLists(IDbConnection dbConnection, List<CodeList> codeLists)
        {
            _codeLists = codeLists;
            _itemTypes = dbConnection.Select<ItemType>().ToList();
            _itemStatuses = dbConnection.Select<ItemStatus>().ToList();
            _locations = dbConnection.Select<CollLocation>().ToList();
            _labelTypes = dbConnection.Select<LabelType>().ToList();
            _restrictions = dbConnection.Select<Restriction>().ToList();
        }

        /// <summary>
        /// Must be called before constructing CollItemMap or CollPropagationItemMap, since BuildMap
        /// reads this value while the map is built.
        /// </summary>
        public static void SetCollectionId(int collectionId)
        {
            _collectionId = collectionId;
        }

    }
}
