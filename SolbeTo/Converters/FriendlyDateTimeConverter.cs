/*
 * Turns a DateTime bound in WPF into short relative text, such as seconds, minutes, hours or days
 * ago, using format strings from the resources. Values more than 30 days old show the full local
 * date instead. A null value gives the no-dataset text, the 2000-01-01 value gives an empty
 * string, and a value that is not a DateTime is returned unchanged. Converting back always yields
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SolbeTo.Properties;
using ServiceStack;

namespace SolbeTo.Converters
{
	public class FriendlyDateTimeConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return Resources.NoDataset;
			try
			{
				var val = (DateTime)value;
                
                // Null datetime should be String.Empty
                if(val == DateTime.Parse("2000-01-01"))
                {
                    return string.Empty;
                }

                // The value is moved to local time before it is subtracted from DateTime.Now, so
                // both sides use one clock. For example, 90 minutes ago gives Days 0, Hours 1 and
                // Minutes 30, which takes the hours-and-minutes format.
                var localVal = val.ToLocalTime();
				var diff = DateTime.Now - localVal;

				//over a month
				if (diff.Days > 30)
					return localVal.ToString(CultureInfo.CurrentCulture);

				//same day
				if (diff.Days == 0)
				{
					//same hour
					if (diff.Hours == 0)
					{
						if (diff.Minutes > 0)
						{
							if (diff.Minutes == 1)
								return Resources.FriendlyDateTimeConverter7.Fmt(diff.Minutes);
							return Resources.FriendlyDateTimeConverter1.Fmt(diff.Minutes);
						}

						// Under a minute, 0 or 1 seconds reads as just now.
						if (diff.Seconds <= 1)
							return Resources.FriendlyDateTimeConverterJustNow;
						return Resources.FriendlyDateTimeConverter2.Fmt(diff.Seconds);
					}

					// One hour and one minute has its own format; any other nonzero minute count
					// shows hours and minutes together.
					if ((diff.Hours == 1) && (diff.Minutes == 1))
						return Resources.FriendlyDateTimeConverter9.Fmt(diff.Hours, diff.Minutes);

					if (diff.Minutes > 0)
						return Resources.FriendlyDateTimeConverter3.Fmt(diff.Hours, diff.Minutes);

					if (diff.Hours == 1)
						return Resources.FriendlyDateTimeConverter6.Fmt(diff.Hours);

					return Resources.FriendlyDateTimeConverter4.Fmt(diff.Hours);
				}

				//day diff
				if (diff.Days == 1)
					return Resources.FriendlyDateTimeConverter8.Fmt(diff.Days);

				return Resources.FriendlyDateTimeConverter5.Fmt(diff.Days);
			}
			catch (InvalidCastException)
			{
				return value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
    }

}
