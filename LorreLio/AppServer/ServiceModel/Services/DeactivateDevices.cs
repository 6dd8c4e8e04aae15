/*
 * Request to /deactivate that lists device ids of an institution, with the acting PersInit,
 * answered by one success flag.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/deactivate")]
	public class DeactivateDevices : IReturn<DeactivateDevicesResponse>
	{
		public List<string> DeviceIds { get; set; }
		public string InstitutionUuid { get; set; }
		public string PersInit { get; set; }
	}

	public class DeactivateDevicesResponse
	{
		public bool Result { get; set; }
	}
}
