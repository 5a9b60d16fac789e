// Stand-in for enova365: Soneta.Types, the value types of durations, days, periods and amounts.
using System.Collections;
using System.Globalization;

namespace Soneta.Types
{
    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption) => Caption = caption;
        public string Caption { get; }
    }

    /// <summary>A duration or a time of day in minutes; Empty is a distinct "no value" that counts as zero.</summary>
    public readonly struct Time : IEquatable<Time>
    {
        private const int EmptyValue = int.MinValue;
        private readonly int minutes;

        private Time(int minutes) => this.minutes = minutes;
        public Time(int hours, int minutes) : this(hours * 60 + minutes) { }

        public static readonly Time Zero = new Time(0);
        public static readonly Time Empty = new Time(EmptyValue);
        public static readonly Time Midnight = new Time(24 * 60);

        private int Minutes => minutes == EmptyValue ? 0 : minutes;
        public double TotalHours => Minutes / 60.0;
        public static bool ZeroOrEmpty(Time t) => t.Minutes == 0;

        public static Time operator +(Time a, Time b) => new Time(a.Minutes + b.Minutes);
        public static Time operator -(Time a, Time b) => new Time(a.Minutes - b.Minutes);
        public static Time operator -(Time a) => new Time(-a.Minutes);
        public static Time operator *(Time a, double factor) => new Time((int)Math.Round(a.Minutes * factor));
        public static bool operator <(Time a, Time b) => a.Minutes < b.Minutes;
        public static bool operator >(Time a, Time b) => a.Minutes > b.Minutes;
        public static bool operator <=(Time a, Time b) => a.Minutes <= b.Minutes;
        public static bool operator >=(Time a, Time b) => a.Minutes >= b.Minutes;
        public static bool operator ==(Time a, Time b) => a.minutes == b.minutes;
        public static bool operator !=(Time a, Time b) => a.minutes != b.minutes;
        public bool Equals(Time other) => minutes == other.minutes;
        public override bool Equals(object obj) => obj is Time t && Equals(t);
        public override int GetHashCode() => minutes;

        public override string ToString()
        {
            if (minutes == EmptyValue) return "";
            var m = Math.Abs(minutes);
            return $"{(minutes < 0 ? "-" : "")}{m / 60}:{m % 60:00}";
        }
    }

    /// <summary>A day; Empty comes before every other day.</summary>
    public readonly struct Date : IEquatable<Date>, IComparable<Date>
    {
        private readonly int day; // days since 0001-01-01 plus one; 0 is Empty

        private Date(int day) => this.day = day;
        public Date(int year, int month, int day) : this((int)(new DateTime(year, month, day).Ticks / TimeSpan.TicksPerDay) + 1) { }

        public static readonly Date Empty = default;
        private DateTime DateTime => new DateTime((day - 1) * TimeSpan.TicksPerDay);

        public int Year => DateTime.Year;
        public int Month => DateTime.Month;
        public int Day => DateTime.Day;
        public DayOfWeek DayOfWeek => DateTime.DayOfWeek;
        public Date FirstWeekDay => this - ((int)DayOfWeek + 6) % 7;
        public Date FirstDayYear() => new Date(Year, 1, 1);
        public Date LastDayYear() => new Date(Year, 12, 31);

        public static Date operator ++(Date d) => new Date(d.day + 1);
        public static Date operator +(Date d, int days) => new Date(d.day + days);
        public static Date operator -(Date d, int days) => new Date(d.day - days);
        internal int Number => day;
        public static bool operator <(Date a, Date b) => a.day < b.day;
        public static bool operator >(Date a, Date b) => a.day > b.day;
        public static bool operator <=(Date a, Date b) => a.day <= b.day;
        public static bool operator >=(Date a, Date b) => a.day >= b.day;
        public static bool operator ==(Date a, Date b) => a.day == b.day;
        public static bool operator !=(Date a, Date b) => a.day != b.day;
        public int CompareTo(Date other) => day.CompareTo(other.day);
        public bool Equals(Date other) => day == other.day;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => day;
        public override string ToString() => day == 0 ? "" : DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>A closed range of days.</summary>
    public readonly struct FromTo : IEquatable<FromTo>, IEnumerable<Date>
    {
        public FromTo(Date from, Date to)
        {
            From = from;
            To = to;
        }

        public static readonly FromTo Empty = default;
        public Date From { get; }
        public Date To { get; }
        public int Days => this == Empty ? 0 : To.Number - From.Number + 1;

        public static FromTo Year(Date date) => new FromTo(date.FirstDayYear(), date.LastDayYear());
        public bool Contains(FromTo other) => other != Empty && other.From >= From && other.To <= To;

        public FromTo Intersection(FromTo other)
        {
            var from = From > other.From ? From : other.From;
            var to = To < other.To ? To : other.To;
            return this == Empty || other == Empty || from > to ? Empty : new FromTo(from, to);
        }

        public static FromTo operator *(FromTo a, FromTo b) => a.Intersection(b);
        public YearMonth ToYearMonth() => new YearMonth(From);
        public Periods ToPeriods() => Periods.New(this);

        public IEnumerator<Date> GetEnumerator()
        {
            if (this == Empty) yield break;
            for (var d = From; d <= To; d++) yield return d;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static bool operator ==(FromTo a, FromTo b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(FromTo a, FromTo b) => !(a == b);
        public bool Equals(FromTo other) => this == other;
        public override bool Equals(object obj) => obj is FromTo f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(From, To);
        public override string ToString() => this == Empty ? "" : $"{From}...{To}";
    }

    /// <summary>A range cut into consecutive pieces.</summary>
    public class Periods : IEnumerable<FromTo>
    {
        private readonly List<FromTo> pieces;

        private Periods(List<FromTo> pieces) => this.pieces = pieces;
        public static Periods New(FromTo fromTo) => new Periods(new List<FromTo> { fromTo });

        /// <summary>Cuts the piece that holds the day so that a new piece starts on that day.</summary>
        public Periods Add(Date date)
        {
            var result = new List<FromTo>();
            foreach (var p in pieces)
            {
                if (p.From < date && date <= p.To)
                {
                    result.Add(new FromTo(p.From, date - 1));
                    result.Add(new FromTo(date, p.To));
                }
                else
                    result.Add(p);
            }
            return new Periods(result);
        }

        public Periods BreakByMonth()
        {
            var result = this;
            foreach (var p in pieces)
                for (var ym = new YearMonth(p.From) + 1; ym.FirstDay <= p.To; ym += 1)
                    result = result.Add(ym.FirstDay);
            return result;
        }

        public IEnumerator<FromTo> GetEnumerator() => pieces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public readonly struct YearMonth
    {
        private readonly int index; // year * 12 + month - 1

        private YearMonth(int index) => this.index = index;
        public YearMonth(int year, int month) : this(year * 12 + month - 1) { }
        public YearMonth(Date date) : this(date.Year, date.Month) { }

        public int Year => index / 12;
        public int Month => index % 12 + 1;
        public Date FirstDay => new Date(Year, Month, 1);
        public Date LastDay => (this + 1).FirstDay - 1;

        public static YearMonth operator +(YearMonth ym, int months) => new YearMonth(ym.index + months);
        public static YearMonth operator -(YearMonth ym, int months) => new YearMonth(ym.index - months);
        public static int operator -(YearMonth a, YearMonth b) => a.index - b.index;
    }

    public readonly struct FromTime
    {
        public FromTime(Time from, Time time)
        {
            From = from;
            Time = time;
        }

        public Time From { get; }
        public Time Time { get; }
        public Time To => From + Time;
    }

    /// <summary>A set of time intervals of a day, kept merged so that overlaps count once.</summary>
    public sealed class FromTimes
    {
        private readonly List<(Time From, Time To)> parts;

        private FromTimes(List<(Time, Time)> parts) => this.parts = parts;
        public static readonly FromTimes Empty = new FromTimes(new List<(Time, Time)>());
        public static FromTimes New(FromTime fromTime) => Empty.Add(fromTime);

        public FromTimes Add(FromTime fromTime)
        {
            var (from, to) = (fromTime.From, fromTime.To);
            if (to <= from) return this;
            var result = new List<(Time, Time)>();
            foreach (var p in parts)
            {
                if (p.To < from || to < p.From)
                    result.Add(p);
                else
                {
                    from = p.From < from ? p.From : from;
                    to = p.To > to ? p.To : to;
                }
            }
            result.Add((from, to));
            result.Sort((a, b) => a.Item1 < b.Item1 ? -1 : a.Item1 > b.Item1 ? 1 : 0);
            return new FromTimes(result);
        }

        public FromTimes Intersection(FromTimes other)
        {
            var result = Empty;
            foreach (var a in parts)
                foreach (var b in other.parts)
                {
                    var from = a.From > b.From ? a.From : b.From;
                    var to = a.To < b.To ? a.To : b.To;
                    result = result.Add(new FromTime(from, to - from));
                }
            return result;
        }

        public Time Time => parts.Aggregate(Time.Zero, (t, p) => t + (p.To - p.From));
        public Time To => parts.Count == 0 ? Time.Zero : parts[^1].To;

        public static bool operator ==(FromTimes a, FromTimes b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.parts.SequenceEqual(b.parts));
        public static bool operator !=(FromTimes a, FromTimes b) => !(a == b);
        public override bool Equals(object obj) => obj is FromTimes f && this == f;
        public override int GetHashCode() => parts.Count;
    }

    public readonly struct Percent
    {
        public Percent(decimal value) => Value = value;
        public decimal Value { get; }
        public override string ToString() => (Value * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%";
    }

    public readonly struct DoubleCy
    {
        public DoubleCy(double value) => Value = value;
        public static readonly DoubleCy Zero = new DoubleCy(0);
        public double Value { get; }
        public static DoubleCy operator +(DoubleCy a, DoubleCy b) => new DoubleCy(a.Value + b.Value);
        public override string ToString() => Value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public readonly struct Currency
    {
        public Currency(decimal value) => Value = value;
        public decimal Value { get; }
    }

    /// <summary>A part-time factor such as 1/2.</summary>
    public readonly struct Fraction
    {
        private readonly int numerator, denominator;

        public Fraction(int numerator, int denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
        }

        public static explicit operator double(Fraction f) => f.denominator == 0 ? 0 : (double)f.numerator / f.denominator;
    }
}
