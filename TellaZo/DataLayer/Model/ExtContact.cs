namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An external contact of Iris (table ExtContact), by id and code.
    /// </summary>
    public class ExtContact
    {
        public int ContactID { get; set; }
        public string ContactCode { get; set; }
    }
}
