using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace SolbeTo.Statistics
{
    /// <summary>
    /// Orders the statistics grid's rows by the whole number in one column, so "10" comes after
    /// "9". The column is the sorted column's SortMemberPath, a property of the row; a value that
    /// is not a number counts as 0.
    /// </summary>
    public class IntComparer : IComparer
    {
        private readonly string _sortMemberPath;
        private readonly ListSortDirection? _direction;

        public IntComparer(string sortMemberPath, ListSortDirection? direction)
        {
            _sortMemberPath = sortMemberPath;
            _direction = direction;
        }

        public int Compare(object x, object y)
        {
            var result = Value(x).CompareTo(Value(y));
            return _direction == ListSortDirection.Descending ? -result : result;
        }

        private int Value(object row)
        {
            var value = row?.GetType().GetProperty(_sortMemberPath)?.GetValue(row);
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var number) ? number : 0;
        }
    }
}
