/*
 * Grants one person one access role at one collection site for a UTC active period, with both ends
 * of the period required.
 */
using System;


namespace TellaZo.DataLayer2.Model
{
	public class UserAccessRole
    {
	    public Guid userAccessRoleUuid { get; set; }
		public Guid personUuid { get; set; }
		public Guid accessRoleUuid { get; set; }
		public Guid collectionSiteUuid { get; set; }
		public DateTime activeFromUTC { get; set; }
		public DateTime activeToUTC { get; set; }
    }
}
