/*
 * Configuration entity keyed by SysKey, with a value, a description, an integer access setting and
 * an application version constant.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class SysConfig : EntityBase
  {
    public const string APPDBVER = "1.0.1";

    [Key]
    public string SysKey { get; set; }
    public string SysValue { get; set; }
    public string SysDescr { get; set; }
    public int SysAccess { get; set; }
  }


}
