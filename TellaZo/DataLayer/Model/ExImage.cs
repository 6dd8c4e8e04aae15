/*
 * Carries one staged image row as plain auto-properties with no checks and no change notice,
 * unlike Image, so every value is kept exactly as set. ImageDate stays raw text here, where Image
 * wraps it in a StringDate.
 */
using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An image staged in the Iris inbox (table ExImage): the job control columns and the Image
    /// columns; ImageProps describes the picture.
    /// </summary>
    public class ExImage
    {
        public int ExItemID { get; set; }
        public int JobID { get; set; }
        public int ExItemStatus { get; set; }
        public int ExUpdKind { get; set; }
        public int ExSourceRow { get; set; }
        public int ImageID { get; set; }
        /// <summary>
        /// ObjectID and ItemID may be null, but TaxonID may not, so a row with no taxon set still
        /// reads as taxon 0.
        /// </summary>
        public int? ObjectID { get; set; }
        public int? ItemID { get; set; }
        public int TaxonID { get; set; }
        public string ImageType { get; set; }
        public int? StatusType { get; set; }
        public byte[] ImageFull { get; set; }
        public byte[] ImageThumb { get; set; }
        public string ImageProps { get; set; }
        public string Origin { get; set; }
        public string Provider { get; set; }
        public int ImageSizePix { get; set; }
        public int ImageSizeByte { get; set; }
        /// <summary>
        /// DateRange.TryParse reads this only in the "yyyy", "yyyyMM" or "yyyyMMdd" form, after
        /// trimming; any other text gives no date.
        /// </summary>
        public string ImageDate { get; set; }
        public string ImageLibId { get; set; }
        public string ImageURL { get; set; }
        public string ImageUuid { get; set; }
        public int? LicenseID { get; set; }
        public string OrigFilename { get; set; }
        public string Comment { get; set; }
        public string RegInit { get; set; }
        public DateTime RegDate { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
    }
}
