/*
 * Plain holder of personnel fields, with one computed name.
 */
namespace TellaZo.DataLayer.Model
{
  public class MockPersonnel
  {
    public string Init { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string FullName { get; set; }
    public string Phone { get; set; }
    public string EMail { get; set; }
    public string AnonymizedInit { get; set; }

    /// <summary>
    /// String concatenation treats null as empty, so Firstname "Ann" with a null Lastname gives
    /// "Ann ".
    /// </summary>
    public string FirstAndLastName => Firstname + " " + Lastname;
  }
}
