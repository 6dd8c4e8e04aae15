using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    /// <summary>
    /// Asks for a short-lived code with which a device of the customer is activated. PersInit is
    /// the user who asks for it.
    /// </summary>
    [Route("/temporaryactivationcode")]
    public class TemporaryActivationCode : IReturn<TemporaryActivationCodeResponse>
    {
        /// <summary>
        /// Customer IrisUuId Guid
        /// </summary>
        public string CustomerUuId { get; set; }

        public string PersInit { get; set; }
    }

    /// <summary>
    /// Code is empty when Result is false.
    /// </summary>
    public class TemporaryActivationCodeResponse
    {
        public bool Result { get; set; }
        public string Code { get; set; }
    }
}
