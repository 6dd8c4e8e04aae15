/*
 * Occupancy frequency lookup that adds an integer score to the usual key, code and name.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class OccupancyFrequency
	{
		public Guid occupancyFrequencyUuid { get; set; }
		public string shortCode { get; set; }
		public int score { get; set; }
		public string name { get; set; }
	}
}
