/*
 * Query to /datachangesv3 that filters by one uploader or all users, by institution and by three
 * record-state flags, with a Culture string. The reply carries a DataChanges list and an Error
 * string.
 */
using System.Collections.Generic;
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datachangesv3")]
	public class DataChangesListV3 : IReturn<DataChangesListV3Response>
	{
		public bool AllUsers { get; set; }
		public string UploadedBy { get; set; }
		public string InstitutionUuid { get; set; }
		public bool ReadyRecords { get; set; }
		public bool ProcessedRecords { get; set; }
		public bool PartialRecords { get; set; }
		public string Culture { get; set; }

	}

	public class DataChangesListV3Response
	{
		/// <summary>
		/// Starts as an empty list, so callers see an empty list rather than null unless it is
		/// reassigned.
		/// </summary>
		public List<DataChanges> Result { get; set; } = new List<DataChanges>();
		public string Error { get; set; }
	}
}
