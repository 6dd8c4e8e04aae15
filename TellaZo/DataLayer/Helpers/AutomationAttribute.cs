/*
 * Custom attribute whose only data is a settable CustomName string.
 */
using System;

namespace TellaZo.DataLayer.Helpers
{
  public class AutomationAttribute : Attribute
  {
    public string CustomName { get; set; }
  }
}
