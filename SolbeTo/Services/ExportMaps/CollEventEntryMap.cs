/*
 * Defines the CSV column layout for exported event entries with CsvHelper. Each property is bound
 * to a named column, and the kind and status integers are written as the names of their
 * TellaZo.DataLayer enum members rather than as numbers.
 */
using System;
using System.Linq;
using LorreLio.BusinessLayer.Post.Pocos;

namespace SolbeTo.Services.ExportMaps
{
    public class CollEventEntryMap : CsvHelper.Configuration.ClassMap<ExportCollEventEntry>
    {
        public CollEventEntryMap()
        {
            // Action is pinned to the first column by index and, unlike every other column here,
            // has no header name.
            Map(m => m.Action, true).Index(0,-1);
            Map(m => m.EventEntryID, true).Name("EntryID");
            Map(m => m.EventID, true).Name("EventID");
            Map(m => m.EntryKind, true).Name("EntryKind").ConvertUsing(ConvertEntryKind);
            Map(m => m.EntryName, true).Name("EntryName");
            Map(m => m.EntryStatus, true).Name("EntryStatus").ConvertUsing(ConvertEntryStatus);
            Map(m => m.EntryInfo1, true).Name("EntryInfo1");
            Map(m => m.EntryInfo2, true).Name("EntryInfo2");
            Map(m => m.Comment, true).Name("EntryComment");
            Map(m => m.SortSeq, true).Name("EntrySort");
            Map(m => m.ChangeUuId, true).Name("ChangeUuId");
        }

        /// <summary>
        /// A null status gives an empty cell, while a number that is not a defined member of the
        /// enum makes Enum.GetName return null.
        /// </summary>
        private string ConvertEntryStatus(ExportCollEventEntry arg)
        {
            if (arg.EntryStatus.HasValue)
            {
                var entryStatus = (TellaZo.DataLayer.EventEntryStatus)arg.EntryStatus.Value;
                return Enum.GetName(typeof(TellaZo.DataLayer.EventEntryStatus), entryStatus);
            }

            return string.Empty;
        }

        /// <summary>
        /// EntryKind is cast with no null check, so each row is expected to carry a kind.
        /// </summary>
        private string ConvertEntryKind(ExportCollEventEntry arg)
        {
            var entryKind = (TellaZo.DataLayer.EventEntryKind)arg.EntryKind;
            return Enum.GetName(typeof(TellaZo.DataLayer.EventEntryKind), entryKind);
        }
    }
}
