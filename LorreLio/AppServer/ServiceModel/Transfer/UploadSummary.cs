using System.Collections.Generic;
using System.Linq;

namespace LorreLio.AppServer.ServiceModel.Transfer
{
	/// <summary>
	/// What the server reports of one upload (the Summary of a DataChanges row): the job lines and
	/// the records each category holds. The lists are never null.
	/// </summary>
	public class UploadSummary
	{
		public List<string> JobSummary { get; set; } = new List<string>();
		public List<string> NewAccessions { get; set; } = new List<string>();
		public List<string> ChangedAccessions { get; set; } = new List<string>();
		public List<string> NewMaterials { get; set; } = new List<string>();
		public List<string> ChangedMaterials { get; set; } = new List<string>();
		public List<string> NewImages { get; set; } = new List<string>();
		public List<string> NewTickets { get; set; } = new List<string>();
		public List<string> ChangedTickets { get; set; } = new List<string>();
		public List<string> NewTicketEntries { get; set; } = new List<string>();
		public List<string> ChangedTicketEntries { get; set; } = new List<string>();
		public List<string> NewAssessments { get; set; } = new List<string>();
		public List<string> ChangedAssessments { get; set; } = new List<string>();
		public List<string> NewAssessmentEntries { get; set; } = new List<string>();
		public List<string> ChangedAssessmentEntries { get; set; } = new List<string>();

		/// <summary>
		/// True when the server listed at least one record of the upload.
		/// </summary>
		public bool HasSummary()
		{
			return new[]
			{
				NewAccessions, ChangedAccessions, NewMaterials, ChangedMaterials, NewImages, NewTickets, ChangedTickets,
				NewTicketEntries, ChangedTicketEntries, NewAssessments, ChangedAssessments, NewAssessmentEntries, ChangedAssessmentEntries
			}.Any(list => list != null && list.Count > 0);
		}
	}
}
