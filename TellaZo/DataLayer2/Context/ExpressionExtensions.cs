/*
 * Classifies a search string by its % wildcards and strips wildcard characters.
 */
namespace TellaZo.DataLayer2.Context {
	public static class ExpressionExtensions {
		public static WildCardUsage ContainsWildCard(this string value) {
			if (string.IsNullOrEmpty(value)) {
				return WildCardUsage.None;
			}

			// Counts % by length difference: "%ab%" is 4 minus 2, so two, and starts with %,
			// giving StartAndContains; "ab%" gives ContainsOne.
			switch (value.Length - value.Replace("%", string.Empty).Length) {
				case 0:
					return WildCardUsage.None;
				case 1:
					if (value.StartsWith("%")) {
						return WildCardUsage.Start;
					}
					return WildCardUsage.ContainsOne;
				default:
					if (value.StartsWith("%")) {
						return WildCardUsage.StartAndContains;
					}

					return WildCardUsage.ContainsMulti;
			}
		}

		public static string WithoutWildCard(this string value) { return value.Replace("%", string.Empty).Replace("_", string.Empty); }
	}
}
