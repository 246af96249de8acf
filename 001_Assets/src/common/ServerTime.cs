using System;
using System.Globalization;

namespace Priralin
{
	// The server's clock, kept as an offset from the device clock; "now" is fixed once per frame by Update().
	public static class ServerTime
	{
		static TimeSpan offset = TimeSpan.Zero;
		static DateTime _now = DateTime.Now;
		static bool _hasTime = false;

		public static DateTime now {
			get { return _now; }
		}

		public static bool hasTime {
			get { return _hasTime; }
		}

		public static void InitServerDateTime(DateTime serverDateTime)
		{
			offset = serverDateTime - DateTime.Now;
			_hasTime = true;
			Update();
		}

		public static void Update()
		{
			_now = DateTime.Now + offset;
		}

		public static string DateTimeToString(DateTime dateTime)
		{
			return dateTime.ToString("o", CultureInfo.InvariantCulture);
		}

		public static bool ParseDateTimeFromString(string s, out DateTime dateTime)
		{
			return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime);
		}
	}
}
