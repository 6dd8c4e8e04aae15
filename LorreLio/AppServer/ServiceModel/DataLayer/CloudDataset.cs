/*
 * Describes one dataset stored in the cloud for a customer and collection. It holds upload
 * details, description, expiry, app database and app versions, visibility, soft and hard delete
 * flags, file size, last change, and free-text notes and groups.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
    public class CloudDataset
	{
		public string DatasetUuid { get; set; }
		public int CustomerId { get; set; }
		public int CollId { get; set; }
		public DateTime UploadedUtc { get; set; }
		public string UploadedBy { get; set; }
		public string DatasetDescription { get; set; }
		public string GardenUrl { get; set; }
		public DateTime ValidUntilUtc { get; set; }
		public string AppDbVersion { get; set; }
		public bool IsPublic { get; set; }
		public bool Deleted { get; set; }
		public bool HardDeleted { get; set; }
		/// <summary>
		/// Int64 lets sizes above the 2 GB range of an int fit.
		/// </summary>
		public Int64 FileSize { get; set; }
		public DateTime LastChangedUtc { get; set; }
		public string LastChangedBy { get; set; }
        public string Notes { get; set; }
        public string Groups { get; set; }
        public string AppVersion { get; set; }
    }
}
