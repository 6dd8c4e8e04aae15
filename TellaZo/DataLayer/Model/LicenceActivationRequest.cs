namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Asks for the licence token that belongs to an activation code.
    /// </summary>
    public class LicenceActivationRequest
    {
        public string ActivationCode { get; set; }
    }
}
