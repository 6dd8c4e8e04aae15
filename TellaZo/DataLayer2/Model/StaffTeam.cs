/*
 * Staff team with key, code and name; Clone returns a shallow copy that can be edited
 * independently of the original.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("{name}")]
	public class StaffTeam
	{
		public Guid staffTeamUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }

	    public StaffTeam Clone()
	    {
		    return (StaffTeam) MemberwiseClone();
	    }
	}
}
