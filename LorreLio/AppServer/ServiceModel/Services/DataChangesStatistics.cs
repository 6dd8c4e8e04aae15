/*
 * Request to /datachangestatistics for one customer and a StartDate to EndDate range. It is
 * answered by per-uploader items that hold their counts as strings.
 */
using System;
using System.Collections.Generic;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datachangestatistics")]
	public class DataChangesStatistics : IReturn<DataChangesStatisticsResponse>
	{
		public string CustomerUuId { get; set; }
		public string Culture { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}

	public class DataChangesStatisticsResponse
	{
		public List<DataChangesStatisticsItem> Items { get; set; } = new List<DataChangesStatisticsItem>();
		public string Error { get; set; } = string.Empty;
	}

	public class DataChangesStatisticsItem
	{
		public string UploadedBy { get; set; }
		public string Uploads { get; set; }
		public string Changes { get; set; }
		public double Average
		{
			get
			{
				try
				{
					return Math.Round(Convert.ToDouble(Changes) / Convert.ToDouble(Uploads), 2);
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}
	}
}
