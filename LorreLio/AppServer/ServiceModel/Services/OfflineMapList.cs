/*
 * Request to /offlinemaplist that accepts both a customer uuid and a numeric customer id, answered
 * by a list of OfflineMap entries.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/offlinemaplist")]
	public class OfflineMapList : IReturn<OfflineMapListResponse>
	{
		public string CustomerUuid { get; set; }
		public int CustomerId { get; set; }
	}

	public class OfflineMapListResponse
	{
		public List<OfflineMap> OfflineMaps { get; set; }
	}
}
