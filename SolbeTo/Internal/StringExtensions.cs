/*
 * String helpers: a numeric test, appending the executing assembly's file version, null-tolerant
 * substring checks, and thin wrappers over Path.Combine and string.Format.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SolbeTo.Internal
{
	public static class StringExtensions
	{
		/// <summary>
		/// Check if the string is numeric
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static bool IsNumeric(this string str)
		{
			double output;
			// Parsing uses the current culture, so separators and exponent forms count as numeric
			// if that culture accepts them. Null returns false.
			return double.TryParse(str, out output);
		}

		/// <summary>
		/// Adds plain appversion
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string AddAppVersion(this string str)
		{
			var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			return str + " - [" + fileVersionInfo.FileVersion + "]";
		}

		public static bool SafeContains(this string str, string search)
		{
			if (string.IsNullOrEmpty(str))
				return false;
			return str.Contains(search);
		}

		public static bool SafeContainsNoCase(this string str, string search)
		{
			if (string.IsNullOrEmpty(str))
				return false;
			// Lower-casing both sides makes the match case-insensitive. A null or empty str
			// returns false before search is touched.
			return str.ToLower().Contains(search.ToLower());
		}

		public static string CombineExt(this string str, string str2)
		{
			return Path.Combine(str, str2);
		}

		public static string FormatExt(this string str, params object[] str2)
		{
			return string.Format(str, str2);
		}
	}
}
