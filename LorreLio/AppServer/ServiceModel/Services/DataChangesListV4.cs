/*
 * Version 4 of the data change query, posted to /datachangesv4. It keeps every V3 request field
 * and adds a ProcessingRecords flag, and its reply has the same shape as V3's.
 */
using System.Collections.Generic;
using ServiceStack;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datachangesv4")]
	public class DataChangesListV4 : IReturn<DataChangesListV4Response>
	{
		public bool AllUsers { get; set; }
		public string UploadedBy { get; set; }
		public string InstitutionUuid { get; set; }
		public bool ReadyRecords { get; set; }
		public bool ProcessedRecords { get; set; }
		public bool PartialRecords { get; set; }
		public bool ProcessingRecords { get; set; }
		public string Culture { get; set; }

	}

	public class DataChangesListV4Response
	{
		/// <summary>
		/// Initialised empty, so Result is never null unless a caller assigns null.
		/// </summary>
		public List<DataChanges> Result { get; set; } = new List<DataChanges>();
		public string Error { get; set; }
	}
}
