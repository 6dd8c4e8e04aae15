/*
 * Country row keyed by a string code, with its other code forms, name and continent.
 */
namespace TellaZo.DataLayer2.Model
{
    public class Country
    {
		public string countryCode { get; set; }
		public string countryCodeISO2 { get; set; }
		public string countryCodeISONum { get; set; }
		public string name { get; set; }
		public string continent { get; set; }
	}
}
