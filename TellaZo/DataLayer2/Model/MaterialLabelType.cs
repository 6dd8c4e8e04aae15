/*
 * Label type belonging to one material group, with free-text data entry settings; Clone returns a
 * shallow copy whose changes leave the original alone.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class MaterialLabelType
    {
	    public Guid materialLabelTypeUuid { get; set; }
		public Guid materialGroupUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public string description { get; set; }
		public string dataEntrySettings { get; set; }

		public MaterialLabelType Clone()
	    {
		    return (MaterialLabelType) MemberwiseClone();
	    }
	}
}
