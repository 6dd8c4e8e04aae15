namespace TellaZo.DataLayer2 {
	/// <summary>
	///	ItemCondition
	/// * Critical (1)
	///	* Poor (2)
	///	* Fair (3)
	///	* Normal (4)
	///	* Good (5)
	///	* Excellent (6)
	/// </summary>
	public enum ItemConditionType {
		/// <summary>
		/// Starts at 1, so default(ItemConditionType) is 0 and has no named member.
		/// </summary>
		Critical = 1,
		Poor,
		Fair,
		Normal,
		Good,
		Excellent
	}
}
