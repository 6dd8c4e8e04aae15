namespace TellaZo.DataLayer2 {
	/// <summary>
	/// Code	Description
	///0	None
	///1	Small
	///2	Medium
	///3	Large
	///4	Serious
	/// </summary>
	public enum InspDamageType {
		/// <summary>
		/// The implicit values 0 to 4 match the listed codes, so do not reorder the members.
		/// </summary>
		None,
		Small,
		Medium,
		Large,
		Serious
	}
}
