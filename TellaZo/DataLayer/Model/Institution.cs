using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The institution that owns the collections (table Institution). InstUuid is a Guid in text
    /// form.
    /// </summary>
    public class Institution : EntityBase
    {
        [Key]
        public int InstID { get; set; }

        public string InstUuid { get; set; }
        public string InstCode { get; set; }
        public string Instname { get; set; }
        public string Address { get; set; }
        public string PostOffice { get; set; }
        public string CountryCode { get; set; }
        public string ContactPersInit { get; set; }
        public string EMail { get; set; }
        public string WebSiteUrl { get; set; }
        public string Comment { get; set; }
    }
}
