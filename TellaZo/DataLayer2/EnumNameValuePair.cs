/*
 * Pairs an enum's integer value and type name with display text, and compares pairs by value and
 * type name.
 */
namespace TellaZo.DataLayer2
{
    public class EnumNameValuePair
    {
        public int Value { get; set; }
        public string TypeName { get; set; }
        public string Resource { get; set; }

        public override string ToString()
        {
            return Resource;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A subclass instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((EnumNameValuePair)obj);
        }

        protected bool Equals(EnumNameValuePair other)
        {
            // Resource is ignored, so pairs that differ only in display text still compare equal.
            return Value == other.Value && string.Equals(TypeName, other.TypeName);
        }

        public override int GetHashCode()
        {
            // For Value 2 and a null TypeName: 2*397 = 794, and XOR with 0 gives 794.
            return Value * 397 ^ (TypeName != null ? TypeName.GetHashCode() : 0);
        }

        public static bool operator ==(EnumNameValuePair left, EnumNameValuePair right)
        {
            // Static object.Equals handles null operands before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(EnumNameValuePair left, EnumNameValuePair right)
        {
            return !Equals(left, right);
        }

        public EnumNameValuePair Clone()
        {
            return (EnumNameValuePair)MemberwiseClone();
        }
    }
}
