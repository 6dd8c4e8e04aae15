using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A second-level division of a country, such as a county or district (table Country2Div),
    /// under the first-level division Div1ID.
    /// </summary>
    public class Country2Div : EntityBase
    {
        [Key]
        public int Div2ID { get; set; }

        public int Div1ID { get; set; }
        public string Div2Code { get; set; }
        public string Div2Name { get; set; }
    }
}
