using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A collection of the institution (table Collection) with its numbering formats and map.
    /// CollUuid is a Guid in text form; CollMapID is null for a collection without a map.
    /// </summary>
    public class Collection : EntityBase
    {
        [Key]
        public int CollID { get; set; }

        public string CollCode { get; set; }
        public string CollUuid { get; set; }
        public string CollName { get; set; }
        public AccNoType AccNoType { get; set; }
        public string AccNoFormat { get; set; }
        public string ObjectNoFormat { get; set; }
        public string ItemNoFormat { get; set; }
        public MeasureUnitType MeasureUnit { get; set; }
        public CollType CollType { get; set; }
        public string ItemTypes { get; set; }
        public int? CollMapID { get; set; }
    }
}
