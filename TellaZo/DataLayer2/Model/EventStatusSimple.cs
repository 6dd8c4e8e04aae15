namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// Status of a checklist or assessment on the handheld; a recorded one is still open (Iris
	/// EventStatus Open).
	/// </summary>
	public enum EventStatusSimple
	{
		recorded = 1
	}
}
