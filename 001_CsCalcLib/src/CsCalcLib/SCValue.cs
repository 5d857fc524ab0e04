/*
 * Holds a calculator value as either a decimal or an SDate, with every accepted input converted in
 * the Value setter. Longs and doubles become decimals, and near-whole decimals are snapped by
 * Rounding. Strings are parsed as numbers, or as dates and times through SetDateFromString when
 * they carry date or time markers. Typed getters read the stored value back, exposing a date as
 * its tick count where a number is asked for, and turning overflow into zero or a default date.
 * The arithmetic operators choose their behaviour from the left operand's type and build their
 * results through the same setter.
 */
using System.Runtime.CompilerServices;
using cssys;
using DecimalMath;
using static CsCalcLib.CalcMain;

namespace CsCalcLib;
    
/// <summary>
/// When a reflected function throws this, Function.Call reports only its message through OutError,
/// while other exceptions are reported with the function name added.
/// </summary>
public class CalcException : Exception
{
	public CalcException(string message) : base(message)
	{
	}
}


public struct ValueType
{
    internal SCValue v;
    internal string str;
    internal List<SCValue> args;
}

public class SCValue
{
    /// <summary>
    /// _type is Decimal or Date, set only by the Value setter, and tells the getters whether _value
    /// holds a decimal or an SDate.
    /// </summary>
    private Types _type;
    private object _value;

    /// <summary>
    /// Snapping thresholds for Rounding: a fractional part at or below Fraction (1e-25) rounds
    /// down, and one at or above UFraction rounds up.
    /// </summary>
    static readonly decimal Fraction = 0.0000000000000000000000001m;
    static readonly decimal UFraction = 0.9999999999999999999999999m;

    public SCValue(object value) => Value = value;

    public object Value
    {
        get => _value;
        set
        {
            if (value is decimal)
            {
                _type = Types.Decimal;
                // Decimals and doubles go through Rounding, so a fraction within 1e-25 of a whole
                // number is dropped.
                _value = Rounding((decimal)value);
            }
            else if(value is long)
            {
                // Long and double are kept as decimals.
                _type = Types.Decimal;
                // A long has no fraction, so Rounding is skipped.
                _value = (decimal)(long)value;
            }
            else if (value is double)
            {
                _type = Types.Decimal;
                // The double-to-decimal cast throws OverflowException for values outside the
                // decimal range and for NaN or infinity.
                _value = Rounding((decimal)(double)value);
            }
            else if (value is DateTime)
            {
                _type = Types.Date;
                // DateTime is wrapped in SDate, so _value only ever holds a decimal or an SDate.
                _value = new SDate((DateTime)value);
            }
            else if (value is SDate)
            {
                _type = Types.Date;
                _value = value;
            }
            else if (value is string)
            {
                string text = (string)value;

                // A leading minus alone means a negative number; a minus elsewhere, a slash, a
                // colon, '@' or a leading '#' marks a date or time.
                if(text.Contains('/') || (!text.StartsWith('-') && text.Contains('-')) || text.Contains(':') || text.Contains('@') || text.StartsWith('#'))
                    SetDateFromString(text);
                else
                {
                    try
                    {
                        _type = Types.Decimal;
                        _value = decimal.Parse(text);
                    }
                    catch
                    {
                        // Any parse failure, whether from format or overflow, surfaces as an
                        // ArgumentException naming the text.
                        throw new ArgumentException($"The value '{text}' is invalid.");
                    }
                }
            }
            else
                throw new InvalidOperationException($"The value type '{value.GetType().FullName}' is illegal.");
        }
    }

    public Types Type => _type;

    /// <summary>
    /// Decimals are truncated toward zero (2.9 gives 2, -2.9 gives -2), and a date gives its ticks.
    /// A decimal outside the long range gives 0 instead of throwing.
    /// </summary>
    public long Long
    {
        get
        {
            try
            {
                switch (_type)
                {
                    case Types.Decimal: return (long)(decimal)_value;
                    case Types.Date: return ((SDate)_value).Ticks;
                    default: throw new InvalidOperationException();
                }
            }
            catch (OverflowException) { return 0; }
        }
    }

    /// <summary>
    /// Negative decimals overflow the ulong cast and so give 0; for example, -1 reads as 0 while
    /// 3.7 reads as 3.
    /// </summary>
    public ulong ULong
    {
        get
        {
            try
            {
                switch (_type)
                {
                    case Types.Decimal: return (ulong)(decimal)_value;
                    case Types.Date: return (ulong)((SDate)_value).Ticks;
                    default: throw new InvalidOperationException();
                }
            }
            catch (OverflowException) { return 0; }
        }
    }

