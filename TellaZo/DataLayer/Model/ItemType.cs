/*
 * Holds an item type keyed by ItemTypeID. Equality, hashing and both operators use only that key,
 * and Clone makes a MemberwiseClone copy.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.EntityFrameworkCore;

// ReSharper disable LocalizableElement
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global
namespace TellaZo.DataLayer.Model {
    public class ItemType : EntityBase, IDeepCloneable<ItemType> {
		[Key]
		public int ItemTypeID { get; set; }
		public string ItemTypeCode { get; set; }
		public string ItemTypeName { get; set; }
		public ItemKindType ItemKindType { get; set; }
		public byte[] ItemImage { get; set; }

		/// <summary>
		/// The copy shares the ItemImage array with the original, so changing its bytes changes
		/// both.
		/// </summary>
		public ItemType Clone() => (ItemType)MemberwiseClone();

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((ItemType)obj);
		}

		protected bool Equals(ItemType other) {
			return ItemTypeID == other.ItemTypeID;
		}

		/// <summary>
		/// The hash is the key itself, so ItemTypeID must not change while the instance sits in a
		/// hash set or dictionary.
		/// </summary>
		public override int GetHashCode() {
			return ItemTypeID;
		}

		public static bool operator ==(ItemType left, ItemType right) => Equals(left, right);
		public static bool operator !=(ItemType left, ItemType right) => !Equals(left, right);
	}
}
