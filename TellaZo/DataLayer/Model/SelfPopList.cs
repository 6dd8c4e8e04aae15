using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  /// <summary>
  ///     This is for auto-populating lists like countries, dynasties, sample preparation, etc.
  ///     whatever open values are and do not need a standardization (at least not now)
  /// </summary>
  public class SelfPopList : NotifiedEntityBase
  {
    /// <summary>
    /// ColumnName groups the values, so one table holds every open list, keyed by SelfPopId.
    /// </summary>
    [Key]
    public int SelfPopId { get; set; }
    public string ColumnName { get; set; }
    public string DropDownValue { get; set; }
  }
}
