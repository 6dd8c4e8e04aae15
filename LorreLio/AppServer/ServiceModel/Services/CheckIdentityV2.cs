using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
	/// <summary>
	/// Compares the identity of the customer's Iris database server with the one the cloud holds
	/// for the institution.
	/// </summary>
	[Route("/checkidentityv2")]
	public class CheckIdentityV2 : IReturn<CheckIdentityResponseV2>
	{
		public string InstitutionUuid { get; set; }
		public string IrisDbServerIdentity { get; set; }
	}

	public class CheckIdentityResponseV2
	{
		public bool Success { get; set; }
	}
}
