using System;

namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// Row of the checklist view over the materials; its context keys it by Uuid.
	/// </summary>
	public class AccessionMaterialAppChecklistView01
	{
		public Guid Uuid { get; set; }
	}
}
