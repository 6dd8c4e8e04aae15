namespace TellaZo.DataLayer2 {
	/// <summary>
	/// The numeric values are stored in ticketEntryType and used as filters, so keep them as they
	/// are.
	/// </summary>
	public enum EventEntryKind {
		/// <summary>
		/// An inventory ticket. Synced to nameKind on Movements ticket entries
		///	least holding that is supposed to be at given location - occurrences
		///	last autoInserted 2013-11-18
		/// </summary>
		Accession = 2,
		/// <summary>
		///	serial, description
		///	2	Inventory
		///	3	Item
		///	100	Any
		/// </summary>
		Item = 3,
		Any = 100,
	}
}
