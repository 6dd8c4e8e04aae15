/*
 * Builds and parses accession numbers from a user format string. ParseAccNoFormat turns named
 * tokens into positional placeholders and splits out the bracketed object part. AccNoFull formats
 * an object number from that part, and ItemAccNoFull appends the item and item-type clauses before
 * formatting a full item number. Item numbers are plain integers, or letters in bijective base 26
 * (1 = A, 26 = Z, 27 = AA) when the item clause carries an :A specifier. Formatting failures yield
 * an empty string rather than an exception.
 */
using System;
using System.Text;

namespace TellaZo.DataLayer2.Helpers
{
    public static class AccNoFormatHelper
    {
        /// <summary>
        /// Checks both the named and the positional form, so it works before and after
        /// ParseAccNoFormat rewrites the format.
        /// </summary>
        public static bool UseAlphaItemNo(string _accNoFormat)
        {
            return _accNoFormat.Contains("{5:A}") || _accNoFormat.Contains("{itemno:A}");            
        }

        /// <summary>
        /// Maps 1..26 to A..Z as an offset from code 64; toInt is the inverse, and only uppercase
        /// letters map back into 1..26.
        /// </summary>
        private static string toChar(int i)
        {
            return ((char)(i + 64)).ToString();
        }

        private static int toInt(char c)
        {
            return c - 64;
        }

