/*
 * Request to /listlicenses for an institution, with flags to include active and inactive
 * activations. The reply pairs one AppLicenseRedux summary with a list of LicenseActivationRedux
 * entries.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;
using System;
using System.Collections.Generic;

namespace LorreLio.AppServer.ServiceModel.Services
{
	[Route("/listlicenses")]
	public class ListLicenses : IReturn<ListLicensesResponse>
	{
		public string InstitutionUuid { get; set; }
		public bool IncludeActiveLicenses { get; set; }
		public bool IncludeInactiveLicenses { get; set; }
	}
	public class ListLicensesResponse
	{
		public AppLicenseRedux License { get; set; }
		public List<LicenseActivationRedux> Activations { get; set; }
	}

	/// <summary>
	/// Summary of one licence: its id, LicenseCount and LicenseState, who requested it and when,
	/// its notes, and a UTC validity window from ValidFromUtc to ValidToUtc.
	/// </summary>
	public class AppLicenseRedux
	{
		public int LicenseId { get; set; }
		public int LicenseCount { get; set; }
		public LicenseState LicenseState { get; set; }
		public DateTime RequestedUtc { get; set; }
		public string RequestedBy { get; set; }
		public string LicenseNotes { get; set; }
		public DateTime ValidFromUtc { get; set; }
		public DateTime ValidToUtc { get; set; }
	}
}
