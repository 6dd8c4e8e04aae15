/*
 * Represents a label type keyed by LabelTypeID. It is compared and hashed only by that key, and
 * ToString returns LabelName for display.
 */
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model {
    public class LabelType : EntityBase {
		[Key]
		public int LabelTypeID { get; set; }
		public string LabelCode { get; set; }
		public string LabelName { get; set; }
		public string LabelDescr { get; set; }
		public int ItemTypeID { get; set; }
		public int? LabelUsage { get; set; }
		
		/// <summary>
		/// A null argument or one of a different runtime type returns false; otherwise only
		/// LabelTypeID decides.
		/// </summary>
		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((LabelType)obj);
		}

		protected bool Equals(LabelType other) {
			return LabelTypeID == other.LabelTypeID;
		}

		public override int GetHashCode() {
			return LabelTypeID;
		}

		public static bool operator ==(LabelType left, LabelType right) => Equals(left, right);
		public static bool operator !=(LabelType left, LabelType right) => !Equals(left, right);

		/// <summary>
		/// Returns null when LabelName is unset.
		/// </summary>
		public override string ToString() => LabelName;
	}
}
