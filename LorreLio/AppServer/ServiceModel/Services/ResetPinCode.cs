using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    /// <summary>
    /// Request DTO for the reset PIN route; the response tells the caller whether the reset went
    /// through.
    /// </summary>
    [Route("/resetpincode")]
    public class ResetPinCode : IReturn<ResetPinCodeResponse> 
    {
        /// <summary>
        /// Customer IrisUuId Guid
        /// </summary>
        public string CustomerUuId { get; set; }

        /// <summary>
        /// Personnel for logon init
        /// </summary>
        public string LogonInit { get; set; } // Pers Init

        /// <summary>
        /// The device id from which this request originated
        /// </summary>
        public string DeviceId { get; set; }
    }

    public class ResetPinCodeResponse
    {
        public bool Result { get; set; }
        /// <summary>
        /// Reported separately from Result so the caller can tell a missing or invalid setup email
        /// apart from other failures.
        /// </summary>
        public bool InvalidEmailInSetup { get; set; }
    }
}
