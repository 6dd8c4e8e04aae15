/*
 * Drop-down value for a named column, keyed by an integer id.
 */
namespace TellaZo.DataLayer2.Model
{
	public class SelfPopListV2
	{
		public int selfPopId { get; set; }
		public string columnName { get; set; }
		public string dropDownValue { get; set; }
	}
}
