/*
 * Work type lookup of key, short code and name, shown by name in the debugger.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class AssessmentWorkType
	{
		public Guid workTypeUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
