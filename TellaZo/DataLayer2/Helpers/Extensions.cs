/*
 * Compares two objects of one type property by property through reflection. It reports each
 * property whose values differ as a Fields record holding the name and both values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaZo.DataLayer2.Helpers
{
    public static class Extensions
    {
        public static IEnumerable<Fields> Differences<T>(this T val1, T val2, IEnumerable<string> except)
        {
            // Properties come from val1's runtime type, so val1 must not be null; names in except
            // are skipped.
            var props = val1.GetType().GetProperties().Where(f=>!except.Contains(f.Name)).ToList();

            //Floating point
            var list1 = props.Where(f => f.PropertyType.FullName != null && (f.PropertyType.FullName.Contains("System.Double") || f.PropertyType.FullName.Contains("System.Single"))).Select(f => new Fields { Prop = f.Name, A = f.GetValue(val1), B = f.GetValue(val2) }).Where(f => Math.Abs(Convert.ToDouble(f.A) - Convert.ToDouble(f.B)) > 0.00000001).ToList();
            var list2 = props.Where(f => f.PropertyType.FullName == null || (!f.PropertyType.FullName.Contains("System.Double") && !f.PropertyType.FullName.Contains("System.Single"))).Select(f => new Fields { Prop = f.Name, A = f.GetValue(val1), B = f.GetValue(val2) }).Where(f => !Equals(f.A, f.B)).ToList();
            list1.AddRange(list2);
            return list1;
        }

        public static IEnumerable<Fields> Differences<T>(this T val1, T val2)
        {
            return val1.Differences(val2, new List<string>());
        }
    }

    public class Fields
    {
        public string Prop { get; set; }
        public object A { get; set; }
        public object B { get; set; }
    }

    
}
