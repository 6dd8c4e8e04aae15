/*
 * Describes one flat search row read from the CollObject_HH01 table, plus a separate class of
 * filter values with matching names. The row mixes item fields with place, taxon, group and status
 * data, and carries the same four trigonometric coordinate terms as CollItem. Nearly every value
 * is nullable, including the item id.
 */
using TellaZo.DataLayer;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TellaZo.DataLayer.Model
{
    [Table("CollObject_HH01")]
    public class CollItemSearch
    {


        /// <summary>
        /// ObjectID is the key, while ItemID and ItemNo are nullable.
        /// </summary>
        [Key]
        public int ObjectID { get; set; }

        public int? ItemNo { get; set; }
        public int? ItemID { get; set; }
        public string ItemAccNoFull { get; set; }

        //from plant
        public string TaxonName { get; set; }
        public string Placecode { get; set; }
        public string PlaceCodeTree { get; set; }
        public string PlaceName { get; set; }

        public double? CoordLatDD { get; set; }
        public double? CoordLongDD { get; set; }

        public double? PlaceCoordLatDD { get; set; }
        public double? PlaceCoordLongDD { get; set; }


        public int? StatusID { get; set; }
        /// <summary>
        /// StatusDate is a plain string here, not the StringDate type CollItem uses.
        /// </summary>
        public string StatusDate { get; set; }
        public string StatusText { get; set; }

        public int? PlaceID { get; set; }
        public int? TaxonID { get; set; }
        public int? GroupID { get; set; }
        public int? GroupIDParent { get; set; }
        public int? ItemTypeID { get; set; }


        public int? StatusType { get; set; }

        //group
        public int? CollID { get; set; }

        /// <summary>
        /// These mirror CollItem's four derived terms, the cosine and sine of latitude and
        /// longitude.
        /// </summary>
        public double? CosLat { get; set; }
        public double? SinLat { get; set; }

        public double? CosLong { get; set; }
        public double? SinLong { get; set; }

        public string PlaceRef { get; set; }




        public int? CollItemUpdateKind { get; set; }
        public int? CollObjectUpdateKind { get; set; }
    }



    /// <summary>
    /// Every id filter is nullable, and HasPendingChanges is the only plain bool.
    /// </summary>
    public class CollItemSearchParams
    {
        public int? CollID { get; set; }
        public int? ItemID { get; set; }
        public int? ObjectID { get; set; }
        public int? ItemNo { get; set; }
        public string ItemAccNoFull { get; set; }
        public int? ItemTypeID { get; set; }
        public int? PlaceID { get; set; }
        public string PlaceCodeTree { get; set; }
        public string TaxonName { get; set; }
        public int? TaxonID { get; set; }
        public int? GroupID { get; set; }
        public int? GroupIDParent { get; set; }
        public StatusTypeGroup StatusGroup { get; set; }
        public bool? HasMapCoordinates { get; set; }
        public bool? HasImages { get; set; }

        /// <summary>
        /// Radius and current position are held as three separate nullable values.
        /// </summary>
        public double? SearchWithinRadius { get; set; }
        public double? CurrentLatDD { get; set; }
        public double? CurrentLongDD { get; set; }

        public string PlaceRef { get; set; }

        public CollEvent Event { get; set; }

        public bool HasPendingChanges { get; set; }

    }



}
