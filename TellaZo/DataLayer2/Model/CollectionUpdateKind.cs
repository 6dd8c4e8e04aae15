namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// updateKind of a row as the dataset is created: not changed on the handheld yet.
	/// </summary>
	public enum CollectionUpdateKind
	{
		Create = 0
	}
}
