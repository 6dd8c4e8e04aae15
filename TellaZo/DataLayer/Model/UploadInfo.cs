/*
 * Plain holder carrying only the LogonInit string.
 */
namespace TellaZo.DataLayer.Model
{
  public class UploadInfo
  {
    public string LogonInit { get; set; }
  }
}
