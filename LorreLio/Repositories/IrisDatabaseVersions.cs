/*
 * Answers yes-or-no questions about a database version string, each by exact match, by prefix
 * match or by the numeric last part.
 */
using System;
using System.Linq;

namespace LorreLio.Repositories
{
    public static class IrisDatabaseVersions
    {
        private const string Version364 = "1.2.4";
        private const string Version441 = "1.3.";

        public static bool IsVersion3(string version)
        {
            return version == Version364;
        }

        public static bool IsVersion441OrLater(string version)
        {
            // A prefix test: "1.3.0" and "1.3.17" match, "1.2.99" does not, and a null version
            // throws.
            return version.StartsWith(Version441);
        }

        public static bool UseOldItemCondition(string version)
        {
            if (IsVersion3(version))
            {
                return true;
            }
            else
            {
                // The last dot-separated part must parse as an integer. "1.2.62" gives true, while
                // "1.2.63" and "1.3.5" give false. A last part that is not numeric throws
                // FormatException.
                var parts = version.Split('.');
                var build = Convert.ToInt32(parts.Last());
                // 1.2 until build 63 used the old ItemCondition values
                return (parts[0] == "1" && parts[1] == "2" && build < 63);
            }
        }

        public static bool UseNewRiskFieldsInAssmEntry(string version)
        {
            return !UseOldItemCondition(version);
        }

        public static bool RemoveTrailingDotInEncryptPassword(string version)
        {
            return !IsVersion3(version);
        }
    }
}
