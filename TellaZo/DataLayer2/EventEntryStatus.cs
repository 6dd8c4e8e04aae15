/*
 * Entry states with implicit values: Completed 0, Open 1, Excluded 2.
 */
namespace TellaZo.DataLayer2 {
	public enum EventEntryStatus {
		Completed, Open, Excluded,
	}
}
