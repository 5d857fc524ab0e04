/*
 * Reimplements C printf formatting for .NET values: sprintf scans the format once, copies literal
 * text through, and for each directive reads the flags, width, precision and length letters, then
 * formats one argument and pads it. Helpers turn the argument into a number (ToLong, ToULong),
 * apply C's integer precision rule (IntPrecision) and produce the fixed, exponent or shortest form
 * (FormatDouble, Exponent). All number text uses the invariant culture.
 */
using System;
using System.Globalization;
using System.Text;

namespace cssys
{
	/// <summary>C library style helpers.</summary>
	public static class OldC
	{
		/// <summary>
		/// C printf formatting: %[flags -+ 0#][width|*][.precision|*][h l ll L z j t]conversion with
		/// the conversions d i u o x X c s f F e E g G and %%.
		/// </summary>
		public static string sprintf(string format, params object[] args)
		{
			var sb = new StringBuilder();
			int argIndex = 0;
			// Arguments are used in order, including those for * width and precision; past the end
			// of the array, or with a null array, the next argument is null, which numbers and %c
			// read as 0 and %s prints as "(null)".
			object NextArg() => (args != null && argIndex < args.Length) ? args[argIndex++] : null;
			for (int i = 0; i < format.Length; i++) {
				char c = format[i];
				if (c != '%' || i + 1 >= format.Length) {
					sb.Append(c);
					continue;
				}
				// start keeps the position of the %, so an unfinished or unknown directive can be
				// copied out as written.
				int start = i++;
				if (format[i] == '%') {
					sb.Append('%');
					continue;
				}
				bool left = false, plus = false, space = false, zero = false, alt = false;
				for (; i < format.Length && "-+ 0#".IndexOf(format[i]) >= 0; i++) {
					switch (format[i]) {
					case '-': left = true; break;
					case '+': plus = true; break;
					case ' ': space = true; break;
					case '0': zero = true; break;
					case '#': alt = true; break;
					}
				}
				int width = 0;
				if (i < format.Length && format[i] == '*') {
					width = Convert.ToInt32(NextArg(), CultureInfo.InvariantCulture);
					// As in C, a negative * width means left alignment, so * with -5 gives width 5
					// with padding on the right.
					if (width < 0) { left = true; width = -width; }
					i++;
				} else {
					for (; i < format.Length && char.IsDigit(format[i]); i++)
						width = width * 10 + (format[i] - '0');
				}
				// -1 means that no precision was given; a '.' with no digits after it means 0.
				int precision = -1;
				if (i < format.Length && format[i] == '.') {
					i++;
					precision = 0;
					if (i < format.Length && format[i] == '*') {
						precision = Convert.ToInt32(NextArg(), CultureInfo.InvariantCulture);
						i++;
					} else {
						for (; i < format.Length && char.IsDigit(format[i]); i++)
							precision = precision * 10 + (format[i] - '0');
					}
				}
				// Length letters are skipped because the argument's own .NET type decides its
				// size.
				while (i < format.Length && "hlLzjtq".IndexOf(format[i]) >= 0)
					i++;
				if (i >= format.Length) {
					sb.Append(format, start, format.Length - start);
					break;
				}
				char conv = format[i];
				object arg;
				string sign = "", prefix = "", body;
				bool numeric = true;
				switch (conv) {
				case 'd':
				case 'i': {
						arg = NextArg();
						long v = ToLong(arg);
						if (v < 0) sign = "-";
						else if (plus) sign = "+";
						else if (space) sign = " ";
						// long.MinValue has no positive long, and Math.Abs throws
						// OverflowException for it, so its digits are written out directly.
						body = v == long.MinValue ? "9223372036854775808" : Math.Abs(v).ToString(CultureInfo.InvariantCulture);
						body = IntPrecision(body, precision);
						break;
					}
				case 'u':
				case 'x':
				case 'X':
				case 'o': {
						arg = NextArg();
						ulong v = ToULong(arg);
						body = conv == 'u' ? v.ToString(CultureInfo.InvariantCulture)
							: conv == 'o' ? Convert.ToString(unchecked((long)v), 8)
							: v.ToString(conv == 'x' ? "x" : "X", CultureInfo.InvariantCulture);
						body = IntPrecision(body, precision);
						// As in C, # adds its prefix only to a nonzero value.
						if (alt && v != 0) prefix = conv == 'o' ? "0" : conv == 'x' ? "0x" : conv == 'X' ? "0X" : "";
						break;
					}
				case 'f':
				case 'F':
				case 'e':
				case 'E':
				case 'g':
				case 'G': {
						arg = NextArg();
						double v = arg == null ? 0 : Convert.ToDouble(arg, CultureInfo.InvariantCulture);
						// -0.0 compares equal to 0, so IsNegative is needed to keep its minus
						// sign.
						if (v < 0 || (v == 0 && double.IsNegative(v))) { sign = "-"; v = -v; }
						else if (plus) sign = "+";
						else if (space) sign = " ";
						body = FormatDouble(v, conv, precision < 0 ? 6 : precision, alt);
						break;
					}
				case 'c': {
						arg = NextArg();
						numeric = false;
						body = arg is string s ? s.Substring(0, Math.Min(1, s.Length)) : ((char)Convert.ToInt32(arg, CultureInfo.InvariantCulture)).ToString();
						break;
					}
				case 's': {
						arg = NextArg();
						numeric = false;
						// A bool prints in lower case because Convert.ToString would give "True".
						body = arg == null ? "(null)" : arg is bool b ? (b ? "true" : "false") : Convert.ToString(arg, CultureInfo.InvariantCulture);
						if (precision >= 0 && precision < body.Length)
							body = body.Substring(0, precision);
						break;
					}
				default:
					sb.Append(format, start, i - start + 1);
					continue;
				}
				// For %05d with -42: sign "-", body "42", pad 5-1-0-2 = 2, giving "-0042" with the
				// zeros after the sign.
				int pad = width - sign.Length - prefix.Length - body.Length;
				if (pad <= 0)
					sb.Append(sign).Append(prefix).Append(body);
				else if (left)
					sb.Append(sign).Append(prefix).Append(body).Append(' ', pad);
				else if (zero && numeric && (precision < 0 || "fFeEgG".IndexOf(conv) >= 0))
					sb.Append(sign).Append(prefix).Append('0', pad).Append(body);
				else
					sb.Append(' ', pad).Append(sign).Append(prefix).Append(body);
			}
			return sb.ToString();
		}

