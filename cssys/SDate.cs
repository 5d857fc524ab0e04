using System;

namespace cssys
{
	/// <summary>
	/// A date and time, or an offset (a duration) when the year is 0. Offsets keep their months
	/// apart from their days, since a month has no fixed length.
	/// </summary>
	public class SDate
	{
		/// <summary>The order of the three parts of a date: year-month-day or month-day-year.</summary>
		public enum LocationType { YMD, MDY }

		public static LocationType Location { get; set; } = LocationType.YMD;

		/// <summary>Location as text ("YMD" or "MDY").</summary>
		public static string LocationString
		{
			get { return Location.ToString(); }
			set { Location = Enum.Parse<LocationType>(value, true); }
		}

		private readonly int _year, _month, _day, _hour, _minute, _second;

		/// <summary>Now.</summary>
		public SDate() : this(DateTime.Now)
		{
		}

		/// <summary>An offset of ticks.</summary>
		public SDate(long ticks)
		{
			var span = new TimeSpan(ticks);
			_day = span.Days;
			_hour = span.Hours;
			_minute = span.Minutes;
			_second = span.Seconds;
		}

		public SDate(DateTime date) : this(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second)
		{
		}

		/// <summary>The parts as given; a year of 0 makes an offset. Nothing is checked here.</summary>
		public SDate(int year, int month, int day, int hour, int minute, int second)
		{
			_year = year;
			_month = month;
			_day = day;
			_hour = hour;
			_minute = minute;
			_second = second;
		}

		public bool IsFullDate => _year != 0;

		/// <summary>The date of a full date (throws ArgumentOutOfRangeException for an impossible one); an offset from 0001/1/1.</summary>
		public DateTime Date => IsFullDate ? new DateTime(_year, _month, _day, _hour, _minute, _second) : AddTo(DateTime.MinValue);

		/// <summary>The ticks of a full date; for an offset, the ticks it adds to now.</summary>
		public long Ticks
		{
			get {
				if (IsFullDate)
					return Date.Ticks;
				var now = DateTime.Now;
				return AddTo(now).Ticks - now.Ticks;
			}
		}

		private DateTime AddTo(DateTime date, int sign = 1)
		{
			return date.AddMonths(sign * _month).AddDays(sign * _day).Add(sign * new TimeSpan(_hour, _minute, _second));
		}

		public static SDate operator +(SDate s, SDate d)
		{
			if (s.IsFullDate && d.IsFullDate)
				return new SDate(new DateTime(s.Ticks + d.Ticks));
			if (s.IsFullDate)
				return new SDate(d.AddTo(s.Date));
			if (d.IsFullDate)
				return new SDate(s.AddTo(d.Date));
			return Offset(s._month + d._month, new TimeSpan(s._day + d._day, s._hour + d._hour, s._minute + d._minute, s._second + d._second));
		}

		public static SDate operator -(SDate s, SDate d)
		{
			if (s.IsFullDate && d.IsFullDate)
				return Offset(0, s.Date - d.Date);
			if (s.IsFullDate)
				return new SDate(d.AddTo(s.Date, -1));
			if (d.IsFullDate)
				throw new ArgumentOutOfRangeException(nameof(d), "A date can not be taken from an offset.");
			return Offset(s._month - d._month, new TimeSpan(s._day - d._day, s._hour - d._hour, s._minute - d._minute, s._second - d._second));
		}

		private static SDate Offset(int months, TimeSpan span)
		{
			return new SDate(0, months, span.Days, span.Hours, span.Minutes, span.Seconds);
		}

		/// <summary>
		/// A full date (throws ArgumentOutOfRangeException for an impossible one) as Y/M/D or M/D/Y (by Location), with _H:MM:SS when the time is not 0:00:00;
		/// an offset as M/D, D or H:MM:SS parts joined by _ (the caller marks it with @).
		/// </summary>
		public override string ToString()
		{
			var time = $"{_hour}:{_minute:00}:{_second:00}";
			var hasTime = _hour != 0 || _minute != 0 || _second != 0;
			if (IsFullDate) {
				var d = Date;
				var date = Location == LocationType.YMD ? $"{d.Year}/{d.Month}/{d.Day}" : $"{d.Month}/{d.Day}/{d.Year}";
				return hasTime ? date + "_" + time : date;
			}
			if (_month != 0)
				return $"{_month}/{_day}" + (hasTime ? "_" + time : "");
			if (_day != 0)
				return $"{_day}" + (hasTime ? "_" + time : "");
			return time;
		}
	}
}
