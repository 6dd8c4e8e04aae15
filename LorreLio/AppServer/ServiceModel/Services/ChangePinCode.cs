using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    /// <summary>
    /// Request DTO for the change PIN route; the new PIN replaces the old one only when the old
    /// one is correct.
    /// </summary>
    [Route("/changepincode")]
    public class ChangePinCode : IReturn<ChangePinCodeResponse>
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

        public string OldPinCode { get; set; }

        public string NewPinCode { get; set; }
    }

    public class ChangePinCodeResponse
    {
        public bool Result { get; set; }
    }
}
