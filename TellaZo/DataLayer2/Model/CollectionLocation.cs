/*
 * Place within a collection site, arranged as a tree through parentCollectionLocationUuid, with
 * optional coordinates and an optional active period; marked Serializable for .NET serialization.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	[Serializable]
    public class CollectionLocation
    {
		public Guid collectionLocationUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public string shortCode { get; set; }
		public string shortCodePath { get; set; }
		public string name { get; set; }
		public Guid parentCollectionLocationUuid { get; set; }
		public double? decimalLatitude { get; set; }
		public double? decimalLongitude { get; set; }
		/// <summary>
		/// The sine and cosine values are stored beside the coordinates; setting decimalLatitude or
		/// decimalLongitude does not update them.
		/// </summary>
		public double? sinDecimalLatitude { get; set; }
		public double? sinDecimalLongitude { get; set; }
		public double? cosDecimalLatitude { get; set; }
		public double? cosDecimalLongitude { get; set; }
		public double? altitude { get; set; }
		public DateTime? activeFromUTC { get; set; }
		public DateTime? activeToUTC { get; set; }
		public Guid? materialGroupUuid { get; set; }
	    
	    /// <summary>
	    /// Shallow copy; all properties are value types or strings, so the copy can be edited on
	    /// its own.
	    /// </summary>
	    public CollectionLocation Clone()
	    {
		    return (CollectionLocation) MemberwiseClone();
	    }
	}
}
