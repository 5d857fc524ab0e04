using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SSys
{
	/// <summary>Drawing on a DrawingContext with colours given as strings (#RGB, #ARGB, #RRGGBB, #AARRGGBB).</summary>
	public class SDrawing
	{
		private readonly DrawingContext _dc;
		/// <summary>Set for a shadow pass: everything is drawn with this brush.</summary>
		private Brush? _shadow;

		public SDrawing(DrawingContext dc)
		{
			_dc = dc;
		}

		public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;
		public string FontFace { get; set; } = "Segoe UI";
		public double FontSize { get; set; } = 12;
		public bool FontBold { get; set; }

		public static Brush ColorBrush(string color)
		{
			var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
			brush.Freeze();
			return brush;
		}

		public static Brush ColorBrush(SRGBA color)
		{
			return ColorBrush(color.Str);
		}

		/// <summary>A two-stop gradient, left to right when horizontal, else top to bottom.</summary>
		public static Brush GradientBrush(SRGBA from, SRGBA to, bool horizontal)
		{
			return GradientBrush(from.Str, to.Str, horizontal);
		}

		public static Brush GradientBrush(string from, string to, bool horizontal)
		{
			var brush = new LinearGradientBrush((Color)ColorConverter.ConvertFromString(from), (Color)ColorConverter.ConvertFromString(to),
				new Point(0, 0), horizontal ? new Point(1, 0) : new Point(0, 1));
			brush.Freeze();
			return brush;
		}

		private Brush Brush(string color) => _shadow ?? ColorBrush(color);
		private Brush Brush(Brush brush) => _shadow ?? brush;
		private Pen Pen(string color) => new Pen(Brush(color), 1.0);

		/// <summary>Snaps lines to whole pixels over an area of width by height; Pop ends it.</summary>
		public void PushGuideLines(double width, double height)
		{
			var guidelines = new GuidelineSet();
			guidelines.GuidelinesX.Add(0.5);
			guidelines.GuidelinesX.Add(width + 0.5);
			guidelines.GuidelinesY.Add(0.5);
			guidelines.GuidelinesY.Add(height + 0.5);
			_dc.PushGuidelineSet(guidelines);
		}

		public void Pop()
		{
			_dc.Pop();
		}

		/// <summary>
		/// Draws draw's drawing with a shadow: first in color, moved depth pixels towards
		/// directionDeg (counter-clockwise from the right) and spread over blur passes of fading
		/// strength, then as it is.
		/// </summary>
		public void DropShadow(string color, double depth, double directionDeg, double blur, Size size, Action<SDrawing> draw)
		{
			var rad = directionDeg * Math.PI / 180.0;
			int passes = Math.Max(1, (int)Math.Round(blur));
			var shadow = new SDrawing(_dc) { _shadow = ColorBrush(color) };
			for (int i = 0; i < passes; i++) {
				double spread = depth * (i + 1) / passes;
				_dc.PushTransform(new TranslateTransform(Math.Cos(rad) * spread, -Math.Sin(rad) * spread));
				_dc.PushOpacity(0.3 / passes);
				draw(shadow);
				_dc.Pop();
				_dc.Pop();
			}
			draw(this);
		}

		public void Circle(double cx, double cy, double rx, double ry, string color)
		{
			_dc.DrawEllipse(null, Pen(color), new Point(cx, cy), rx, ry);
		}

		public void FillCircle(double cx, double cy, double rx, double ry, string color)
		{
			_dc.DrawEllipse(Brush(color), null, new Point(cx, cy), rx, ry);
		}

		public void Line(double x1, double y1, double x2, double y2, string color)
		{
			_dc.DrawLine(Pen(color), new Point(x1, y1), new Point(x2, y2));
		}

		/// <summary>The outline of a rectangle.</summary>
		public void Box(double x, double y, double w, double h, string color)
		{
			_dc.DrawRectangle(null, Pen(color), new Rect(x, y, Math.Max(0, w), Math.Max(0, h)));
		}

		public void Fill(double x, double y, double w, double h, Brush brush)
		{
			_dc.DrawRectangle(Brush(brush), null, new Rect(x, y, Math.Max(0, w), Math.Max(0, h)));
		}

		/// <summary>A closed polygon of points relative to (x, y).</summary>
		public void Polygon(double x, double y, Point[] points, string stroke, Brush fill)
		{
			var geometry = new StreamGeometry();
			using (var context = geometry.Open()) {
				context.BeginFigure(new Point(x + points[0].X, y + points[0].Y), true, true);
				for (int i = 1; i < points.Length; i++)
					context.LineTo(new Point(x + points[i].X, y + points[i].Y), true, false);
			}
			_dc.DrawGeometry(Brush(fill), Pen(stroke), geometry);
		}

		public void DrawText(string text, double x, double y, Brush brush)
		{
			_dc.DrawText(WpfStringUtil.Format(text, FontFace, FontSize, Brush(brush), CultureInfo, FontBold), new Point(x, y));
		}
	}

	public static class WpfStringUtil
	{
		internal static FormattedText Format(string text, string fontFace, double fontSize, Brush brush, CultureInfo culture, bool bold = false)
		{
			return new FormattedText(text, culture, FlowDirection.LeftToRight,
				new Typeface(new FontFamily(fontFace), FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
				fontSize, brush, 1.0);
		}

		/// <summary>The size of text in that font.</summary>
		public static Size MeasureText(string text, string fontFace, double fontSize)
		{
			var formatted = Format(text, fontFace, fontSize, Brushes.Black, CultureInfo.CurrentCulture);
			return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
		}
	}
}
