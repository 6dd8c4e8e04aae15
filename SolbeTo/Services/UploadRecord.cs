using System;
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.Services;

namespace SolbeTo.Services
{
	/// <summary>
	/// One handheld upload as the App Manager lists it: the client side of a DataChanges row.
	/// CollectionName, ModInitFullName and IsSelected are filled in by the screens.
	/// </summary>
	public class UploadRecord
	{
		public string RecordUuid { get; set; }

		public int CollectionId { get; set; }

		public string CollectionName { get; set; }

		public DateTime UploadedDateTime { get; set; }

		public DateTime SyncedUtc { get; set; }

		public string SyncedBy { get; set; }

		/// <summary>
		/// The number of changes the upload holds.
		/// </summary>
		public int Changes { get; set; }

		public string ModInit { get; set; }

		public string ModInitFullName { get; set; }

		public bool IsSelected { get; set; }

		/// <summary>
		/// The records already processed from this upload.
		/// </summary>
		public List<ProcessedRecord> Processed { get; set; } = new List<ProcessedRecord>();
	}
}
