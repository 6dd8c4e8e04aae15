namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Filter of an image search; a null id does not filter. IncludeFullImage also reads the full
    /// picture, not only the thumbnail.
    /// </summary>
    public class ImageParams
    {
        public int? ObjectID { get; set; }
        public int? ImageID { get; set; }
        public bool IncludeFullImage { get; set; }
    }
}
