/*
 * Defines the /updatesummary request, which names a customer, an upload and a job; the reply
 * returns a summary string.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/updatesummary")]
    public class UpdateDataChangeSummary : IReturn<UpdateDataChangeSummaryResponse>
    {
        public string CustomerUuId { get; set; }
        public string UploadUuId { get; set; }
        /// <summary>
        /// Download |  Summary
        /// </summary>
        public string Job { get; set; }
    }

    public class UpdateDataChangeSummaryResponse
    {
        public string Summary { get; set; }
    }
}
