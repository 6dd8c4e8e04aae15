namespace TellaZo.DataLayer2 {
	/// <summary>
	/// This type is synced to data portal code on the server database
	/// Lookup table: lu_iteminventory (code, description)
	/// present (C, Collection currently held at this Assessment Location)
	/// absent (D, Part of the collection that is normally maintained in this Assessment Location but was not present during the last inventory period - may be lost/stolen, damaged beyond repair, or may not have been inventoried during this Assessment.Collectors should make reasonable attempts to locate missing parts.)
	/// Transferred (T, Part of the collection that is normally maintained in this Assessment Location but was legitimately absent due to a transfer/loan to another Location as a result of a processed transaction - for training/mentorship, exchange, or research purposes.Requires a reported transaction - #s only over 2930 are valid - see tblTransaction.)
	/// transitional (S, Part of the collection that is normally maintained in this Assessment Location but was legitimately absent due to a temporary 'permanent' relocation or 'temporary' rotation on premise.)
	/// unknown (O, Part of the collection that is normally maintained in this Assessment Location but was not present greater than 31 days during last move.* Only Staff performing large-scale Collection moves utilize this item status.)
	/// </summary>
	public static class CollectionStatus {
		/// <summary>
		/// These single-letter codes are stored and compared as they are, so changing a value
		/// breaks matching with existing data.
		/// </summary>
		public const string Present = "C";
		public const string Absent = "D";
		public const string Transferred = "T";
		public const string Transitional = "S";
		public const string Unknown = "O";
	}
}
