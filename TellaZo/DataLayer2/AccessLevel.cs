using System;

namespace TellaZo.DataLayer2 {
	/// <summary>
	/// Denotes the access level of the value
	/// </summary>
	[Flags]
	public enum AccessLevel {
		/// <summary>
		/// Each level includes the bits of every level below it: Update is 3, Delete is 7, Admin is
		/// 15. A HasFlag(View) check is true for every level except None.
		/// </summary>
		None = 0x0,
		View = 0x1,
		Update = View | 0x2,
		Delete = Update | 0x4,
		Admin = Delete | 0x8,
	}
}
