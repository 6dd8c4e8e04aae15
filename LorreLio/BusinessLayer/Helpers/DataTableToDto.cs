using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace LorreLio.BusinessLayer.Helpers
{
    public static class DataTableToDto
    {
        /// <summary>
        /// One T per row: each column fills the property of the same name, whatever its case,
        /// converted to the property's type (DBNull gives null or the default); columns without a
        /// property are skipped. With mapUpdateKind, the handheld's UpdateKind column also fills
        /// ExUpdKind, the kind of change of an inbox row: Insert, Update and Delete have the numbers
        /// of the inbox's Add, Update and Delete.
        /// </summary>
        public static List<T> GetList<T>(DataTable table, bool mapUpdateKind) where T : new()
        {
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToList();
            var columns = table.Columns.Cast<DataColumn>()
                .Select(c => (Column: c, Property: properties.FirstOrDefault(p => string.Equals(p.Name, c.ColumnName, StringComparison.OrdinalIgnoreCase))))
                .ToList();
            if (mapUpdateKind && table.Columns.Contains("UpdateKind"))
            {
                var exUpdKind = properties.FirstOrDefault(p => p.Name == "ExUpdKind");
                if (exUpdKind != null)
                {
                    columns.Add((table.Columns["UpdateKind"], exUpdKind));
                }
            }

            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var dto = new T();
                foreach (var (column, property) in columns.Where(c => c.Property != null))
                {
                    property.SetValue(dto, ConvertValue(row[column], property.PropertyType));
                }

                list.Add(dto);
            }

            return list;
        }

        private static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            if (target.IsInstanceOfType(value))
            {
                return value;
            }

            if (target.IsEnum)
            {
                return Enum.ToObject(target, Convert.ToInt64(value));
            }

            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
