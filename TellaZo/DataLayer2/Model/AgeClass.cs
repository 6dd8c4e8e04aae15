/*
 * Lookup row of key, short code and name, shown by name when debugging.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class AgeClass
	{
		public Guid ageClassUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
