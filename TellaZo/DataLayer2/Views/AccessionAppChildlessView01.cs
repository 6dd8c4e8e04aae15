using System;

namespace TellaZo.DataLayer2.Views
{
	/// <summary>
	/// Accession that has no material, keyed by accessionUuid.
	/// </summary>
	public class AccessionAppChildlessView01
	{
		public Guid accessionUuid { get; set; }
		public int updateKind { get; set; }
		public string accessionNumber { get; set; }
		public string scientificName { get; set; }
	}
}
