/*
 * Group entity keyed by GroupID that points to its parent through a non-nullable GroupIDParent and
 * carries a name, a sort name and a rank ID.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class TaxGroup : EntityBase
  {
    [Key]
    public int GroupID { get; set; }

    public int GroupIDParent { get; set; }
    public string GroupName { get; set; }
    public string SortName { get; set; }
    public int RankID { get; set; }
  }
}
