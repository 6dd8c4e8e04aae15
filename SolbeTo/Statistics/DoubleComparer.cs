using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace SolbeTo.Statistics
{
    /// <summary>
    /// Orders the statistics grid's rows by the number in one column, so "10.5" comes after
    /// "9.25". The column is the sorted column's SortMemberPath, a property of the row; a value
    /// that is not a number counts as 0.
    /// </summary>
    public class DoubleComparer : IComparer
    {
        private readonly string _sortMemberPath;
        private readonly ListSortDirection? _direction;

        public DoubleComparer(string sortMemberPath, ListSortDirection? direction)
        {
            _sortMemberPath = sortMemberPath;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            var result = Value(x).CompareTo(Value(y));
            return _direction == ListSortDirection.Descending ? -result : result;
        }

        private double Value(object row)
        {
            var value = row?.GetType().GetProperty(_sortMemberPath)?.GetValue(row);
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float,
                CultureInfo.InvariantCulture, out var number) ? number : 0;
        }
    }
}
