/*
 * User entity keyed by PersInit that stores a PasswordHash. IsGuest and Roles are [NotMapped], so
 * they live only in memory, and Roles starts as an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TellaZo.DataLayer.Model
{
  public class UserToken : EntityBase
  {
    [Key]
    public string PersInit { get; set; }
    public string PasswordHash { get; set; }
    [NotMapped]
    public bool IsGuest { get; private set; }

    [NotMapped]
    public List<UserRoleAuth> Roles { get; set; } = new List<UserRoleAuth>();

    /// <summary>
    /// Builds an in-memory guest token with one Admin role on Accessions for collection 1. That
    /// role is valid from the moment of creation until DateTime.MaxValue.
    /// </summary>
    public static UserToken CreateGuest()
    {
      return new UserToken
      {
        IsGuest = true,
        PersInit = "GUEST",
        Roles = new List<UserRoleAuth>
        {
          new UserRoleAuth
          {
            PersInit = "GUEST",
            AccLevel = AccessLevel.Admin,
            CollID = 1,
            Module = SysModule.Accessions,
            ValidFrom = DateTime.Now,
            ValidTo = DateTime.MaxValue
          }
        }
      };
    }
  }
}
