namespace TellaZo.DataLayer2 {
	/// <summary>
	/// Synchronized to DB values
	/// </summary>
	public enum EventStatus {
		/// <summary>
		/// Completed is 0 and Open is 1, and these must stay in step with stored values.
		/// </summary>
		Completed, Open,
	}
}
