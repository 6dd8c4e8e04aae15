/*
 * Carries the fields of OfflineMap without its Deleted, Updated and IsPublic flags: uuid, version,
 * customer and collection, name and attribution, upload details, size, last change and original
 * file name.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
    public class OfflineMapRedux
    {
        public string MapUuid { get; set; }
        public int Version { get; set; }
        public int CustomerId { get; set; }
        public int CollId { get; set; }
        public string MapName { get; set; }
        public string AttributionName { get; set; }
        public string AttributionNameExtended { get; set; }
        public string AttributionUrl { get; set; }
        public DateTime UploadedUtc { get; set; }
        public string UploadedBy { get; set; }
        public long FileSize { get; set; }
        public DateTime LastChangedUtc { get; set; }
        public string LastChangedBy { get; set; }
        public string OriginalFileName { get; set; }
    }
}
