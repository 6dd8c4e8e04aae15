/*
 * Defines the ServiceStack request routed to /syncactivate with an institution uuid, and its
 * reply: an API key, customer id and licence state.
 */
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/syncactivate")]
    public class SyncActivation : IReturn<SyncActivationResponse>
    {
        public string InstitutionUuId { get; set; }
    }

    public class SyncActivationResponse
    {
        public string ApiKey { get; set; }
        public int CustomerId { get; set; }
        public LicenseState LicenceState { get; set; }
    }
}
