/*
 * Qualifier lookup keyed by a string code rather than a Guid, shown by name.
 */
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class IdentificationQualifier
	{
		public string identificationQualifierCode { get; set; }
		public string name { get; set; }
	}
}
