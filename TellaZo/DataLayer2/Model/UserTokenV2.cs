/*
 * Signed-in user with identity, password hash and role list; only CreateGuest can set IsGuest,
 * because its setter is private.
 */
using System;
using System.Collections.Generic;
using TellaZo.DataLayer2.Utils;

namespace TellaZo.DataLayer2.Model
{
	public class UserTokenV2
	{
		public Guid PersonUuid { get; set; }
		public string Initials { get; set; }
		public string PasswordHash { get; set; }
		public bool IsGuest { get; private set; }
		/// <summary>
		/// Starts as an empty list, so a new token can take roles through Add without a null check.
		/// </summary>
		public List<UserRoleAuthV2> Roles { get; set; } = new List<UserRoleAuthV2>();
		public static UserTokenV2 CreateGuest(Guid collectionSiteUuid)
		{
			var userToken = new UserTokenV2();
			userToken.IsGuest = true;
			userToken.Initials = "GUEST";
			userToken.PersonUuid = IntUuIdConverter.ZeroGuid;
			// The guest gets Admin level on Accessions for the given site alone, from the current
			// local time until DateTime.MaxValue.
			userToken.Roles.Add(new UserRoleAuthV2{ personUuid = IntUuIdConverter.ZeroGuid, 
				accessLevel = AccessLevel.Admin, collectionSiteUuid = collectionSiteUuid, module = SysModule.Accessions, 
				validFrom = DateTime.Now, validTo = DateTime.MaxValue});

			return userToken;
		}
	}
}
