/*
 * Tests the data-layer helpers on their own, without a database. They cover mapping integer IDs to
 * and from GUIDs, and reading year, month or day date strings as ranges. They also cover building
 * accession and item numbers from a format with letter item numbers, mapping measurement units to
 * codes, and deciding the handheld format from a schema version string.
 */
using System;
using TellaZo.DataLayer2;
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Xunit;

namespace AppManager.Tests
{
    public class IntUuIdConverterTests
    {
        [Fact]
        public void IrisIdsRoundTrip()
        {
            // A negative ID round-trips through its GUID form, both as Guid and as nullable Guid.
            const int id = -3;
            var uuid = IntUuIdConverter.ToUuId(id);

            Assert.True(uuid.CanConvertToInt());
            Assert.Equal(id, uuid.ToInt());
            Assert.Equal(id, ((Guid?) uuid).ToNullableInt());
        }

        [Fact]
        public void NewHandheldUuidsAreNoIrisIds()
        {
            var uuid = Guid.NewGuid();

            Assert.False(IntUuIdConverter.CanConvertToInt(uuid));
            Assert.Throws<ArgumentException>(() => uuid.ToInt());
            // Distinct integers map to distinct GUIDs, checked here for 1 and 256.
            Assert.NotEqual(IntUuIdConverter.ToUuId(1), IntUuIdConverter.ToUuId(256));
        }

        [Fact]
        public void NullStaysNull()
        {
            Assert.Null(IntUuIdConverter.ToUuId((int?) null));
            Assert.Null(((Guid?) null).ToNullableInt());
            // Zero is not treated as null: it maps to ZeroGuid.
            Assert.Equal(IntUuIdConverter.ZeroGuid, IntUuIdConverter.ToUuId(0));
        }
    }

    public class DateRangeTests
    {
        /// <summary>
        /// Each string keeps its precision. A year covers the whole year, and a year and month ends
        /// on that month's last day, leap day included. ToString gives back the original text.
        /// </summary>
        [Theory]
        [InlineData("1998", "1998-01-01", "1998-12-31")]
        [InlineData("200002", "2000-02-01", "2000-02-29")]
        [InlineData("20240305", "2024-03-05", "2024-03-05")]
        public void IrisDateStringsReadAsRangesAndWriteBack(string text, string start, string end)
        {
            Assert.True(DateRange.TryParse(text, out var range));
            Assert.Equal(DateTime.Parse(start), range.StartDate);
            Assert.Equal(DateTime.Parse(end), range.EndDate);
            Assert.Equal(text, range.ToString());
        }

        [Fact]
        public void StartAndEndStringsMakeOneRange()
        {
            // The end "202401" stretches to that month's last day. Because the range then covers
            // exactly one month, ToString shortens it to year and month.
            Assert.True(DateRange.TryParse("20240101", "202401", out var range));
            Assert.Equal(new DateTime(2024, 1, 31), range.EndDate);
            Assert.Equal("202401", range.ToString());

            // With no end string, the end follows the start's precision, so a year string ends on
            // that year's last day.
            Assert.True(DateRange.TryParse("2023", null, out range));
            Assert.Equal(new DateTime(2023, 12, 31), range.EndDate);
        }

        /// <summary>
        /// Rejected inputs are empty text, a two-digit year and a thirteenth month, and each leaves
        /// the range null.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("98")]
        [InlineData("20241301")]
        public void TextThatNamesNoDateIsRejected(string text)
        {
            Assert.False(DateRange.TryParse(text, out var range));
            Assert.Null(range);
            Assert.False(new StringDate(text).IsValid);
        }

        [Fact]
        public void YearAndStringDateFollowTheRange()
        {
            // Year falls back to the end date when there is no start, and returns 0 when both
            // dates are missing.
            Assert.Equal(2001, DateRange.Year(null, new DateTime(2001, 5, 1)));
            Assert.Equal(0, DateRange.Year(null, null));
            Assert.Null(new DateRange(null, null).ToString());

            // A StringDate built from a date holds the full eight-digit string and starts
            // unchanged. Setting its string marks it changed.
            var date = new StringDate(new DateTime(2024, 3, 5));
            Assert.Equal("20240305", date.DateString);
            Assert.Equal(new DateTime(2024, 3, 5), date.Date);
            Assert.False(date.IsChanged);
            date.DateString = "2024";
            Assert.True(date.IsChanged);
        }
    }

