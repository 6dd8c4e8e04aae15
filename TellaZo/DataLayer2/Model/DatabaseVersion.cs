/*
 * Version record whose schema checks all read SchemaVersion and throw
 * DatabaseVersionNotReadyException when it is null or empty, so the record must be loaded before
 * any check is called.
 */
namespace TellaZo.DataLayer2.Model
{
	public class DatabaseVersion
	{
		public int VersionId { get; set; }
		public string AppManagerVersion { get; set; }
		public string HandheldVersion { get; set; }
		public string SchemaVersion { get; set; }
		public string IrisDbVersion { get; set; }


		public bool IsVersion1X()
		{
			if (string.IsNullOrEmpty(SchemaVersion))
			{
				throw new DatabaseVersionNotReadyException();
			}


			// Prefix test: "1.0" and "1.1" give true, and "10.2" gives false because it lacks the
			// "1." prefix.
			return SchemaVersion.StartsWith("1.");
		}


		public bool IsVersion11OrHigher()
		{
			if (string.IsNullOrEmpty(SchemaVersion))
			{
				throw new DatabaseVersionNotReadyException();
			}

			if (SchemaVersion == "1.1")
			{
				return true;
			}


			// Any other non-empty value passes: "2.0" gives true, while "1.0" and "0.0" give
			// false.
			return SchemaVersion != "1.0" && SchemaVersion != "0.0";
		}

		/// <summary>
		/// The handheld writes ItemConditionText on the six-level scale from schema 1.1 on.
		/// </summary>
		public bool HandheldSupportsNewItemCondition()
		{
			// Also throws on a missing SchemaVersion, through IsVersion11OrHigher.
			return IsVersion11OrHigher();
		}

		public bool IsVersion2()
		{
			if (string.IsNullOrEmpty(SchemaVersion))
			{
				throw new DatabaseVersionNotReadyException();
			}

			// "2.1" gives true; "20.0" gives false.
			return SchemaVersion.StartsWith("2.");
		}

	}
}
