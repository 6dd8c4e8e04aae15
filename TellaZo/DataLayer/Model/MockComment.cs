/*
 * Plain holder with a single Comment string and no behaviour.
 */
namespace TellaZo.DataLayer.Model
{
  public class MockComment
  {
    public string Comment { get; set; }
  }
}
