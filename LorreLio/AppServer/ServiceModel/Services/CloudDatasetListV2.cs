/*
 * Request to /datasetlistv2 with a customer uuid, initials, and public and version flags. The
 * reply holds cloud datasets and offline map entries as two public lists, and each stays null
 * unless the service sets it.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/datasetlistv2")]
	public class CloudDatasetListV2 : IReturn<CloudDatasetListResponseV2>
	{
		public string CustomerUuid { get; set; }
		public string Initials { get; set; }
		public bool IsPublic { get; set; }
		public bool Version4 { get; set; }
		public bool Version5 { get; set; }
	}

	public class CloudDatasetListResponseV2
	{
		public List<CloudDataset> Datasets;
		public List<OfflineMapRedux> Maps;
	}
}
