/*
 * Role grant with four properties marked [Key]: person, collection, module and access level. It
 * also holds a ValidFrom to ValidTo window.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class UserRoleAuth : EntityBase
  {
    [Key]
    public string PersInit { get; set; }

    [Key]
    public int CollID { get; set; }

    [Key]
    public SysModule Module { get; set; }

    [Key]
    public AccessLevel AccLevel { get; set; }

    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
  }
}
