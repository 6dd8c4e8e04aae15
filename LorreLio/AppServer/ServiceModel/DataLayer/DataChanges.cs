/*
 * Records one upload of changes: its uuid, user, customer, collection, info, status, who uploaded
 * and synced it and when, change count, summary, processed text and partial flag. UploadStatusEnum
 * supplies the status value.
 */
using System;
using ServiceStack.DataAnnotations;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
	/// <summary>
	/// EnumAsInt stores the number, not the name, so existing members must keep their numbers.
	/// </summary>
	[EnumAsInt]
	public enum UploadStatusEnum
	{
		None = 0, 
		Uploaded = 1, 
		Cancelled = 2, 
		Synced = 3, 
		Deleted = 4, 
        /// <summary>
        /// Used by external processing tasks
        /// </summary>
        Processing = 5
    }

	public class DataChanges
	{
		public string UploadUuid { get; set; }

		public int AppUserId { get; set; }

		public int CustomerId { get; set; }

		public int CollId { get; set; }

        /// <summary>
        /// Retired | Formerly required to authenticate against the licence server
        /// </summary>
        public string LicenseToken { get; set; }

		public string UploadInfo { get; set; }

		public UploadStatusEnum UploadStatus { get; set; }

		public string UploadedBy { get; set; }

		public DateTime UploadedUtc { get; set; }

		public string SyncedBy { get; set; }

		public DateTime SyncedUtc { get; set; }

		public int ChangeCount{ get; set; }

        public string Summary { get; set; }

        public string Processed { get; set; }

        /// <summary>
        /// Nullable, so a record can hold no value here at all.
        /// </summary>
        public bool? PartialSubmission { get; set; }
    }
}
