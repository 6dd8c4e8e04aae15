/*
 * Extension that rewrites path dividers in strings, swapping every bullet for a right guillemet.
 */
using System;
using System.Data.SQLite;
using Newtonsoft.Json;
using ServiceStack;
using ServiceStack.OrmLite;

namespace LorreLio.Repositories.SolrivoV2
{
    internal static class ConversionExtensions {
        public static string ReplacePathDivider(this string str)
        {
            // A null string returns null through the null-conditional operator instead of
            // throwing.
            return str?.Replace("•", "»");
        }
    }
}
