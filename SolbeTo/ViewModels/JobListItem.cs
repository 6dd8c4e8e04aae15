/*
 * Holds one job row for display: id, source, status, collection and modification date.
 */
using System;

namespace SolbeTo.ViewModels
{
    public class JobListItem
    {
        public int JobId { get; set; }
        public string SourceName { get; set; }
        public string StatusInfo { get; set; }
        public DateTime JobListModDate { get; set; }
        public string CollectionName { get; set; }
    }
}
