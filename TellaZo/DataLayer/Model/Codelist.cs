using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// One entry of an Iris code list (table CodeList); CodeListTypeID names the list. ItemTypeID
    /// is set only for codes kept per item type, and only the server query reads it.
    /// </summary>
    public class Codelist : EntityBase
    {
        [Key]
        public int CodeID { get; set; }

        public int CodeListTypeID { get; set; }
        public string Codevalue { get; set; }
        public string CodeName { get; set; }
        public bool IsDefault { get; set; }
        public short SortSeq { get; set; }
        public int? ItemTypeID { get; set; }
    }
}
