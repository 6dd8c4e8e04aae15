/*
 * Useful life expectancy lookup of key, short code and name, shown by name.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class UsefulLifeExpectancy
	{
		public Guid usefulLifeExpectancyUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
	}
}
