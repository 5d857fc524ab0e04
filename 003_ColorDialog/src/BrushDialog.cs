/*
 * Edits a WPF brush as a solid colour, a linear gradient or a tiled image, one tab each, and
 * ColorBrush converts between a brush and the controls in both directions. The colour is held in
 * _rgba and kept in sync across the sliders, text boxes and clickable channel bars. Each RGB path
 * ends in UpdateGradientBarAndColor, which repaints the bars and preview and writes the colour
 * into the selected palette entry. The palette is read from the application data folder on Loaded
 * and written back on button clicks and on Closing. The gradient angle from DirectionCtl becomes
 * brush start and end points through GetStartEndPoint.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using cssys;
using ImagePickerDialog;
using Microsoft.Win32;
using SSys;

namespace ColorDialog
{
	/// <summary>
	/// BrushDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class BrushDialog : SDialog
	{
		/// <summary>
		/// Set by the static constructor; GetStr returns the Japanese text only when this equals
		/// "jp", and English otherwise.
		/// </summary>
		protected static string s_region = "en";

		protected GradientBar _gradient;
		protected DirectionCtl _dir;
		/// <summary>
		/// True from mouse down to mouse up on a channel bar; MouseMove changes a channel only
		/// while it is set.
		/// </summary>
		protected bool _isDrag;
		/// <summary>
		/// Current solid colour, shared by the sliders, text boxes, bars and palette. It starts as
		/// white, and a null A is shown as 255.
		/// </summary>
		protected SRGBA _rgba = SRGBA.FromObject("#FFFFFF");
		/// <summary>
		/// Palette entries, created by LoadPallet in OnLoaded, bound to _colorLib and handed to the
		/// gradient bar.
		/// </summary>
		protected ObservableCollection<Item> _items;

		/// <summary>
		/// Upper bound for accepted intersection coordinates in GetStartEndPoint; it is also the
		/// probe line's length, and half of it is the corner distance.
		/// </summary>
		const double SideLength = 1.413;

		/// <summary>
		/// Image for the image tab; while it is null, ColorBrush returns null on that tab.
		/// </summary>
		BitmapImage _bimage = null;

		/// <summary>
		/// Default picker resources, with a name filter accepting bmp, png, jpg and jpeg.
		/// SetDefaultImageResource replaces it for dialogs opened afterwards.
		/// </summary>
		protected static ImagePickerDialog.ImagePickerDialog.ResourceItem[] _imageResource = new ImagePickerDialog.ImagePickerDialog.ResourceItem[] {
			new ImagePickerDialog.ImagePickerDialog.ResourceItem() { Filter = ".+\\.bmp|.+\\.png|.+\\.jpg|.+\\.jpeg", Title = GetStr("Resource", "リソース") }
		};

		static BrushDialog()
		{
			s_region = SCulture.GetRegionCode();
		}

		public string ColorTitle { get; protected set; } = GetStr("Color","カラー");
		public string GradientTitle { get; protected set; } = GetStr("Gradiaent", "グラデーション");
		public string PictureTitle { get; protected set; } = GetStr("Image", "イメージ");

		public string GradientDir { get; protected set; } = GetStr("Direction", "方向");
		public string HMultP { get; protected set; } = GetStr("Horizontal magnification", "横倍率");
		public string VMultP { get; protected set; } = GetStr("Vertical magnification", "縦倍率");
		public string SelectImage { get; protected set; } = GetStr("Select an image", "画像選択");

		/// <summary>
		/// Builds the gradient bar and direction control in code and hooks their change events.
		/// Both magnifications start at 1, so the image tile fills the whole area.
		/// </summary>
		public BrushDialog()
		{
			this.InitializeComponent();

			Title = GetStr("Brush dialog", "ブラシダイアログ");

			_gradient = new GradientBar();
			_gradient.Width = 260;
			_gradient.Height = 40;
			_gradient.VerticalAlignment = VerticalAlignment.Center;
			_gradient.ValueChanged += gradient_ValueChanged;

			_grid.Children.Add(_gradient);

			_dir = new DirectionCtl();
			_dir.Width = 80;
			_dir.Height = 80;
			_dir.ValueChanged += dir_ValueChanged;

			_dirStack.Children.Add(_dir);
			_dirText.Text = "0";

			Loaded += OnLoaded;
			// Closing fires on every close, so the palette is saved whichever way the dialog ends.
			Closing += OnCancel;

			_xdb.Value = 1;
			_ydb.Value = 1;
		}

		/// <summary>
		/// Tab 0 gives a solid brush, 1 a gradient and 2 a tiled image; any other index gives null.
		/// Each get builds a new brush.
		/// </summary>
		public System.Windows.Media.Brush ColorBrush 
		{ 
			get
			{
				if (_tab.SelectedIndex == 1) {
					//=== gradiant
					var grCol = _gradient.Collection;
					System.Windows.Media.LinearGradientBrush br = new System.Windows.Media.LinearGradientBrush();
					br.GradientStops = grCol;
					// Index 0 is the start point and index 1 the end point, both in the brush's
					// relative 0..1 space.
					var pp = GetStartEndPoint();
					br.StartPoint = pp[0];
					br.EndPoint = pp[1];
					return br;

				} else if (_tab.SelectedIndex == 0) {
					//=== color
					return new System.Windows.Media.SolidColorBrush(_rgba.Color);

				} else if (_tab.SelectedIndex == 2) {
					//=== parts
					if (_bimage != null) {
						var br = new System.Windows.Media.ImageBrush(_bimage);
						br.Stretch = this.Stretch;
						br.TileMode = System.Windows.Media.TileMode.Tile;
						// With the default relative viewport units, 0.5 and 0.5 give tiles half
						// the width and height of the area, so 2×2 copies appear.
						br.Viewport = new System.Windows.Rect(0, 0, _xdb.Value, _ydb.Value);
						return br;
					} else {
						return null;
					}
				} else {
					return null;
				}
			}
			// Each branch clones the incoming brush so the caller's brush is not changed. Brush
			// types other than these three are ignored and leave the tab as it is.
			set
			{
                if (value is System.Windows.Media.LinearGradientBrush gbr) {
                    //=== gradiant
                    var br = gbr.Clone();
                    SetStartEndPoint(br);
					_gradient.Collection = br.GradientStops;
					_color.Background = br;
					_tab.SelectedIndex = 1;

				} else if ((value is System.Windows.Media.SolidColorBrush mb)) {
                    //=== color
                    var br = mb.Clone();
					// Only _rgba changes here; the sliders and text boxes take it up in OnLoaded,
					// so set this before the dialog is shown.
					_rgba = SRGBA.FromObject(br.Color);
					_tab.SelectedIndex = 0;

				} else if ((value is System.Windows.Media.ImageBrush ib)) {
                    //=== parts
                    var br = ib.Clone();
					// An image source that is not a BitmapImage leaves _bimage null, and the image
					// tab then yields no brush.
					_bimage = br.ImageSource as BitmapImage;
					SetStretch(br.Stretch);
					_xdb.Value = br.Viewport.Width;
					_ydb.Value = br.Viewport.Height;

					_tab.SelectedIndex = 2;
				}
			}
		}

		public string NoSelectionImageFileMessage { get; set; }

		/// <summary>
		/// Each channel bar shows that channel running from 0 to 255 with the other two held fixed.
		/// For example, colour (10,20,30) paints the R bar from (0,20,30) to (255,20,30). The
		/// selected palette entry is then overwritten with the current colour.
		/// </summary>
		protected void UpdateGradientBarAndColor()
		{
			int ir = _rgba.R;
			int ig = _rgba.G;
			int ib = _rgba.B;

			_grdR.Fill = SDrawing.GradientBrush(SRGBA.FromRGB(0, ig, ib), SRGBA.FromRGB(255, ig, ib), true);
			_grdG.Fill = SDrawing.GradientBrush(SRGBA.FromRGB(ir, 0, ib), SRGBA.FromRGB(ir, 255, ib), true);
			_grdB.Fill = SDrawing.GradientBrush(SRGBA.FromRGB(ir, ig, 0), SRGBA.FromRGB(ir, ig, 255), true);

			_grdA.Fill = SDrawing.GradientBrush("#000", "#FFF", true);

			// The preview shows whichever tab is active, not necessarily the solid colour.
			_color.Background = ColorBrush;

			if (_colorLib.SelectedIndex >= 0) {
				int idx = _colorLib.SelectedIndex;

				if (_rgba.A != null) {
					_items[idx].Color = SRGBA.FromRGBA(ir, ig, ib, _rgba.A.Value);
				} else {
					_items[idx].Color = SRGBA.FromRGB(ir, ig, ib);
				}
			}
		}

		/// <summary>
		/// File layout is a ushort count followed by that many colour strings. Any failure, such as
		/// a missing or short file, replaces the whole palette with 24 black entries.
		/// </summary>
		protected void LoadPallet()
		{
			SPath fname = SPath.FromApplicationDataDirectoryBase("SSysCommon/Pallet.bin");

			try {
				ByteBuffer bb = new ByteBuffer(SFiles.ReadBinaryFile(fname, -1), 0);
				_items = new ObservableCollection<Item>();
				int cnt = bb.GetUShort();
				for (int i = 0; i < cnt; i++) {
					Item item = new Item();
					item.Color = SRGBA.FromObject(bb.GetString());
					_items.Add(item);
				}
			} catch (Exception ex) {
				_items = new ObservableCollection<Item>();
				foreach (int n in Enumerable.Range(0, 24)) {
					Item item = new Item();
					item.Color = SRGBA.FromRGB(0, 0, 0);
					_items.Add(item);
				}
			}
		}

		/// <summary>
		/// Writes the same layout LoadPallet reads, creating the folder first. Errors are
		/// swallowed, so a failed save never stops the dialog from closing.
		/// </summary>
		protected void SavePallet()
		{
			SPath fname = SPath.FromApplicationDataDirectoryBase("SSysCommon/Pallet.bin");

			try {
				System.IO.Directory.CreateDirectory(fname.Directory);
				ByteBuffer bb = new ByteBuffer(8192);
				bb.PutUShort((ushort)_items.Count());
				foreach (var item in _items) {
					bb.PutString(item.Color.Str);
				}
				SFiles.WriteBinaryFile(fname.Path, bb.ToArray());
			} catch (Exception ex) {
			}
		}

		private void grd_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var rct = sender as System.Windows.Shapes.Rectangle;
			var pos = e.GetPosition(sender as UIElement);
			SetFromGradientBar(rct, pos);

			// Capture keeps moves and the release routed to this bar even when the pointer leaves
			// it.
			rct.CaptureMouse();
			_isDrag = true;
		}

		private void grd_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (_isDrag) {
				var rct = sender as System.Windows.Shapes.Rectangle;
				var pos = e.GetPosition(sender as UIElement);
				SetFromGradientBar(rct, pos);
			}
		}

		private void grd_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var rct = sender as System.Windows.Shapes.Rectangle;
			var pos = e.GetPosition(sender as UIElement);
			SetFromGradientBar(rct, pos);

			rct.ReleaseMouseCapture();
			_isDrag = false;
		}
		
		/// <summary>
		/// Programmatic slider changes from the bars, text boxes and palette also arrive here. The
		/// byte cast truncates, so 127.9 becomes 127. The alpha branch does not repaint the preview
		/// or touch the palette.
		/// </summary>
		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (sender == _sliderR || sender == _sliderG || sender == _sliderB) {
				_rgba.R = (byte)_sliderR.Value;
				_rgba.G = (byte)_sliderG.Value;
				_rgba.B = (byte)_sliderB.Value;

				int ir = _rgba.R;
				int ig = _rgba.G;
				int ib = _rgba.B;

				_textR.Text = ir.ToString();
				_textG.Text = ig.ToString();
				_textB.Text = ib.ToString();

				UpdateGradientBarAndColor();
			} else {
				_rgba.A = (byte)_sliderA.Value;
				_textA.Text = _rgba.A.Value.ToString();
			}
		}

		/// <summary>
		/// Each slider assignment below re-enters slider_ValueChanged, which reads all three RGB
		/// sliders. _rgba therefore matches the entry again only after the last assignment.
		/// </summary>
		private void colorLib_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (_colorLib.SelectedIndex >= 0) {
				SRGBA rgba = _items[_colorLib.SelectedIndex].Color;

				_rgba.R = rgba.R;
				_rgba.G = rgba.G;
				_rgba.B = rgba.B;
				_rgba.A = rgba.A;

				int vr = _rgba.R;
				int vg = _rgba.G;
				int vb = _rgba.B;
				int va = 255;
				if (_rgba.A != null) {
					va = _rgba.A.Value;
				}

				_sliderR.Value = vr;
				_sliderG.Value = vg;
				_sliderB.Value = vb;
				_sliderA.Value = va;

				_textR.Text = vr.ToString();
				_textG.Text = vg.ToString();
				_textB.Text = vb.ToString();
				_textA.Text = va.ToString();
			}
		}

		/// <summary>
		/// Returns an error message, or null once the value is accepted. For example, "300" returns
		/// the range message and "abc" the numbers-only message, and neither changes anything.
		/// Setting the slider here also fires slider_ValueChanged.
		/// </summary>
		private string text_Validation(object sender, String arg)
		{
			int val = 0;
			try {
				val = int.Parse(arg);
			} catch (Exception ex) {
				return GetStr("You should input numbers.", "数字のみ入力できます。");
			}
			if (val < 0 || val > 255) {
				return GetStr("You should input a value between 0 and 255.", "0～255の値を入力できます。");
			}
			if (sender == _textR) {
				_sliderR.Value = val;
				_rgba.R = (byte)val;
			} else if (sender == _textG) {
				_sliderG.Value = val;
				_rgba.G = (byte)val;
			} else if (sender == _textB) {
				_sliderB.Value = val;
				_rgba.B = (byte)val;
			} else if (sender == _textA) {
				_sliderA.Value = val;
				_rgba.A = (byte)val;
			}

			UpdateGradientBarAndColor();
			return null;
		}

		/// <summary>
		/// Direction minus π gives the start point and the direction itself gives the end point.
		/// The first candidate is used when it lies within 0..SideLength on both axes. At direction
		/// 0 this yields start (0, 0.5) and end (1, 0.5), a left-to-right gradient.
		/// </summary>
		protected Point[] GetStartEndPoint()
		{
			Point[] ret = new Point[2];

			var pp = GetSegmentIntersectionPoints(_dir.Direction - Math.PI);
			if (pp[0].X >= 0 && pp[0].X <= SideLength && pp[0].Y >= 0 && pp[0].Y <= SideLength) {
				ret[0] = new Point(pp[0].X, pp[0].Y);
			} else {
				ret[0] = new Point(pp[1].X, pp[1].Y);
			}
			pp = GetSegmentIntersectionPoints(_dir.Direction);
			if (pp[0].X >= 0 && pp[0].X <= SideLength && pp[0].Y >= 0 && pp[0].Y <= SideLength) {
				ret[1] = new Point(pp[0].X, pp[0].Y);
			} else {
				ret[1] = new Point(pp[1].X, pp[1].Y);
			}

			return ret;
		}

		/// <summary>
		/// Works in a unit square centred on (0.5, 0.5). The line runs from 5 to 5 + SideLength
		/// units out from the centre along the given direction, and squareSide is half of
		/// SideLength. Each returned point is where that line meets the line through a pair of
		/// corners of a square rotated with the direction. The result is a pair of candidate
		/// points, not a clipped segment.
		/// </summary>
		public Point[] GetSegmentIntersectionPoints(double radians)
		{
			double squareSide = SideLength / 2;

			// 軸線の開始点と終了点を計算する
			double lineStartX = 0.5 + Math.Cos(radians) * 5;
			double lineStartY = 0.5 + Math.Sin(radians) * 5;
			double lineEndX = 0.5 + Math.Cos(radians) * (5 + SideLength);
			double lineEndY = 0.5 + Math.Sin(radians) * (5 + SideLength);

			// 平面上の四つの角を計算する
			double topLeftX = 0.5 + Math.Cos(radians + Math.PI / 4) * squareSide;
			double topLeftY = 0.5 + Math.Sin(radians + Math.PI / 4) * squareSide;
			double topRightX = 0.5 + Math.Cos(radians - Math.PI / 4) * squareSide;
			double topRightY = 0.5 + Math.Sin(radians - Math.PI / 4) * squareSide;
			double bottomLeftX = 0.5 + Math.Cos(radians + 3 * Math.PI / 4) * squareSide;
			double bottomLeftY = 0.5 + Math.Sin(radians + 3 * Math.PI / 4) * squareSide;
			double bottomRightX = 0.5 + Math.Cos(radians - 3 * Math.PI / 4) * squareSide;
			double bottomRightY = 0.5 + Math.Sin(radians - 3 * Math.PI / 4) * squareSide;

			// The target line is perpendicular to the direction at about 0.5 from the centre, so
			// the two points come out near (0.5,0.5) ± 0.5·(cos, sin). The axis and edge lines are
			// never parallel, so the denominators are non-zero.
			double dx1 = lineEndX - lineStartX;
			double dy1 = lineEndY - lineStartY;
			double denominator1 = dx1 * (topRightY - topLeftY) - (topRightX - topLeftX) * dy1;
			double t1 = ((topRightX - lineStartX) * (topRightY - topLeftY) - (topRightY - lineStartY) * (topRightX - topLeftX)) / denominator1;
			double intersectionX1 = lineStartX + t1 * dx1;
			double intersectionY1 = lineStartY + t1 * dy1;

			double dx2 = lineEndX - lineStartX;
			double dy2 = lineEndY - lineStartY;
			double denominator2 = dx2 * (bottomRightY - bottomLeftY) - (bottomRightX - bottomLeftX) * dy2;
			double t2 = ((bottomRightX - lineStartX) * (bottomRightY - bottomLeftY) - (bottomRightY - lineStartY) * (bottomRightX - bottomLeftX)) / denominator2;
			double intersectionX2 = lineStartX + t2 * dx2;
			double intersectionY2 = lineStartY + t2 * dy2;

			return new Point[] { new Point(intersectionX1, intersectionY1), new Point(intersectionX2, intersectionY2)};
		}

		/// <summary>
		/// Atan2 returns radians in -π..π, and the shown text is truncated to whole degrees; start
		/// (0,0) and end (0,1) give π/2, shown as "90".
		/// </summary>
		public void SetStartEndPoint(System.Windows.Media.LinearGradientBrush br)
		{
			double dx = br.EndPoint.X - br.StartPoint.X;
			double dy = br.EndPoint.Y - br.StartPoint.Y;

			_dir.Direction = Math.Atan2(dy, dx);
			_dirText.Text = ((int)(_dir.Direction * 180 / Math.PI)).ToString();
		}

		/// <summary>
		/// Accepts whole degrees from -180 to 180 and converts them to radians before refreshing
		/// the preview.
		/// </summary>
		private string DirText_Validation(object obj, String text)
		{
			int val = 0;
			try {
				val = int.Parse(text);
			} catch (Exception ex) {
				return GetStr("You should input numbers.", "数字のみ入力できます。");
			}
			if (val < -180 || val > 180) {
				return GetStr("You should input a value between -180 and 180.", "-180～180の値を入力できます。");
			}
			_dir.Direction = val * Math.PI / 180;
			_color.Background = ColorBrush;
			return null;
		}

		private void dir_ValueChanged(object obj, double dir)
		{
			// The cast truncates toward zero, so 1.0 radian (57.3°) shows as "57".
			int val = (int)(dir * 180 / Math.PI);
			_dirText.Text = val.ToString();

			_color.Background = ColorBrush;
		}

		private void gradient_ValueChanged(object obj)
		{
			_color.Background = ColorBrush;
		}

		/// <summary>
		/// Selections 0 to 3 map to None, Uniform, UniformToFill and Fill, and any other selection
		/// throws; SetStretch is the reverse and ignores unmapped values.
		/// </summary>
		System.Windows.Media.Stretch Stretch
		{
			get
			{
				switch (_stretch.SelectionNo) {
					case 0:
						return System.Windows.Media.Stretch.None;
					case 1:
						return System.Windows.Media.Stretch.Uniform;
					case 2:
						return System.Windows.Media.Stretch.UniformToFill;
					case 3:
						return System.Windows.Media.Stretch.Fill;
					default:
						throw new Exception();
				}
			}
		}
		private void SetStretch(System.Windows.Media.Stretch st)
		{
			switch (st) {
				case System.Windows.Media.Stretch.None:
					_stretch.SelectionNo = 0;
					break;
				case System.Windows.Media.Stretch.Uniform:
					_stretch.SelectionNo = 1;
					break;
				case System.Windows.Media.Stretch.UniformToFill:
					_stretch.SelectionNo = 2;
					break;
				case System.Windows.Media.Stretch.Fill:
					_stretch.SelectionNo = 3;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Opens the picker with the current resource list; only on OK does the chosen image
		/// replace _bimage and refresh both previews.
		/// </summary>
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			var dlg = new ImagePickerDialog.ImagePickerDialog();

			dlg.Title = GetStr("Select an image", "イメージ選択");
			dlg.SetResourceItems(_imageResource);
			dlg.NoSelectionImageFileMessage = NoSelectionImageFileMessage;

			var result = dlg.ShowDialog();

			if (result == true) {
				_bimage = dlg.Image;

				_color.Background = this.ColorBrush;
				_image.Background = this.ColorBrush;
			}
		}

		private void stretch_SelectionChanded(object arg1, int arg2)
		{
			_color.Background = this.ColorBrush;
			_image.Background = this.ColorBrush;
		}


		public static void SetDefaultImageResource(ImagePickerDialog.ImagePickerDialog.ResourceItem[] res)
		{
			_imageResource = res;
		}

		private void db_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			_color.Background = this.ColorBrush;
			_image.Background = this.ColorBrush;
		}
		
		/// <summary>
		/// The click's x is scaled by the rendered width to 0..255 and clamped, since captured
		/// drags can go past either edge. With width 200, x=100 gives 127, and x=-20 gives 0.
		/// Setting the slider also runs slider_ValueChanged.
		/// </summary>
		private void SetFromGradientBar(System.Windows.Shapes.Rectangle rct, Point pos)
		{
			double width = rct.RenderSize.Width;

			if (rct == _grdR) {
				int ir = (int)(pos.X * 255 / width);
				ir = Math.Clamp(ir, 0, 255);
				_sliderR.Value = ir;
				_textR.Text = ir.ToString();
			}
			if (rct == _grdG) {
				int ig = (int)(pos.X * 255 / width);
				ig = Math.Clamp(ig, 0, 255);
				_sliderG.Value = ig;
				_textG.Text = ig.ToString();
			}
			if (rct == _grdB) {
				int ib = (int)(pos.X * 255 / width);
				ib = Math.Clamp(ib, 0, 255);
				_sliderB.Value = ib;
				_textB.Text = ib.ToString();
			}
			if (rct == _grdA) {
				int ia = (int)(pos.X * 255 / width);
				ia = Math.Clamp(ia, 0, 255);
				_sliderA.Value = ia;
				_textA.Text = ia.ToString();
			}

			UpdateGradientBarAndColor();
		}

		static string GetStr(string en, string jp)
		{
			if (s_region == "jp") {
				return jp;
			} else {
				return en;
			}
		}

		/// <summary>
		/// UpdateGradientBarAndColor and the slider handlers run here before LoadPallet creates
		/// _items. That is harmless only because no palette entry can be selected until the list is
		/// bound.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.Initialize();
			_gradient.SetValue(Grid.RowProperty, 0);

			UpdateGradientBarAndColor();

			int ir = _rgba.R;
			int ig = _rgba.G;
			int ib = _rgba.B;
			int ia = 255;
			if (_rgba.A != null) {
				ia = _rgba.A.Value;
			}

			_sliderR.Value = ir;
			_sliderG.Value = ig;
			_sliderB.Value = ib;
			_sliderA.Value = ia;

			_textR.Text = ir.ToString();
			_textG.Text = ig.ToString();
			_textB.Text = ib.ToString();
			_textA.Text = ia.ToString();

			LoadPallet();

			_colorLib.ItemsSource = _items;

			_gradient.SetColorPallet(_items);

			_color.Background = this.ColorBrush;

			_cancel.Content = GetStr("Cancel", "キャンセル");
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Any tag other than "ok" counts as cancel; the palette is saved in both cases.
			if ((sender as System.Windows.Controls.Button).Tag.ToString() == "ok") {
				DialogResult = true;
			} else {
				DialogResult = false;
			}
			SavePallet();
		}

		private void OnCancel(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.SavePallet();
		}

		private void tab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this._color.Background = this.ColorBrush;
			// The image preview is refreshed only when the image tab is the one shown.
			if (_tab.SelectedIndex == 2) {
				this._image.Background = this.ColorBrush;
			}
		}
	}
}
