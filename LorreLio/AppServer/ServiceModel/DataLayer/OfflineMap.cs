/*
 * Describes one offline map file stored for a customer and collection: uuid and version, upload
 * details, display name with attribution fields, the original file name and size, delete, update
 * and public flags, and the last change.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
    public class OfflineMap
    {
        public string MapUuid { get; set; }
        public int Version { get; set; }
        public int CustomerId { get; set; }
        public int CollId { get; set; }
        public DateTime UploadedUtc { get; set; }
        public string UploadedBy { get; set; }
        public string MapName { get; set; }
        public string AttributionName { get; set; }
        public string AttributionNameExtended { get; set; }
        public string AttributionUrl { get; set; }
        public string OriginalFileName { get; set; }
        public long FileSize { get; set; }
        public bool Deleted { get; set; }
        public bool Updated { get; set; }
        public bool IsPublic { get; set; }
        public DateTime LastChangedUtc { get; set; }
        public string LastChangedBy { get; set; }
    }
}
