/*
 * Feature type lookup of Guid key, short code and name.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class FeatureType
    {
	    public Guid featureTypeUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
