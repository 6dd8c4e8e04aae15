/*
 * Upload record giving the uploader's initials and a text summary.
 */
namespace TellaZo.DataLayer2.Model
{
    public class UploadInfo
    {
	    public string uploaderInitials { get; set; }
		public string summary { get; set; }
	}
}
