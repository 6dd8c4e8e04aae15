/*
 * Models a restriction record identified by the integer RestrictID. Equality, hashing and the ==
 * and != operators look only at that key, so instances with the same ID but different codes, names
 * or flags compare equal. Clone gives a shallow memberwise copy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TellaZo.DataLayer.Model
{
    public class Restriction: EntityBase
    {
        [Key] public int RestrictID { get; set; }

        public string RestrictCode { get; set; }

        public string RestrictName { get; set; }

        public BlockType BlockType { get; set; }

        public bool? IsDefault { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Publish and Usage are nullable, so either can hold no RestrictType value at all.
        /// </summary>
        public RestrictType? Publish { get; set; }
        public RestrictType? Usage { get; set; }

        protected bool Equals(Restriction other)
        {
            return RestrictID == other.RestrictID;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means an instance of a subclass never equals a plain
            // Restriction, even when the IDs match.
            if (obj.GetType() != GetType()) return false;
            return Equals((Restriction) obj);
        }

        public override int GetHashCode()
        {
            return RestrictID.GetHashCode();
        }

        public static bool operator ==(Restriction left, Restriction right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Restriction left, Restriction right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return RestrictName;
        }

        public Restriction Clone()
        {
            return (Restriction) MemberwiseClone();
        }
    }
}
