/*
 * Entity keyed by TaxonName, with optional group and parent group IDs and a HasObjects flag.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class TaxonParams : EntityBase
  {
    [Key]
    public string TaxonName { get; set; }

    public int? GroupID { get; set; }
    public int? GroupIDParent { get; set; }
    public bool HasObjects { get; set; }
  }
}
