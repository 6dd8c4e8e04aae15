/*
 * One line of an assessment, linked to its parent by assessmentUuid and optionally to an accession
 * or a material. Sizes are nullable decimals measured in the unit named by unitOfMeasurement.
 * Graded judgements such as conditions, damage extents and risk potentials are stored as optional
 * Guid references rather than as names. Clone gives a separate copy that can be edited on its own.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class AssessmentEntry
    {
	    public Guid assessmentEntryUuid { get; set; }
		public Guid assessmentUuid { get; set; }
		public int assessmentEntryType { get; set; }
		public Guid? accessionUuid { get; set; }
		public Guid? materialUuid { get; set; }
		public DateTime? assessmentDate { get; set; }
		public DateTime? assessmentDateTo { get; set; }
		public string title { get; set; }
		public string assessedAsScientificName { get; set; }
		public string assessedInCollectionLocation { get; set; }
		public int? status { get; set; }
		public DateTime? statusChangedDate { get; set; }
		public DateTime? followUpBy { get; set; }
		public Guid? retentionCategoryUuid { get; set; }
		public Guid? amenityClassUuid { get; set; }
		public Guid? ageClassUuid { get; set; }
		public Guid? safeUsefulLifeExpectancyUuid { get; set; }
		public Guid? physicalConditionUuid { get; set; }
		public Guid? structuralConditionUuid { get; set; }
		public string unitOfMeasurement { get; set; }
		public decimal? height { get; set; }
		/// <summary>
		/// Nullable here, so an entry with no trunk count holds null rather than 0.
		/// </summary>
		public int? numberOfTrunks { get; set; }
		public decimal? diameter { get; set; }
		public string diameterMeasurementLocation { get; set; }
		public decimal? girth { get; set; }
		public decimal? crownSize { get; set; }
		public decimal? crownSizeNorth { get; set; }
		public decimal? crownSizeSouth { get; set; }
		public decimal? crownSizeEast { get; set; }
		public decimal? crownSizeWest { get; set; }
		public decimal? rootProtectionArea { get; set; }
		public Guid? failureRiskPotentialUuid { get; set; }
		public Guid? damageRiskPotentialUuid { get; set; }
		public Guid? riskOccupancyFrequencyUuid { get; set; }
		/// <summary>
		/// Stored as given; nothing in this class derives it from the three risk Guids above.
		/// </summary>
		public int? riskScore { get; set; }
		public string riskNotes { get; set; }
		public Guid? rootDamageExtentUuid { get; set; }
		public Guid? stemDamageExtentUuid { get; set; }
		public Guid? branchDamageExtentUuid { get; set; }
		public Guid? decayDamageExtentUuid { get; set; }
		public Guid? diseaseDamageExtentUuid { get; set; }
		public string diseaseDescription { get; set; }
		public Guid? pestDamageExtentUuid { get; set; }
		public string pestDescription { get; set; }
		/// <summary>
		/// Held as one string, not as a collection of Guids.
		/// </summary>
		public string workRecommendationUuids { get; set; }
		public int? workPriority { get; set; }
		public string workDescription { get; set; }
		public string notes { get; set; }
		public int? sort { get; set; }
		public string insertedBy { get; set; }
		public DateTime insertedUTC { get; set; }
		public string changedBy { get; set; }
		public DateTime changedUTC { get; set; }
		public int updateKind { get; set; }

	    /// <summary>
	    /// Shallow copy through MemberwiseClone; every property is a value type, a nullable value
	    /// type or an immutable string, so changing a property on the copy never changes the
	    /// original.
	    /// </summary>
	    public AssessmentEntry Clone()
	    {
		    return (AssessmentEntry) MemberwiseClone();
	    }
	}
}
