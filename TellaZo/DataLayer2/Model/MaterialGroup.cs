/*
 * Material group with key, code, name and an integer category; Clone returns a shallow copy whose
 * edits leave the original unchanged.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
    public class MaterialGroup
    {
	    public Guid materialGroupUuid { get; set; }
		public string shortCode { get; set; }
		public string name { get; set; }
		public int materialCategory { get; set; }

		public MaterialGroup Clone()
		{
			return (MaterialGroup) this.MemberwiseClone();
		}
	}
}
