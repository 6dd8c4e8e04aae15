namespace TellaZo.DataLayer2 {
	/// <summary>
	///  TicketPriorityType
	///	* High (3), Medium (2), Low (1), none (0)
	/// </summary>
	public enum EventPriority {
		/// <summary>
		/// Implicit values run from None at 0 to High at 3, so the order of members matters.
		/// </summary>
		None, Low, Medium, High
	}
}