		private static string IntPrecision(string digits, int precision)
		{
			// C prints nothing for a zero printed with precision 0, so %.0d of 0 is empty.
			if (precision == 0 && digits == "0")
				return "";
			// %.5d of 42 gives "00042".
			return precision > digits.Length ? new string('0', precision - digits.Length) + digits : digits;
		}

		private static long ToLong(object arg)
		{
			switch (arg) {
			case null: return 0;
			case ulong u: return unchecked((long)u);
			case char ch: return ch;
			case bool b: return b ? 1 : 0;
			// Floating values are truncated toward zero: 3.9 gives 3 and -3.9 gives -3.
			case float or double or decimal: return (long)Math.Truncate(Convert.ToDouble(arg, CultureInfo.InvariantCulture));
			default: return Convert.ToInt64(arg, CultureInfo.InvariantCulture);
			}
		}

		private static ulong ToULong(object arg)
		{
			switch (arg) {
			case ulong u: return u;
			case long l: return unchecked((ulong)l);
			case int n: return unchecked((uint)n);
			case short s: return unchecked((ushort)s);
			case sbyte b: return unchecked((byte)b);
			default: return unchecked((ulong)ToLong(arg));
			}
		}

		private static string FormatDouble(double v, char conv, int precision, bool alt)
		{
			if (double.IsNaN(v) || double.IsInfinity(v)) {
				var s = double.IsNaN(v) ? "nan" : "inf";
				// Only F, E and G give upper-case "NAN" and "INF".
				return char.IsUpper(conv) ? s.ToUpperInvariant() : s;
			}
			switch (conv) {
			case 'f':
			case 'F':
				// # with precision 0 keeps the point, so %#.0f of 3 gives "3.".
				return v.ToString("F" + precision, CultureInfo.InvariantCulture) + (alt && precision == 0 ? "." : "");
			case 'e':
			case 'E':
				return Exponent(v, precision, conv == 'E', alt);
			default: {
					// C reads a %g precision of 0 as 1 significant digit.
					int p = precision == 0 ? 1 : precision;
					// Rounding can move the value up a decade: 9.99 with p 2 becomes 1.0E+001, so
					// x goes from 0 to 1.
					int x = v == 0 ? 0 : (int)Math.Floor(Math.Log10(v));
					// the exponent after rounding to p digits
					if (v != 0 && double.Parse(v.ToString("E" + (p - 1), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) >= Math.Pow(10, x + 1))
						x++;
					// Fixed form is used when -4 <= x < p, with p-1-x decimals so that p digits
					// show; for 123.456 with %g, p is 6 and x is 2, so F3 gives "123.456".
					string s = (p > x && x >= -4)
						? v.ToString("F" + (p - 1 - x), CultureInfo.InvariantCulture)
						: Exponent(v, p - 1, conv == 'G', alt);
					// Trailing zeros and a bare point are removed from the mantissa only: %.2g of
					// 100000 gives "1.0e+05" and then "1e+05".
					if (!alt) {
						int e = s.IndexOfAny(new[] { 'e', 'E' });
						string mantissa = e < 0 ? s : s.Substring(0, e), exp = e < 0 ? "" : s.Substring(e);
						if (mantissa.Contains('.'))
							mantissa = mantissa.TrimEnd('0').TrimEnd('.');
						s = mantissa + exp;
					}
					return s;
				}
			}
		}

		private static string Exponent(double v, int precision, bool upper, bool alt)
		{
			// The custom "e+00" pattern always writes the exponent sign and at least two digits,
			// so 12345.678 with precision 2 gives "1.23e+04".
			var s = v.ToString((precision > 0 || alt ? "0." : "0") + new string('0', precision) + "e+00", CultureInfo.InvariantCulture);
			return upper ? s.ToUpperInvariant() : s;
		}
	}
}
