/*
 * One person's access level to one system module at one site, valid between the two required
 * dates.
 */
using System;

namespace TellaZo.DataLayer2.Model
{
	public class UserRoleAuthV2
	{
		public Guid userRoleUuid { get; set; }
		public Guid personUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public SysModule module { get; set; }
		public AccessLevel accessLevel { get; set; }
		public DateTime validFrom { get; set; }
		public DateTime validTo { get; set; }
	}
}
