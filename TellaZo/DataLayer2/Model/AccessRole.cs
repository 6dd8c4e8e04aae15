using System;

namespace TellaZo.DataLayer2.Model
{
	/// <summary>
	/// Named access level; its uuid encodes the cumulative rights mask.
	/// </summary>
	public class AccessRole
	{
		public Guid accessRoleUuid { get; set; }
		public string accessRoleName { get; set; }
	}
}
