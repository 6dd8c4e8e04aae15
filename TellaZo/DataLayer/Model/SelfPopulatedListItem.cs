/*
 * Holds one value for a named column's drop-down list. The constructor sets everything except
 * IsSaved, which is the only property that can change afterward. Equality and hashing combine
 * ColumnName and DropDownValue and ignore IsSaved, so a saved item and an unsaved item with the
 * same pair are equal.
 */
namespace TellaZo.DataLayer.Model
{
    public class SelfPopulatedListItem
    {
        public SelfPopulatedListItem(string columnName, string dropDownValue)
        {
            // Each part is wrapped in braces, so column "A" with value "B" gives the key "{A}{B}".
            Key = $"{{{columnName}}}{{{dropDownValue}}}";
            ColumnName = columnName;
            DropDownValue = dropDownValue;
        }

        public string Key { get; }
        public string ColumnName { get; }
        public string DropDownValue { get; }
        public bool IsSaved { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SelfPopulatedListItem) obj);
        }

        protected bool Equals(SelfPopulatedListItem other)
        {
            return string.Equals(ColumnName, other.ColumnName) && string.Equals(DropDownValue, other.DropDownValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the column hash by 397 before the XOR means swapping column and
                // value usually changes the result. The unchecked block lets the product wrap on
                // overflow instead of throwing.
                return ((ColumnName != null ? ColumnName.GetHashCode() : 0) * 397) ^
                       (DropDownValue != null ? DropDownValue.GetHashCode() : 0);
            }
        }

        public static bool operator ==(SelfPopulatedListItem left, SelfPopulatedListItem right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SelfPopulatedListItem left, SelfPopulatedListItem right)
        {
            return !Equals(left, right);
        }
    }
}
