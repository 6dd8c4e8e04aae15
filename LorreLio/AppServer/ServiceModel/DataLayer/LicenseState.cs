using ServiceStack.DataAnnotations;

namespace LorreLio.AppServer.ServiceModel.DataLayer
{
	/// <summary>
	/// Stored as an integer and the ordinals are implicit, so members must not be reordered or have
	/// new ones inserted.
	/// </summary>
	[EnumAsInt]
	public enum LicenseState
	{
        /// <summary>
        /// Database enum for deleted customers (mapped fieldname) - Not TO BE USED ANYMORE
        /// </summary>
        Unknown, // Deleted
		/// <summary>
		/// Ordered has the value 1, because the retired Unknown member still takes 0.
		/// </summary>
		Ordered,
		Active,
		Cancelled
	}
}
