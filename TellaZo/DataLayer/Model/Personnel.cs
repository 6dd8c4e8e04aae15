/*
 * Models a personnel record identified by PersInit alone: Equals, GetHashCode and the == and !=
 * operators compare only that key, so records that differ in names or contact details but share
 * PersInit count as equal. Clone returns a shallow memberwise copy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TellaZo.DataLayer.Model
{
    public class Personnel: EntityBase,IDeepCloneable<Personnel>
    {
        [Key]
        public string PersInit { get; set; }

        public string LogonInit { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }

        /// <summary>
        /// NotMapped keeps this and LastName out of the stored columns, so their values exist only
        /// in memory.
        /// </summary>
        [NotMapped]
        public string FirstName { get; set; }

        [NotMapped]
        public string LastName { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Personnel) obj);
        }

        protected bool Equals(Personnel other)
        {
            return string.Equals(PersInit, other.PersInit);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, which matches string.Equals treating two null keys as equal.
            return PersInit?.GetHashCode() ?? 0;
        }

        public static bool operator ==(Personnel left, Personnel right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Personnel left, Personnel right)
        {
            return !Equals(left, right);
        }

        public Personnel Clone()
        {
            return (Personnel) MemberwiseClone();
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
