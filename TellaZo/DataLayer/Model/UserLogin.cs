namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The licence and app a device logs on with.
    /// </summary>
    public class UserLogin
    {
        public string LicenceToken { get; set; }
        public string AppID { get; set; }
        public string AppVersion { get; set; }
    }
}
