/*
 * Item kinds with implicit values from Unknown 0 to Supplement 7.
 */
namespace TellaZo.DataLayer2 {
	public enum ItemKindType {
		Unknown, Living, Preserved, Tissue, Genetic, Fossil, Observation, Supplement
	}
}
