/*
 * Routeless data class for one device activation: device id and info, active and app-licence
 * flags, a UTC start, an optional UTC end, who activated it, and the asset name and notes.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.Services
{
	public class LicenseActivationRedux
	{
		public string DeviceId { get; set; }
		public string DeviceInfo { get; set; }
		public bool IsActive { get; set; }
		public bool RequireAppLicense { get; set; }
		public DateTime ActiveFromUtc { get; set; }
		public DateTime? ActiveToUtc { get; set; }
		public string ActivatedBy { get; set; }
		public string AssetName { get; set; }
		public string Notes { get; set; }
	}
}
