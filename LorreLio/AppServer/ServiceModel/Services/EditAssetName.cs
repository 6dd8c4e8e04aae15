/*
 * Request to /editassetname that carries one AssetName for a list of device ids of an institution,
 * answered by one result flag.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/editassetname")]
	public class EditAssetName : IReturn<EditAssetNameResponse>
	{
		public List<string> DeviceIds { get; set; }
		public string InstitutionUuid { get; set; }
		public string AssetName { get; set; }
	}

	public class EditAssetNameResponse
	{
		public bool Result { get; set; }
	}
}
