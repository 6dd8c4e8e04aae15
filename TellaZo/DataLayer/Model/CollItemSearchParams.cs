/*
 * Carries search criteria as settable properties with no logic of its own. The numeric, double and
 * bool criteria are nullable, and strings and Event are references, so any of these can be left
 * null.
 */
using TellaZo.Common;
using TellaZo.Common.Enums;


namespace TellaZo.DataLayer.Model
{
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
        /// SearchWithinRadius, CurrentLatDD and CurrentLongDD are independent nullable values, so
        /// nothing in this class forces them to be set together.
        /// </summary>
        public double? SearchWithinRadius { get; set; }

        public double? CurrentLatDD { get; set; }

        public double? CurrentLongDD { get; set; }

        public string PlaceRef { get; set; }

        public CollEvent Event { get; set; }

        /// <summary>
        /// Unlike HasMapCoordinates and HasImages, this bool is not nullable, so a new instance
        /// starts with false.
        /// </summary>
        public bool HasPendingChanges { get; set; }
    }
}
