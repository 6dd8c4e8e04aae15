using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A first-level division of a country, such as a state or province (table Country1Div), with
    /// its own divisions in Country2Divs. Its one detail list is Country2Divs.
    /// </summary>
    public class Country1Div : EntityBase
    {
        [Key]
        public int Div1ID { get; set; }

        public string CountryCode { get; set; }
        public string Div1Code { get; set; }
        public string Div1Name { get; set; }

        public List<Country2Div> Country2Divs { get; set; } = new List<Country2Div>();

        /// <summary>
        /// Details(0) is Country2Divs.
        /// </summary>
        public override int DetailCount { get => 1; }

        public override IReadOnlyList<EntityBase> Details(int i)
        {
            return i == 0 ? Country2Divs : null;
        }
    }
}
