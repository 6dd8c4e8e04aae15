using System;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A place in the collection where items stand (table CollLocation). PlaceKindType comes from
    /// the location's type (CollLocationType) on the server and is stored on the row in a handheld
    /// file.
    /// </summary>
    public class CollLocation : EntityBase
    {
        private double? _cosLat;
        private double? _sinLat;
        private double? _cosLong;
        private double? _sinLong;

        [Key]
        public int PlaceID { get; set; }

        public int PlaceIDParent { get; set; }
        public string PlaceCode { get; set; }
        public string PlaceName { get; set; }
        public string PlaceCodeTree { get; set; }
        public double? MapCoordX { get; set; }
        public double? MapCoordY { get; set; }
        public double? CoordLatDD { get; set; }
        public double? CoordLongDD { get; set; }
        public int? ItemTypeID { get; set; }
        public int? PlaceTypeID { get; set; }
        public LocationKindType? PlaceKindType { get; set; }
        public LocationPublishType? Publish { get; set; }
        public bool Active { get; set; }

        // The handheld columns CosLat, SinLat, CosLong and SinLong are derived from the
        // coordinates as in CollItem: no query reads them, so while a coordinate exists the value
        // is computed from it (degrees to radians), and the stored value is returned otherwise.

        public double? CosLat
        {
            get
            {
                if (CoordLatDD.HasValue)
                    _cosLat = Math.Cos(CoordLatDD.Value * Math.PI / 180.0);
                return _cosLat;
            }
            set { _cosLat = value; }
        }

        public double? SinLat
        {
            get
            {
                if (CoordLatDD.HasValue)
                    _sinLat = Math.Sin(CoordLatDD.Value * Math.PI / 180.0);
                return _sinLat;
            }
            set { _sinLat = value; }
        }

        public double? CosLong
        {
            get
            {
                if (CoordLongDD.HasValue)
                    _cosLong = Math.Cos(CoordLongDD.Value * Math.PI / 180.0);
                return _cosLong;
            }
            set { _cosLong = value; }
        }

        public double? SinLong
        {
            get
            {
                if (CoordLongDD.HasValue)
                    _sinLong = Math.Sin(CoordLongDD.Value * Math.PI / 180.0);
                return _sinLong;
            }
            set { _sinLong = value; }
        }
    }
}
