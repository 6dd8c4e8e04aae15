/*
 * Lookup record of a Guid key, short code and name; the debugger shows it by name.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class AccessionMaterialType
	{
		public Guid accessionMaterialTypeUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
