using System;
using System.Globalization;

namespace TellaZo.DataLayer2.Utils
{
	/// <summary>
	/// An Iris date column: the date string as stored ("yyyy", "yyyyMM" or "yyyyMMdd", see
	/// DateRange). IsChanged tells whether DateString differs from the value it was made with.
	/// </summary>
	public class StringDate
	{
		private readonly string _originalDateString;

		public StringDate()
		{
		}

		public StringDate(string dateString)
		{
			DateString = dateString;
			_originalDateString = dateString;
		}

		public StringDate(DateTime date) : this(date.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
		{
		}

		public string DateString { get; set; }

		public bool IsChanged => DateString != _originalDateString;

		/// <summary>
		/// The first day the string names; null when it names none.
		/// </summary>
		public DateTime? Date => DateRange.TryParse(DateString, out var range) ? range.StartDate : null;

		public bool IsValid => Date.HasValue;

		public override string ToString()
		{
			return DateString;
		}
	}
}
