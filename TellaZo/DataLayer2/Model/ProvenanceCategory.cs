/*
 * Provenance lookup keyed by a string code; isDefault is nullable, so it can be true, false or
 * unset.
 */
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class ProvenanceCategory
	{
		public string provenanceCategoryCode { get; set; }
		public string name { get; set; }
		public bool? isDefault { get; set; }

	    public ProvenanceCategory Clone()
	    {
		    return (ProvenanceCategory) MemberwiseClone();
	    }
	}
}