        private static string Reverse(string s)
        {
            if (s == null || s.Length <= 1)
                return s;
            var charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// Convert int to Hexavigesimal
        /// 
        /// @param i - Integer to convert into hexavigesimal
        /// @return Integer String
        /// 
        public static string NumberToHexavigesimal(int i)
        {
            // Zero and negative numbers have no letter form.
            if (i <= 0)
                return string.Empty;            

            var hexavigesimal = new StringBuilder();

            // Bijective base 26 has no zero digit, so a remainder of 0 becomes Z and borrows 26
            // from i before dividing. 52 gives remainder 0, then i becomes 26 and then 1, so the
            // result is AZ; 27 gives A and then A, so the result is AA.
            while (i > 26)
            {
                var remainder = i % 26;
                if (remainder == 0)
                {
                    i -= 26;
                    hexavigesimal.Insert(0, "Z");
                }
                else
                {
                    hexavigesimal.Insert(0, toChar(remainder));
                }                
                i /= 26;
            }

            return hexavigesimal.Insert(0, toChar(i)).ToString();
        }

        /// Convert Hexavigesimal Number to Integer
        ///  
        /// @param s - Number in Hexavigesimal String
        /// @return Integer
        /// 
        public static int HexavigesimalToNumber(string s)
        {
            var total = 0;
            // After reversing, index i holds the digit of weight 26^i: AZ becomes ZA, giving 1*26
            // + 26 = 52. An empty string gives 0, and null throws on s.Length.
            s = Reverse(s);;
            for (var i = s.Length - 1; i >= 0; i--)
            {
                var c = s[i];
                total += toInt(c) * (int)Math.Pow(26, i);
            }
            return total;
        }

        public static string ItemAccNoFull(string accNoFull, string _itemNoFormat, object _collCode, object _accYear, int _accNo, object _accType, object _provenance, int _itemNo, object _itemType)
        {
            var result = string.Empty;
            string itemNoStr;
            // The letters are computed here, so the :A specifier is removed and the ready string
            // fills index 5.
            if (UseAlphaItemNo(_itemNoFormat))
            {
                _itemNoFormat = _itemNoFormat.Replace("{5:A}", "{5}");
                itemNoStr = NumberToHexavigesimal(_itemNo);
            }
            else
            {
                itemNoStr = _itemNo.ToString();
            }
            
            try
            {
                var accFormat = ExtractFormattingClause(_itemNoFormat, 5);
                var formatType = ExtractFormattingClause(_itemNoFormat, 6);
                // ExtractFormattingClause cannot tell when its clause is missing, so its result is
                // dropped whenever IndexOf finds no such clause.
                var accFormatIndex = _itemNoFormat.IndexOf("{5", System.StringComparison.CurrentCulture);
                if (accFormatIndex < 0)
                    accFormat = string.Empty;
                
                var formatTypeIndex = _itemNoFormat.IndexOf("{6", System.StringComparison.CurrentCulture);
                if (formatTypeIndex < 0)
                    formatType = string.Empty;

                // Appends the item and item-type clauses in the order they appear in the item
                // format; with neither present, the markup is just accNoFull.
                var markup = formatTypeIndex > accFormatIndex ? accNoFull + accFormat + formatType : accNoFull + formatType + accFormat;

                if (_accNo < 0)
                {
                    // A negative accession number is shown as #n+; for example, -3 becomes #3+.
                    result = string.Format(markup, _collCode, _accYear, $"#{Math.Abs(_accNo)}+", _accType, _provenance, itemNoStr, _itemType);
                }
                else
                {
                    result = string.Format(markup, _collCode, _accYear, _accNo, _accType, _provenance, itemNoStr, _itemType);
                }
            }
            catch 
            {
                // Ignore
            }
            return result;
        }

        // Get the part of the format string which relates to items only
        // E.g. .1 -> {5}, .01 -> {5:00}, .A -> {5:A}
        private static string ExtractFormattingClause(string itemNoFormat, int clauseIndex)
        {
            // For {0}-{2}.{5:00} and index 5, the backward walk collects '.' and stops at the '}'
            // of {2}. The forward walk starts after '{5' and adds ':00}', giving .{5:00}.
            var sourceClause = "{" + clauseIndex;
            var result = string.Empty;
            // Find the clause
            var formatClauseIndex = itemNoFormat.IndexOf(sourceClause, System.StringComparison.CurrentCulture);
            // Go back to the previous closing brace
            for (var j = formatClauseIndex - 1; j >= 0; j--)
            {
                if (itemNoFormat.Substring(j, 1) == "}")
                    break;
                result = itemNoFormat.Substring(j, 1) + result;
            }
            result += sourceClause;
            // Go forward to the next closing brace
            for (var j = formatClauseIndex + 2; j < itemNoFormat.Length; j++)
            {
                if (itemNoFormat.Substring(j, 1) == "}")
                {
                    result += "}";
                    break;
                }
                result += itemNoFormat.Substring(j, 1);
            }
            return result;
        }

        public static string AccNoFull(string _accNoFormat, object _collCode, object _accYear, int _accNo, object _accType, object _provenance)
        {
            var result = string.Empty;
            try
            {                
                // Uses the same #n+ form for negative numbers as ItemAccNoFull; a format error,
                // such as a placeholder above {4}, leaves the result empty.
                if (_accNo < 0)
                {
                    result = string.Format(_accNoFormat, _collCode, _accYear, $"#{Math.Abs(_accNo)}+", _accType, _provenance);
                }
                else
                {
                    result = string.Format(_accNoFormat, _collCode, _accYear, _accNo, _accType, _provenance);
                }                
            }
            catch 
            {
                // ignore
            }
            return result;
        }

        public static void ParseAccNoFormat(string _accNoFormat, out string _objectNoFormat, out string _itemNoFormat)
        {
            var formatted = _accNoFormat;
            // {accno and {itemno are replaced without their closing brace so that specifiers
            // survive: {accno:0000} becomes {2:0000} and {itemno:A} becomes {5:A}.
            formatted = formatted.Replace("{collcode}", "{0}");
            formatted = formatted.Replace("{accyear}", "{1}");
            formatted = formatted.Replace("{accno", "{2");
            formatted = formatted.Replace("{acctype}", "{3}");
            formatted = formatted.Replace("{prov}", "{4}");
            formatted = formatted.Replace("{itemno", "{5");
            formatted = formatted.Replace("{itemtype}", "{6}");
            // The object format is the text between the first '[' and the first ']', and without a
            // ']' the length is negative and Substring throws. For example,
            // [{collcode}{accno}].{itemno} gives the object format {0}{2} and the item format
            // {0}{2}.{5}.
            var posOpenBracket = formatted.IndexOf('[') + 1;
            var posCloseBracket = formatted.IndexOf(']') - posOpenBracket;
            _objectNoFormat = formatted.Substring(posOpenBracket, posCloseBracket);
            _itemNoFormat = formatted.Replace("[", string.Empty).Replace("]", string.Empty);
        }

        public static string ConvertItemNo(string accNoFormat, string value)
        {
            // A null value converts to 0 and so to an empty string; non-numeric text throws
            // FormatException.
            if (UseAlphaItemNo(accNoFormat))
                return NumberToHexavigesimal(Convert.ToInt32(value));
            
            return value;
        }

        public static int ConvertItemNoToInt(string accNoFormat, string value)
        {
            if (UseAlphaItemNo(accNoFormat))
                return HexavigesimalToNumber(value);

            return Convert.ToInt32(value);
        }
    }
}
