/*
 * Describes a status entity keyed by StatusID. Equality, the hash code and both operators compare
 * only that key, so two separately loaded copies of one row count as equal; Clone gives a shallow
 * member copy.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.EntityFrameworkCore;
// ReSharper disable UnusedMember.Global
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable InconsistentNaming

namespace TellaZo.DataLayer.Model {
	public class ItemStatus : EntityBase, IDeepCloneable<ItemStatus> {
		[Key]
		public int StatusID { get; set; }
		public string StatusCode { get; set; }
		public string StatusText { get; set; }
		public ItemStatusType StatusType { get; set; }
		public ItemStatusContext? StatusContext { get; set; }
		public bool IsDefault { get; set; }
		public int ItemTypeID { get; set; }
		public short SortSeq { get; set; }

		/// <summary>
		/// An instance of a derived type never equals a plain ItemStatus, because the runtime types
		/// must match.
		/// </summary>
		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((ItemStatus)obj);
		}

		protected bool Equals(ItemStatus other) {
			return StatusID == other.StatusID;
		}

		public override int GetHashCode() {
			return StatusID;
		}

		/// <summary>
		/// Static object.Equals returns true for two nulls and false for one null before it calls
		/// the override, so neither operator throws on null.
		/// </summary>
		public static bool operator ==(ItemStatus left, ItemStatus right) => Equals(left, right);
		public static bool operator !=(ItemStatus left, ItemStatus right) => !Equals(left, right);

		public ItemStatus Clone() => (ItemStatus)MemberwiseClone();
		public override string ToString() => StatusText;
	}
}