    /// <summary>
    /// A date reads as its tick count; no overflow handling is needed because every long fits in a
    /// decimal.
    /// </summary>
    public decimal Decimal 
    { 
        get
        {
            switch(_type)
            {
                case Types.Decimal: return (decimal)_value;
                case Types.Date: return ((SDate)_value).Ticks;
                default: throw new InvalidOperationException();
            }
        }
    }

    public double Double 
    { 
        get
        {
            try
            {
                switch (_type)
                {
                    case Types.Decimal: return (double)(decimal)_value;
                    case Types.Date: return ((SDate)_value).Ticks;
                    default: throw new InvalidOperationException();
                }
            }
            catch(OverflowException) { return 0; }
        }
    }

    /// <summary>
    /// A decimal is truncated to a long and used as a tick count for a new SDate; outside the long
    /// range a default SDate is returned.
    /// </summary>
    public SDate Date
    {
        get
        {
            try
            {
                switch (_type)
                {
                    case Types.Decimal: return new((long)(decimal)_value);
                    case Types.Date: return (SDate)_value;
                    default: throw new InvalidOperationException();
                }
            }
            catch (OverflowException) { return new(); }
        }
    }

    /// <summary>
    /// Dates that are not full dates get an '@' prefix. The Value setter treats '@' as a date
    /// marker, so assigning this text back to Value takes the date path.
    /// </summary>
    public string String 
    {
        get
        {
            switch(_type)
            {
                case Types.Decimal:
                    return ((decimal)_value).ToString();
                case Types.Date:
                    SDate date = (SDate)_value;
                    return (date.IsFullDate ? string.Empty : "@") + date.ToString();
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// The left operand's type chooses the operation. The right operand is read through its Decimal
    /// getter, so a date on the right contributes its tick count, and a date on the left gives
    /// null.
    /// </summary>
    public static SCValue? operator *(SCValue s, SCValue d)
    {
        switch (s.Type)
        {
            case Types.Decimal: return new(s.Decimal * d.Decimal);
            case Types.Date: return null;
        }
        return null;
    }

    /// <summary>
    /// Dividing by a zero decimal throws DivideByZeroException from decimal division.
    /// </summary>
    public static SCValue? operator /(SCValue s, SCValue d)
    {
        switch (s.Type)
        {
            case Types.Decimal:
                return new(s.Decimal / d.Decimal);
            case Types.Date:
                return null;
        }
        return null;
    }

    public static SCValue? operator %(SCValue s, SCValue d)
    {
        switch (s.Type)
        {
            case Types.Decimal:
                return new(s.Decimal % d.Decimal);
            case Types.Date:
                return null;
        }
        return null;
    }

    /// <summary>
    /// With a date on the left, both sides are read through the Date getter, so a decimal on the
    /// right counts as ticks; the sum uses SDate's own + operator.
    /// </summary>
    public static SCValue? operator +(SCValue s, SCValue d)
    {
        switch (s.Type)
        {
            case Types.Decimal: return new(s.Decimal + d.Decimal);
            case Types.Date: return new(s.Date + d.Date);
        }
        return null;
    }

    public static SCValue? operator -(SCValue s, SCValue d)
    {
        switch (s.Type)
        {
            case Types.Decimal: return new(s.Decimal - d.Decimal);
            case Types.Date: return new(s.Date - d.Date);
        }
        return null;
    }

    protected void SetDateFromString(string dateString)
    {
        // Splitting on '_', space or tab puts the date part first and an optional time part
        // second; for example, "@5 10:30" gives ["@5", "10:30"].
        string[] spl = dateString.Split("_ \t".ToCharArray());
        DateTime today = DateTime.Now;

        int yy = 0, mm = 0, dd = 0, hh = 0, nn = 0, ss = 0;

        // A time part, a date separator or a leading '#' takes the date-and-time path. Text such
        // as "10:30" or "@5" alone falls to the time-only path below.
        if (spl[0].Contains('/') || (!spl[0].StartsWith('-') && spl[0].Contains('-')) || spl[0].StartsWith('#') || spl.Length > 1)
        {
            string[] dateParts = spl[0].Split("/-".ToCharArray());

            switch (dateParts.Length)
            {
                case 1:
                    // '@' leaves month and year at zero, while '#' or no prefix fills in the
                    // current month and year. For example, "@5 10:30" gives day 5, month 0 and
                    // year 0, and then 10:30 from the time part.
                    if (dateParts[0].StartsWith('@'))
                    {
                        dateParts[0] = dateParts[0].Substring(1);
                        mm = 0;
                        yy = 0;
                    }
                    else if (dateParts[0].StartsWith('#'))
                    {
                        dateParts[0] = dateParts[0].Substring(1);
                        mm = today.Month;
                        yy = today.Year;
                    }
                    else
                    {
                        mm = today.Month;
                        yy = today.Year;
                    }
                    
                    dd = int.Parse(dateParts[0]);
                    break;
                case 2:
                    // Two fields are month then day, with the year zero after '@' and the current
                    // year otherwise.
                    if (dateParts[0].StartsWith('@'))
                    {
                        dateParts[0] = dateParts[0].Substring(1);
                        yy = 0;
                    }
                    else if (dateParts[0].StartsWith('#'))
                    {
                        dateParts[0] = dateParts[0].Substring(1);
                        yy = today.Year;
                    }
                    else
                    {
                        yy = today.Year;
                    }
                    mm = int.Parse(dateParts[0]);
                    dd = int.Parse(dateParts[1]);
                    break;
                case 3:
                    // Three fields follow SDate.Location: year-month-day for YMD, otherwise
                    // month-day-year.
                    if (SDate.Location == SDate.LocationType.YMD)
                    {
                        yy = int.Parse(dateParts[0]);
                        mm = int.Parse(dateParts[1]);
                        dd = int.Parse(dateParts[2]);
                    }
                    else
                    {
                        mm = int.Parse(dateParts[0]);
                        dd = int.Parse(dateParts[1]);
                        yy = int.Parse(dateParts[2]);
                    }
                    break;
                default:
                    throw new ArgumentException("The date string format is illegal.");
            }

            if (spl.Length > 1)
            {
                // The time part needs two or three colon-separated fields; seconds stay 0 when
                // only two are given.
                string[] time = spl[1].Split(':');

                switch (time.Length)
                {
                    case 2:
                        hh = int.Parse(time[0]);
                        nn = int.Parse(time[1]);
                        break;
                    case 3:
                        hh = int.Parse(time[0]);
                        nn = int.Parse(time[1]);
                        ss = int.Parse(time[2]);
                        break;
                    default:
                        throw new ArgumentException("The time string format is illegal.");
                }
            }
        }
        else
        {
            // Time-only text starts from today's date, or from all zeros when prefixed with '@'.
            var timeParts = spl[0].Split(':');
            if(timeParts[0].StartsWith('@'))
            {
                timeParts[0] = timeParts[0].Substring(1);
                dd = mm = yy = 0;
            }
            else
            {
                yy = today.Year;
                mm = today.Month;
                dd = today.Day;
            }

            switch(timeParts.Length)
            {
                // A single field is taken as the day, so "@5" becomes day 5 with month and year
                // zero.
                case 1:
                    dd = int.Parse(timeParts[0]);
                    break;
                case 2:
                    hh = int.Parse(timeParts[0]);
                    nn = int.Parse(timeParts[1]);
                    break;
                case 3:
                    hh = int.Parse(timeParts[0]);
                    nn = int.Parse(timeParts[1]);
                    ss = int.Parse(timeParts[2]);
                    break;
                default:
                    throw new ArgumentException("The time string format is illegal.");
            }
        }

        // Assigning through Value stores the SDate via the setter's SDate branch.
        Value = new SDate(yy, mm, dd, hh, nn, ss);
    }

    /// <summary>
    /// Snaps values within 1e-25 of a whole number to that number. For example,
    /// 2.00000000000000000000000001 has a fractional part of 1e-26, which is at most Fraction, so
    /// it floors to 2; 2.5 is returned unchanged.
    /// </summary>
    private decimal Rounding(decimal v)
    {
        // Negative values give a negative remainder, so it is taken from the next whole number
        // below; e.g. -2.5 stays -2.5 and -2.99999999999999999999999999 becomes -3.
        decimal tmp = v % 1;
        if (tmp < 0) tmp += 1;
        if (tmp <= Fraction)
            return DecimalEx.Floor(v, 0);
        if (tmp >= UFraction)
            return DecimalEx.Ceiling(v, 0);
        return v;
    }
}
