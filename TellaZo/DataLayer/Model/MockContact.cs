/*
 * Plain holder pairing an integer ContactId with a ContactName.
 */
namespace TellaZo.DataLayer.Model
{
  public class MockContact
  {
    public int ContactId { get; set; }
    public string ContactName { get; set; }
  }
}
