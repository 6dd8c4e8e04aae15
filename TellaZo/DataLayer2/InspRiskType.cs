namespace TellaZo.DataLayer2 {
	/// <summary>
	/// Code	Description
	///0	None
	///1	Low
	///2	Medium
	///3	High
	///4	Serious
	/// </summary>
	public enum InspRiskType {
		/// <summary>
		/// The implicit values 0 to 4 match the listed codes, so do not reorder the members.
		/// </summary>
		None,
		Low,
		Medium,
		High, 
		Serious
	}
}
