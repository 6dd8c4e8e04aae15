using System;

namespace TellaZo.DataLayer2.Utils
{
	/// <summary>
	/// Iris records have int ids, handheld rows have Guids. An Iris id travels as a Guid whose first
	/// four bytes hold the id and whose other twelve bytes are zero, so it converts back without loss.
	/// A Guid made by Guid.NewGuid() always has version bits set in those bytes and never converts:
	/// such a Guid marks a row that is new on the handheld.
	/// </summary>
	public static class IntUuIdConverter
	{
		/// <summary>
		/// The Guid of id 0, which is Guid.Empty.
		/// </summary>
		public static readonly Guid ZeroGuid = ToUuId(0);

		public static Guid ToUuId(this int id)
		{
			return new Guid(id, 0, 0, new byte[8]);
		}

		public static Guid? ToUuId(this int? id)
		{
			return id.HasValue ? ToUuId(id.Value) : (Guid?) null;
		}

		public static bool CanConvertToInt(this Guid uuid)
		{
			var bytes = uuid.ToByteArray();
			for (var i = 4; i < bytes.Length; i++)
			{
				if (bytes[i] != 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Throws an ArgumentException for a Guid that holds no Iris id.
		/// </summary>
		public static int ToInt(this Guid uuid)
		{
			if (!CanConvertToInt(uuid))
			{
				throw new ArgumentException($"The uuid {uuid} does not hold an Iris id.", nameof(uuid));
			}

			return BitConverter.ToInt32(uuid.ToByteArray(), 0);
		}

		/// <summary>
		/// Throws an InvalidOperationException when the uuid is null.
		/// </summary>
		public static int ToInt(this Guid? uuid)
		{
			return ToInt(uuid.Value);
		}

		public static int? ToNullableInt(this Guid? uuid)
		{
			return uuid.HasValue ? ToInt(uuid.Value) : (int?) null;
		}
	}
}
