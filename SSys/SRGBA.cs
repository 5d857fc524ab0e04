using System;
using System.Windows.Media;

namespace SSys
{
	/// <summary>A colour whose alpha may be left out (null: "RGB only", shown as 255).</summary>
	public class SRGBA
	{
		public SRGBA(byte r, byte g, byte b, byte? a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }
		public byte? A { get; set; }

		/// <summary>A colour string (#RGB, #ARGB, #RRGGBB, #AARRGGBB or a colour name) or a Color.</summary>
		public static SRGBA FromObject(object value)
		{
			if (value is Color color)
				return new SRGBA(color.R, color.G, color.B, color.A);
			var text = value.ToString()!;
			var parsed = (Color)ColorConverter.ConvertFromString(text);
			// #RGB and #RRGGBB carry no alpha.
			bool hasAlpha = !text.StartsWith("#") || text.Length == 5 || text.Length == 9;
			return new SRGBA(parsed.R, parsed.G, parsed.B, hasAlpha ? parsed.A : null);
		}

		public static SRGBA FromRGB(int r, int g, int b)
		{
			return new SRGBA((byte)r, (byte)g, (byte)b, null);
		}

		public static SRGBA FromRGBA(int r, int g, int b, int a)
		{
			return new SRGBA((byte)r, (byte)g, (byte)b, (byte)a);
		}

		/// <summary>#RRGGBB, or #AARRGGBB with an alpha.</summary>
		public string Str => A == null ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";

		public Color Color => Color.FromArgb(A ?? 255, R, G, B);

		public override string ToString()
		{
			return Str;
		}
	}
}
