using System;
using System.Globalization;

namespace TellaZo.DataLayer2.Utils
{
	/// <summary>
	/// A span of days as Iris writes it in one date string: "yyyy" is a whole year, "yyyyMM" a whole
	/// month and "yyyyMMdd" one day. The handheld holds the same span as a start and an end date.
	/// </summary>
	public class DateRange
	{
		public DateRange(DateTime? startDate, DateTime? endDate)
		{
			StartDate = startDate;
			EndDate = endDate;
		}

		public DateTime? StartDate { get; }

		public DateTime? EndDate { get; }

		/// <summary>
		/// Reads one Iris date string; the range covers the whole year, month or day it names.
		/// </summary>
		public static bool TryParse(string dateString, out DateRange range)
		{
			return TryParse(dateString, dateString, out range);
		}

		/// <summary>
		/// The range starts with the first day that startString names and ends with the last day
		/// that endString names, or, with no endString, the last day of startString.
		/// </summary>
		public static bool TryParse(string startString, string endString, out DateRange range)
		{
			range = null;
			if (!TryParseSpan(startString, out var start, out var startEnd))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(endString) || !TryParseSpan(endString, out _, out var end))
			{
				end = startEnd;
			}

			range = new DateRange(start, end);
			return true;
		}

		/// <summary>
		/// The year of the start date, else of the end date, else 0.
		/// </summary>
		public static int Year(DateTime? startDate, DateTime? endDate)
		{
			return startDate?.Year ?? endDate?.Year ?? 0;
		}

		/// <summary>
		/// The Iris date string of the range: a whole year or month is written short, anything else
		/// as the start day. Null when there is no start date.
		/// </summary>
		public override string ToString()
		{
			if (!StartDate.HasValue)
			{
				return null;
			}

			var start = StartDate.Value.Date;
			var end = EndDate?.Date ?? start;
			if (start.Month == 1 && start.Day == 1 && end == new DateTime(start.Year, 12, 31))
			{
				return start.ToString("yyyy", CultureInfo.InvariantCulture);
			}

			if (start.Day == 1 && end == start.AddMonths(1).AddDays(-1))
			{
				return start.ToString("yyyyMM", CultureInfo.InvariantCulture);
			}

			return start.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}

		private static bool TryParseSpan(string dateString, out DateTime first, out DateTime last)
		{
			first = last = default(DateTime);
			var text = dateString?.Trim();
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			switch (text.Length)
			{
				case 4:
					if (!DateTime.TryParseExact(text, "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out first)) return false;
					last = first.AddYears(1).AddDays(-1);
					return true;
				case 6:
					if (!DateTime.TryParseExact(text, "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out first)) return false;
					last = first.AddMonths(1).AddDays(-1);
					return true;
				case 8:
					if (!DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out first)) return false;
					last = first;
					return true;
			}

			return false;
		}
	}
}
