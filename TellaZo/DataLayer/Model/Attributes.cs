using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Value 1 is not used; the numbers must not be renumbered to close the gap.
    /// </summary>
    public enum DataSourceType
    {
        Accession = 0,
        AccessionItem = 2,
        Image = 3,
        Event = 4,
        EventEntry = 5,
        Inspection = 6,
        InspectionEntry = 7
    }

    /// <summary>
    /// Rows that travel in a briefcase; a null UpdateKind or BriefcaseID means not set.
    /// </summary>
    public interface IBriefcaseData
    {
        int PrimaryID { get; set; }
        UpdateKind? UpdateKind { get; set; }
        int? BriefcaseID { get; set; }
    }

    public interface IModifiedByInfo 
    {
        string ModInit { get; set; }
        DateTime ModDate { get; set; }
    }

    public interface IRecordedByInfo : IModifiedByInfo
    {
        string RegInit { get; set; }
        DateTime RegDate { get; set; }
    }
    /// <summary>
    /// TrackingInfo is not nullable here, unlike IBriefcaseData.UpdateKind.
    /// </summary>
    public interface ITrakingInfo : IModifiedByInfo
    {
        UpdateKind TrackingInfo { get; set; }
    }


    public enum PublishRestriction
    {
        None = 0,
        Locations = 1,
        TaxonAccessionItem = 2,

        /// <summary>
        /// Second names the briefcase code uses: specific locations only; specific taxa,
        /// accessions and items (their coordinates are cleared); and both. OnlyTraitsAndFotos,
        /// for exported datasets, applies all of them.
        /// </summary>
        LocationOnly = Locations,
        SpeciesAndCoordinates = TaxonAccessionItem,
        SpeciesAndLocation = All,
        OnlyTraitsAndFotos = All,

        All = 3
    }

    /// <summary>
    /// Genus is 1 and Family is 2, the same as the TaxGroup rank constants.
    /// </summary>
    public enum TaxGroupRankEnum
    {
        Family = 2,
        Genus = 1
    }
}
