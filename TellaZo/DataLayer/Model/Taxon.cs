/*
 * Models a taxon record identified by TaxonID. Equals, GetHashCode and the == and != operators use
 * only that integer, so name, sort name, group IDs and RestrictID play no part in equality. Clone
 * gives a shallow memberwise copy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TellaZo.DataLayer.Model
{
    public class Taxon: EntityBase,IDeepCloneable<Taxon>
    {
        [Key] public int TaxonID { get; set; }

        public string TaxonName { get; set; }

        /// <summary>
        /// This is nullable, so a taxon may carry no RestrictID at all. GroupID and GroupIDParent
        /// are plain ints and default to 0 instead.
        /// </summary>
        public int? RestrictID { get; set; }

        public int GroupID { get; set; }

        public int GroupIDParent { get; set; }

        public string SortName { get; set; }

        public Taxon Clone()
        {
            return (Taxon) MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Taxon) obj);
        }

        protected bool Equals(Taxon other)
        {
            return TaxonID == other.TaxonID;
        }

        public override int GetHashCode()
        {
            return TaxonID.GetHashCode();
        }

        public static bool operator ==(Taxon left, Taxon right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Taxon left, Taxon right)
        {
            return !Equals(left, right);
        }
    }
}
