/*
 * Media item optionally linked to a taxon, an accession or a material. It holds the raw content
 * bytes, a thumbnail and metadata such as EXIF text, size, creator, rights and location, plus
 * approval and change stamps. Approval time is kept as a string, while insert and change times are
 * DateTimes.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	public class Multimedia
	{
		public Guid multimediaUuid { get; set; }
		public Guid? taxonUuid { get; set; }
		public Guid? accessionUuid { get; set; }
		public Guid? materialUuid { get; set; }
		public string dataSourcePrimaryKey { get; set; }
		public string type { get; set; }
		public string format { get; set; }
		public byte[] thumbnail { get; set; }
		public byte[] content { get; set; }
		public string exifData { get; set; }
		public int? numberOfBytes { get; set; }
		public int? numberOfPixels { get; set; }
		public string identifier { get; set; }
		public string description { get; set; }
		public DateTime? created { get; set; }
		public DateTime? createdTo { get; set; }
		public string creator { get; set; }
		public int? ranking { get; set; }
		public string rightsHolder { get; set; }
		public string license { get; set; }
		public string decimalLatitude { get; set; }
		public string decimalLongitude { get; set; }
		public string originalFilename { get; set; }
		public string notes { get; set; }
		public string digitalAssetIdentity { get; set; }
		public string recordStatus { get; set; }
		public string approvedBy { get; set; }
		public string approvedUTC { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
	    public int updateKind { get; set; }

	    /// <summary>
	    /// Shallow copy: the clone shares the same thumbnail and content byte arrays, so writing
	    /// into an array's bytes shows through both objects, while assigning a new array to either
	    /// one does not.
	    /// </summary>
	    public Multimedia Clone()
	    {
		    return (Multimedia) MemberwiseClone();
	    }
	}
}
