/*
 * Dated measurement of one material, recording who took it, a unit string and nullable decimal
 * sizes, including crown sizes for each compass direction. measurementData is a separate free
 * string, and recordStatus is a nullable int.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class MaterialMeasurement
    {
	    public Guid measurementUuid { get; set; }
		public Guid materialUuid { get; set; }
		public DateTime? measurementDate { get; set; }
		public DateTime? measurementDateTo { get; set; }
		public string measurementRecordedBy { get; set; }
		public string unitOfMeasurement { get; set; }
		public decimal? height { get; set; }
		/// <summary>
		/// Not nullable, so a missing count reads as 0 rather than null.
		/// </summary>
		public int numberOfTrunks { get; set; }
		public decimal? diameter { get; set; }
		public string diameterMeasurementLocation { get; set; }
		public decimal? girth { get; set; }
		public decimal? crownSize { get; set; }
		public decimal? crownSizeNorth { get; set; }
		public decimal? crownSizeSouth { get; set; }
		public decimal? crownSizeEast { get; set; }
		public decimal? crownSizeWest { get; set; }
		public string measurementData { get; set; }
		public int? recordStatus { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
	}
}
