namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The licence token an activation gave; null when the code was not known.
    /// </summary>
    public class LicenceActivationResult
    {
        public string LicenceToken { get; set; }
    }
}
