using System;
using System.Linq;
using CsvHelper.Configuration;

namespace SolbeTo.Services.ExportMaps
{
    /// <summary>
    /// Column layout of the NEW* files of a submission. The submission reads their first columns
    /// back by position (PendingChangesHelper): accession year, number and uuid first with the object
    /// id as the eleventh column, the event id and name first for events, the event id first for
    /// entries. The columns are those of the record's own map, the others following in its order.
    /// </summary>
    public static class NewRecordMap
    {
        public static ClassMap Accession()
        {
            return Lead(new CollObjectMap(), "AccYear", "AccNo", "AccUuId", "Action", "TaxonID", "DetDate", "AccTypeId", "DetTypeId", "DetLevelId", "DetPerson", "ObjectId");
        }

        public static ClassMap Event()
        {
            return Lead(new CollEventMap(), "EventID", "EventName");
        }

        public static ClassMap Entry(ClassMap entryMap)
        {
            return Lead(entryMap, "EventID");
        }

        private static ClassMap Lead(ClassMap map, params string[] columns)
        {
            var others = map.MemberMaps.Where(m => !columns.Contains(m.Data.Member.Name)).OrderBy(m => m.Data.Index).ToList();
            foreach (var memberMap in map.MemberMaps)
            {
                var lead = Array.IndexOf(columns, memberMap.Data.Member.Name);
                memberMap.Data.Index = lead >= 0 ? lead : columns.Length + others.IndexOf(memberMap);
            }

            return map;
        }
    }
}
