using System.ComponentModel;

namespace SolbeTo.Statistics
{
    /// <summary>
    /// Orders the statistics grid's rows by the whole number in one column, so "10" comes after
    /// "9": the numbers of a count column compare as DoubleComparer compares them.
    /// </summary>
    public class IntComparer : DoubleComparer
    {
        public IntComparer(string sortMemberPath, ListSortDirection? direction)
            : base(sortMemberPath, direction)
        {
        }
    }
}
