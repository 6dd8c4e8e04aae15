/*
 * Significance rank whose sharing restrictions, target and weight are all held as strings; Clone
 * returns a shallow copy that can be edited without affecting the original.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class SignificanceRank
	{
		public Guid significanceRankUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public string dataSharingRestrictions { get; set; }
		public string target { get; set; }
		public string significanceWeight { get; set; }

		public SignificanceRank Clone()
		{
			return (SignificanceRank)this.MemberwiseClone();
		}
	}
}
