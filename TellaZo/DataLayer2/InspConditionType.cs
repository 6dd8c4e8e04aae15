namespace TellaZo.DataLayer2 {
	/// <summary>
	///		InspConditionTypeGeneral
	/// * Poor =1
	///	* Fair =2
	///	* Good =3
	///	* Not Applicable =0 - but don't seem to be any in tblInspConditionCode
	/// </summary>
	public enum InspConditionType {
		/// <summary>
		/// Starts at 1, so default(InspConditionType) is 0 and has no named member.
		/// </summary>
		Poor = 1,
		Fair,
		Good
	}
}
