/*
 * Label status option with key, value and title; Clone gives a shallow copy that is independent of
 * the original.
 */
using System;
using System.Diagnostics;

namespace TellaZo.DataLayer2.Model
{
	[DebuggerDisplay("title")]
    public class MaterialLabelStatus
    {
		public Guid labelStatusUuid { get; set; }
		public string value { get; set; }
		public string title { get; set; }


	    public MaterialLabelStatus Clone()
	    {
		    return (MaterialLabelStatus) MemberwiseClone();
	    }
	}
}
