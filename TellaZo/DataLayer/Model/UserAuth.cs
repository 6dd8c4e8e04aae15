/*
 * User entity keyed by PersInit that stores a full name, a Password string and an integer CollID.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class UserAuth : EntityBase
  {
    [Key]
    public string PersInit { get; set; }
    public string FullName { get; set; }
    public string Password { get; set; }
    public int CollID { get; set; }
  }
}