    public class AccNoFormatHelperTests
    {
        /// <summary>
        /// This is bijective base 26 with A as 1: 26 is Z, 27 is one 26 plus 1 (AA), and 52 is one
        /// 26 plus 26 (AZ).
        /// </summary>
        [Theory]
        [InlineData(26, "Z")]
        [InlineData(27, "AA")]
        [InlineData(52, "AZ")]
        public void ItemNumbersConvertToLettersAndBack(int number, string letters)
        {
            Assert.Equal(letters, AccNoFormatHelper.NumberToHexavigesimal(number));
            Assert.Equal(number, AccNoFormatHelper.HexavigesimalToNumber(letters));
        }

        [Fact]
        public void FormatsBuildAccessionAndItemNumbers()
        {
            // The bracketed part becomes the accession format, with collection code, year and
            // number as placeholders 0, 1 and 2, and the number padded to four digits. The part
            // after the brackets becomes the item format.
            AccNoFormatHelper.ParseAccNoFormat("[{collcode}-{accyear}.{accno:0000}]{itemno:A}", out var objectFormat, out var itemFormat);
            Assert.Equal("{0}-{1}.{2:0000}", objectFormat);

            var accNoFull = AccNoFormatHelper.AccNoFull(objectFormat, "BG", 1998, 12, null, null);
            Assert.Equal("BG-1998.0012", accNoFull);
            // A negative number skips the four-digit padding and comes out in a different, marked
            // form.
            Assert.Equal("BG-1998.#5+", AccNoFormatHelper.AccNoFull(objectFormat, "BG", 1998, -5, null, null));
            // Item number 2 in the letter item format appends B to the accession number.
            Assert.Equal("BG-1998.0012B", AccNoFormatHelper.ItemAccNoFull(objectFormat, itemFormat, "BG", 1998, 12, null, null, 2, null));

            // The text "28" becomes AB, since 28 is one 26 plus 2.
            Assert.Equal("AB", AccNoFormatHelper.ConvertItemNo(itemFormat, "28"));
            Assert.Equal(28, AccNoFormatHelper.ConvertItemNoToInt(itemFormat, "AB"));
            // A format without a letter item part reads the text as a plain number.
            Assert.Equal(28, AccNoFormatHelper.ConvertItemNoToInt("{0}.{5}", "28"));
        }

        [Fact]
        public void MalformedFormatGivesEmptyNumber()
        {
            // Placeholder 9 has no argument to fill it, so the result is an empty string instead
            // of an exception.
            Assert.Equal(string.Empty, AccNoFormatHelper.AccNoFull("{0}-{9}", "BG", 1998, 1, null, null));
        }
    }

    public class MeasureUnitHelperTests
    {
        [Theory]
        [InlineData(MeasureUnitType.Meter, "m")]
        [InlineData(MeasureUnitType.Foot_decimal, "fd")]
        [InlineData(MeasureUnitType.Foot_inch, "ft")]
        public void UnitsMapToCodesAndBack(MeasureUnitType unit, string code)
        {
            Assert.Equal(code, MeasureUnitHelper.ConvertToString(unit));
            Assert.Equal(code, MeasureUnitHelper.ConvertToString((int) unit));
            Assert.Equal(unit, MeasureUnitHelper.ConvertToEnum(code));
        }

        [Fact]
        public void UnknownUnitsThrow()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => MeasureUnitHelper.ConvertToString(99));
            // "M" is rejected even though "m" is the meter code.
            Assert.Throws<ArgumentOutOfRangeException>(() => MeasureUnitHelper.ConvertToEnum("M"));
        }
    }

    public class DatabaseVersionTests
    {
        /// <summary>
        /// 0.0 matches no format, and 1.0 is 1.x only. 1.1 is both 1.x and 1.1 or higher, and 2.0
        /// is 1.1 or higher and 2 but not 1.x.
        /// </summary>
        [Theory]
        [InlineData("0.0", false, false, false)]
        [InlineData("1.0", true, false, false)]
        [InlineData("1.1", true, true, false)]
        [InlineData("2.0", false, true, true)]
        public void SchemaVersionDecidesTheHandheldFormat(string schema, bool is1X, bool is11OrHigher, bool is2)
        {
            var version = new DatabaseVersion { SchemaVersion = schema };

            Assert.Equal(is1X, version.IsVersion1X());
            Assert.Equal(is11OrHigher, version.IsVersion11OrHigher());
            Assert.Equal(is2, version.IsVersion2());
        }

        [Fact]
        public void UnreadVersionThrows()
        {
            // No schema version is set, so each check throws instead of answering false.
            var version = new DatabaseVersion();

            Assert.Throws<DatabaseVersionNotReadyException>(() => version.IsVersion1X());
            Assert.Throws<DatabaseVersionNotReadyException>(() => version.IsVersion11OrHigher());
            Assert.Throws<DatabaseVersionNotReadyException>(() => version.IsVersion2());
        }
    }
}
