namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Filter of a location search: the locations of one collection that can hold items of one
    /// item type.
    /// </summary>
    public class CollLocationsParams
    {
        public int CollID { get; set; }
        public int ItemTypeID { get; set; }
    }
}
