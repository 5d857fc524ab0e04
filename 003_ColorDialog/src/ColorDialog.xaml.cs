/*
 * A color-picker dialog that holds one editable SRGBA in Color and keeps red, green, blue and
 * alpha sliders, number text boxes and clickable gradient bars in step with it, alongside a list
 * of palette colors. Each input writes into Color, either directly or through a slider whose
 * change handler does. UpdateGradientBarAndColor then repaints the bars and the preview and copies
 * the color into the selected palette entry. The palette is either an imported collection or comes
 * from Pallet.bin under the application data directory. It is loaded when the window loads and,
 * unless imported, written back when a button is clicked or the window closes.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;

using cssys;
using SSys;

namespace ColorDialog {
    public partial class ColorDialog : SDialog {
        #region Item
        /// <summary>
        /// A palette entry whose PropertyChanged event on Color lets the bound list refresh when
        /// UpdateGradientBarAndColor writes into the selected entry.
        /// </summary>
        public class Item : INotifyPropertyChanged {
            protected SRGBA _rgba;
            public SRGBA Color { 
                get {
                    return _rgba;
                }
                set {
                    _rgba = value;
                    NotifyPropertyChanged("Color");
                }
            }

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged(string info)
            {
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// True only between a mouse press and release on a gradient bar, so moving the mouse
        /// without a held button changes nothing.
        /// </summary>
        protected bool _isDrag = false;        
        protected string _region = "en";
        protected ObservableCollection<Item> _items = null;
        /// <summary>
        /// With an imported palette, LoadPallet keeps it as given and SavePallet leaves Pallet.bin
        /// alone.
        /// </summary>
        protected bool _importItems = false;

        // Field.Color
        protected SRGBA _rgba = SRGBA.FromObject("#FFFFFF");
        public SRGBA Color { 
            get { return _rgba; }
            // The setter stores a new SRGBA built from the given components, so later slider and
            // text edits change the dialog's own instance and not the object the caller passed in.
            set { _rgba = new SRGBA(value.R, value.G, value.B, value.A); }
        }

        public ColorDialog()
        {
            _region = SCulture.GetRegionCode();
            InitializeComponent();
            Title = GetStr("Color picker", "カラー取得ダイアログ");
            Loaded += SDialog_Loaded;
            // Closing also fires after a button sets DialogResult, so the palette is saved on that
            // path as well.
            Closing += OnCancel;
        }

        public void ImportColorPallet(ObservableCollection<Item> pal)
        {
            _items = pal;
            _importItems = pal != null;
        }

        /// <summary>
        /// Each bar shows one channel's full range with the other two held at their current values;
        /// with G=10 and B=20, for example, the red bar runs from (0,10,20) to (255,10,20). The
        /// alpha bar is a fixed black-to-white ramp.
        /// </summary>
        protected void UpdateGradientBarAndColor() {
            int r = Color.R;
            int g = Color.G;
            int b = Color.B;
            _grdR.Fill = SSys.SDrawing.GradientBrush(SSys.SRGBA.FromRGB(0, g, b), SSys.SRGBA.FromRGB(255, g, b), true);
            _grdG.Fill = SSys.SDrawing.GradientBrush(SSys.SRGBA.FromRGB(r, 0, b), SSys.SRGBA.FromRGB(r, 255, b), true);
            _grdB.Fill = SSys.SDrawing.GradientBrush(SSys.SRGBA.FromRGB(r, g, 0), SSys.SRGBA.FromRGB(r, g, 255), true);
            _grdA.Fill = SSys.SDrawing.GradientBrush("#000", "#FFF", true);
            _color.Background = SDrawing.ColorBrush(Color);
            var selidx = _colorLib.SelectedIndex;
            // SelectedIndex stays -1 until the palette is bound and an entry is chosen, so calls
            // made during loading leave _items untouched. A null alpha stores an RGB-only color.
            if (selidx >= 0) {
                if (Color.A != null) {
                    _items[selidx].Color = SRGBA.FromRGBA(r, g, b, (int)Color.A);
                } else {
                    _items[selidx].Color = SRGBA.FromRGB(r, g, b);
                }
            }
        }

        protected void LoadPallet()
        {
            // Runs only when no palette is present yet. The file holds an unsigned 16-bit count
            // followed by that many color strings.
            if (_items == null) {
                SPath path = SPath.FromApplicationDataDirectoryBase("SSysCommon/Pallet.bin");
                try {
                    var buf = new ByteBuffer(SFiles.ReadBinaryFile((string)path));
                    _items = new ObservableCollection<Item>();
                    var count = buf.GetUShort();
                    for (int i = 0; i < count; i++) {
                        _items.Add(new Item {
                            Color = SRGBA.FromObject(buf.GetString())
                        });
                    }
                } catch (Exception) {
                    _items = new ObservableCollection<Item>();
                    foreach (var stub in Enumerable.Range(0, 24)) {
                        _items.Add(new Item {
                            Color = SRGBA.FromRGB(0, 0, 0)
                        });
                    }
                }
            }
        }

        protected void SavePallet()
        {
            if (!_importItems) {
                SPath path = SPath.FromApplicationDataDirectoryBase("SSysCommon/Pallet.bin");
                // The folder is created first so the write has somewhere to go. Errors inside the
                // try are ignored.
                Directory.CreateDirectory(path.Directory);
                try {
                    var buf = new ByteBuffer(8192);
                    // Uses the layout LoadPallet reads: the count first, then each color's Str
                    // form.
                    buf.PutUShort((ushort)_items.Count());
                    foreach (var itm in _items) {
                        buf.PutString(itm.Color.Str);
                    }
                    SFiles.WriteBinaryFile(path.Path, buf.ToArray());
                } catch (Exception) {}
            }
        }

        #region EventHandler

        #region SDialog
        private void SDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            UpdateGradientBarAndColor();
            int r = Color.R;
            int g = Color.G;
            int b = Color.B;
            // A null alpha is shown as 255, fully opaque.
            int a = 255;
            if (Color.A != null) a = (int)Color.A;

            _sliderR.Value = r;
            _sliderG.Value = g;
            _sliderB.Value = b;
            _sliderA.Value = a;
            _textR.Text = r.ToString();
            _textG.Text = g.ToString();
            _textB.Text = b.ToString();
            _textA.Text = a.ToString();

            // The palette is bound only after the sliders are set, so the slider handlers that
            // fired above found no selected entry.
            LoadPallet();
            _colorLib.ItemsSource = _items;
            
            _cancel.Content = GetStr("Cancel", "キャンセル");
        }
        #endregion

        #region Gradient_Drag
        private void grd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            SetFromGradientBar(rct, e.GetPosition((UIElement)sender));
            // Capturing the mouse keeps move and release events coming to this bar even when the
            // pointer leaves it during a drag.
            rct.CaptureMouse();
            _isDrag = true;
        }
        private void grd_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDrag) {
                Rectangle rct = sender as Rectangle;
                SetFromGradientBar(rct, e.GetPosition((UIElement)sender));
            }
        }
        private void grd_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rct = sender as Rectangle;
            SetFromGradientBar(rct, e.GetPosition((UIElement)sender));
            rct.ReleaseMouseCapture();
            _isDrag = false;
        }
        #endregion

        #region Slider
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Any RGB slider change reads all three sliders, so Color matches them afterwards. An
            // alpha change only updates the alpha text; it does not repaint the bars or touch the
            // palette entry.
            if (sender == _sliderR || sender == _sliderG || sender == _sliderB) {
                Color.R = (byte)_sliderR.Value;
                Color.G = (byte)_sliderG.Value;
                Color.B = (byte)_sliderB.Value;
                int r = Color.R;
                int g = Color.G;
                int b = Color.B;
                _textR.Text = r.ToString();
                _textG.Text = g.ToString();
                _textB.Text = b.ToString();
                UpdateGradientBarAndColor();
            }
            else {
                Color.A = (byte)_sliderA.Value;
                _textA.Text = ((byte)Color.A).ToString();
            }
        }
        #endregion

        #region Button
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (((sender as Button).Tag).ToString() == "ok") {
                DialogResult = true;
            } else {
                DialogResult = false;
            }
            // The palette is saved for both OK and Cancel, so palette edits persist even when the
            // chosen color is discarded.
            SavePallet();
        }
        #endregion

        #region Window
        private void OnCancel(object sender, CancelEventArgs e)
        {
            SavePallet();
        }
        #endregion

        #region ColorLibrary_Drag
        private void colorLib_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selidx = _colorLib.SelectedIndex;
            if (selidx >= 0) {
                // Copies the stored color into the dialog's own Color component by component,
                // including a null alpha. Setting the sliders afterwards raises their change
                // handlers, which repaint the bars.
                var clr = _items[selidx].Color;
                Color.R = clr.R; 
                Color.G = clr.G; 
                Color.B = clr.B; 
                Color.A = clr.A;

                int r = Color.R;
                int g = Color.G;
                int b = Color.B;
                int a = 255;
                if (Color.A != null) a = (int)Color.A;
                _sliderR.Value = r;
                _sliderG.Value = g;
                _sliderB.Value = b;
                _sliderA.Value = a;
                _textR.Text = r.ToString();
                _textG.Text = g.ToString();
                _textB.Text = b.ToString();
                _textA.Text = a.ToString();
            }
        }
        #endregion

        #region TextValidation
        /// <summary>
        /// Returns an error message for text that is not a whole number from 0 to 255, and null
        /// when the value is accepted and applied to both the slider and Color. Int32.Parse throws
        /// for empty text, non-digits and values beyond the int range, and all of these get the
        /// numbers-only message.
        /// </summary>
        private string text_Validation(object sender, string arg)
        {
            int val = 0;
            try {
                val = Int32.Parse(arg);
            } catch (Exception) {
                return GetStr(
                        "You should input numbers.",
                        "数字のみ入力できます。"
                       );
            }
            if (val < 0 || val > 255) {
                return GetStr(
                        "You should input a value between 0 and 255.",
                        "0～255の値を入力できます。"
                       );
            }
            if (sender == _textR) {
                _sliderR.Value = val;
                Color.R = (byte)val;
            }
            if (sender == _textG) {
                _sliderG.Value = val;
                Color.G = (byte)val;
            }
            if (sender == _textB) {
                _sliderB.Value = val;
                Color.B = (byte)val;
            }
            if (sender == _textA) {
                _sliderA.Value = val;
                Color.A = (byte)val;
            }
            UpdateGradientBarAndColor();
            return null;
        }
        #endregion
        #endregion

        #region Util
        private void SetFromGradientBar(Rectangle rct, Point pos)
        {
            double width = rct.RenderSize.Width;

            if (rct == _grdR) {
                // Maps the x position across the bar's width onto 0..255; on a 200-pixel bar,
                // x=100 gives 100*255/200=127.5, which truncates to 127. Clamp keeps the value in
                // range while a captured drag goes past either end.
                int r = (int)(pos.X * 255 / width);
                r = Math.Clamp(r, 0, 255);
                // Setting the slider raises its change handler, which is what writes the value
                // into Color.
                _sliderR.Value = r;
                _textR.Text = r.ToString();
            }
            if (rct == _grdG) {
                int g = (int)(pos.X * 255 / width);
                g = Math.Clamp(g, 0, 255);
                _sliderG.Value = g;
                _textG.Text = g.ToString();
            }
            if (rct == _grdB) {
                int b = (int)(pos.X * 255 / width);
                b = Math.Clamp(b, 0, 255);
                _sliderB.Value = b;
                _textB.Text = b.ToString();
            }
            if (rct == _grdA) {
                int a = (int)(pos.X * 255 / width);
                a = Math.Clamp(a, 0, 255);
                _sliderA.Value = a;
                _textA.Text = a.ToString();
            }
            UpdateGradientBarAndColor();
        }

        private string GetStr(string en, string jp)
        {
            // Any region code other than "jp" falls back to English.
            if (_region == "jp") {
                return jp;
            }
            return en;
        }
        #endregion
    }
}
