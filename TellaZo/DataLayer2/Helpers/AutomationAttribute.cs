/*
 * Attribute whose only data is a settable CustomName string.
 */
using System;

namespace TellaZo.DataLayer2.Helpers
{
    public class AutomationAttribute : Attribute
    {
        public string CustomName { get; set; }
    }
}
