/*
 * Two routeless data classes for device activations. V2 extends the first activation record with a
 * last login time and the last app version, and View01 adds customer and licence keys to those
 * same fields.
 */
using System;

namespace LorreLio.AppServer.ServiceModel.Services
{
	public class LicenseActivationReduxV2
	{
		public string DeviceId { get; set; }
		public string DeviceInfo { get; set; }
		public bool IsActive { get; set; }
		public bool RequireAppLicense { get; set; }
		public DateTime ActiveFromUtc { get; set; }
		public DateTime? ActiveToUtc { get; set; }
		public DateTime? LastLoginUtc { get; set; }
		public string ActivatedBy { get; set; }
		public string AssetName { get; set; }
		public string Notes { get; set; }
		public string LastAppVersion { get; set; }
	}

	/// <summary>
	/// Carries CustomerId, LicenseId and CustomerUuid next to the V2 activation fields, so each row
	/// names the customer and licence it belongs to.
	/// </summary>
	public class LicenseActivationReduxView01
	{
		public int CustomerId { get; set; }
		public int LicenseId { get; set; }
		public string CustomerUuid { get; set; }
		public string DeviceId { get; set; }
		public string DeviceInfo { get; set; }
		public bool IsActive { get; set; }
		public bool RequireAppLicense { get; set; }
		public DateTime ActiveFromUtc { get; set; }
		public DateTime? ActiveToUtc { get; set; }
		public DateTime? LastLoginUtc { get; set; }
		public string ActivatedBy { get; set; }
		public string AssetName { get; set; }
		public string Notes { get; set; }
		public string LastAppVersion { get; set; }

	}   
}
