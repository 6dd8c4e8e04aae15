/*
 * Damage extent lookup of key, short code and name, shown by name.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class DamageExtent
	{
		public Guid damageExtentUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
