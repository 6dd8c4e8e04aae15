using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A country (table Country) with its first-level divisions in Country1Divs. Its one detail
    /// list is Country1Divs, so repositories write the divisions together with the country.
    /// </summary>
    public class Country : EntityBase
    {
        [Key]
        public string CountryCode { get; set; }

        public string CountryCode2 { get; set; }
        public string CountryNo { get; set; }
        public string CountryName { get; set; }
        public string LocalName { get; set; }
        public string ContinentID { get; set; }

        public List<Country1Div> Country1Divs { get; set; } = new List<Country1Div>();

        /// <summary>
        /// Details(0) is Country1Divs.
        /// </summary>
        public override int DetailCount { get => 1; }

        public override IReadOnlyList<EntityBase> Details(int i)
        {
            return i == 0 ? Country1Divs : null;
        }
    }
}
