/*
 * Risk potential lookup that adds an integer score to its key, code and name.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class RiskPotential
	{
		public Guid riskPotentialUuid { get; set; }
		public string shortCode { get; set; }
		public int score { get; set; }
		public string name { get; set; }
	}
}
