/*
 * Defines how CsvHelper writes each ExportCollEvent as a CSV row, with Action pinned as the first
 * column and the other properties under fixed header names. The event type is written as a code
 * value instead of its numeric ID, looked up among the task-type entries of the code lists held by
 * CollObjectMap.
 */
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;
using System.Linq;
using TellaZo.DataLayer;

namespace SolbeTo.Services.ExportMaps
{
    public class CollEventMap : ClassMap<ExportCollEvent>
    {
        public CollEventMap()
        {
            Map(m => m.Action).Index(0);
            Map(m => m.EventID).Name("EventID");
            Map(m => m.EventKind).Name("EventKind");
            Map(m => m.EventNo).Name("EventNo");
            Map(m => m.EventName).Name("EventName");
            Map(m => m.EventNameFull).Name("EventNameFull");
            // A match needs both the code ID and the TaskType list type. An EventTypeID with no
            // such entry, for example one absent from the list, writes an empty string instead of
            // failing.
            Map(m => m.EventTypeID).ConvertUsing(arg => CollObjectMap.CodeLists.FirstOrDefault(c => c.CodeID == arg.EventTypeID && c.CodeListTypeID == (int) CodeListType.TaskType)?.CodeValue ?? string.Empty).Name("EventType");
            Map(m => m.EventStatus).Name("EventStatus");
            Map(m => m.EventStatusDate).Name("EventStatusDate");
            Map(m => m.EventEntryKind).Name("EventEntryKind");
            Map(m => m.Descr).Name("EventDescr");
            Map(m => m.Priority).Name("EventPriority");
            Map(m => m.OwnerInit).Name("EventOwnerInit");
            Map(m => m.StartDate).Name("EventStartDate");
            Map(m => m.EndDate).Name("EventEndDate");
            Map(m => m.Comment).Name("EventComment");
            Map(m => m.ChangeUuId).Name("ChangeUuId");
        }
    }
}
