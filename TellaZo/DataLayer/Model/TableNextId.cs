/*
 * Plain pair of a table key string and its integer NextId.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class TableNextId
  {
    public string TabKey { get; set; }
    public int NextId { get; set; }
  }
}
