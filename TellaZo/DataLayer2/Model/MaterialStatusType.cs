/*
 * Status type for a material group, with its grouping names, path and free-text data entry
 * settings; the second class carries a single StatusContext value together with a named context
 * constant.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class MaterialStatusType
    {
	    public Guid statusTypeUuid { get; set; }
		public Guid materialGroupUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public string groupName { get; set; }
		public string namePath { get; set; }
		public string collectionStatus { get; set; }
		public string dataEntrySettings { get; set; }

		public MaterialStatusType Clone()
	    {
		    return (MaterialStatusType) MemberwiseClone();
	    }
	}

    public class MaterialStatusTypeDataEntrySettings
    {
	    /// <summary>
	    /// A StatusContext equal to 1 matches this constant.
	    /// </summary>
	    public const int PROPAGATION_STATUS_CONTEXT = 1;

		public int StatusContext { get; set; }
    }
}
