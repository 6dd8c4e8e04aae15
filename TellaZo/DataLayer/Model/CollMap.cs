using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Map settings of a collection (table CollMap): the centre and zoom a map opens at, the
    /// markers, and the datum and format coordinates are given in.
    /// </summary>
    public class CollMap : EntityBase
    {
        [Key]
        public int CollMapID { get; set; }

        public int MapType { get; set; }
        public double? CenterX { get; set; }
        public double? CenterY { get; set; }
        public double? CenterLatDD { get; set; }
        public double? CenterLongDD { get; set; }
        public int? DefaultZoom { get; set; }
        public int MarkerTypeItem { get; set; }
        public int MarkerTypeLoc { get; set; }
        public GeoDatumType GeoDatum { get; set; }
        public CoordFormatType CoordFormat { get; set; }
        public string CoordPrefix { get; set; }
        public AzimuthDistanceType UseAzimDist { get; set; }
    }
}
