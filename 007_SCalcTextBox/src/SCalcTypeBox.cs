/*
 * Draws a single row of clickable text labels, one for each SCalcTextBox.DisplayMode value, and
 * lets the user pick one of them. Setup measures each label in the current font and places them
 * left to right, starting at StartLeft and StartTop with ButtonMargin between them. Update copies
 * _selection onto the labels by index, and UpdateHilight does the same for the hovered index.
 * Mouse movement sets the hover highlight, the hand cursor and the tooltip, and a left-button
 * release on another label changes the selection and raises SelectionChanged. The code treats a
 * label's array index and its mode's integer value as the same number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Interop;

using SSys;
using cssys;
using CsCalcLib;
using static SSys.SDrawing;

namespace SCalcTextBox
{
    public class SCalcTypeBox : SSys.CustomControlBase
    {
        /// <summary>
        /// One label. It holds its mode, its upper-cased text and its measured rectangle, plus the
        /// selected and highlighted flags that the owning control sets.
        /// </summary>
        protected class Button
        {
            /// <summary>
            /// Owner reference, used to measure text and to read the owner's color table and bar
            /// thickness.
            /// </summary>
            private SCalcTypeBox _typeBox;

            /// <summary>
            /// Hit area and draw origin, sized by GetTextSize, so it is 6% wider than the measured
            /// text.
            /// </summary>
            private Rect _rect;

            private string _text;

            public SCalcTextBox.DisplayMode Mode { get; set; }

            /// <summary>
            /// Same as the rectangle's width; Setup reads it to place the next label.
            /// </summary>
            public double Width { get; set; }

            public bool IsSelect { get; set; }

            public bool IsHilight { get; set; }

            public Button(SCalcTypeBox typeBox, SCalcTextBox.DisplayMode mode, double x, double y)
            {
                _typeBox = typeBox;
                Mode = mode;
                // The label text is the enum member name in upper case.
                _text = mode.ToString().ToUpper();

                Size sz = typeBox.GetTextSize(_text);
                _rect = new Rect(x, y, sz.Width, sz.Height);
                Width = sz.Width;
            }

            public bool HitTest(Point pt)
            {
                return _rect.Contains(pt);
            }

            /// <summary>
            /// Highlight takes precedence over selection for the text color (indices 14, 15 and 13
            /// of the owner's table). The bar is drawn only for the selected label.
            /// </summary>
            public void OnRendering(SDrawing dr)
            {
                Brush brush = null;
                if (IsHilight)
                {
                    brush = _typeBox._systemColor[14];
                }
                else if (IsSelect)
                {
                    brush = _typeBox._systemColor[15];
                }
                else
                {
                    brush = _typeBox._systemColor[13];
                }
                dr.DrawText(_text, _rect.Left, _rect.Top, brush);

                if (IsSelect)
                {
                    // The bar starts one unit below the text, is as wide as the label and is
                    // SelectionBorderSize tall.
                    dr.Fill(_rect.Left, _rect.Bottom + 1, Width, _typeBox.SelectionBorderSize, _typeBox._systemColor[16]);
                }
            }
        }

        public static DependencyProperty FontFaceProperty =
            DependencyProperty.Register(nameof(FontFace), typeof(string), typeof(SCalcTypeBox),
                new PropertyMetadata("ＭＳ ゴシック", OnFontFaceChanged));
        /// <summary>
        /// Each layout property's callback runs Setup and then Update. Setup replaces every Button
        /// object, so without Update the new labels would lose their selected flag. A hover
        /// highlight stays cleared until the mouse moves again.
        /// </summary>
        private static void OnFontFaceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SCalcTypeBox typeBox = (sender as SCalcTypeBox);

            if (typeBox != null)
            {
                typeBox.Setup();
                typeBox.Update();
            }
        }
        public string FontFace
        {
            get { return (string)GetValue(FontFaceProperty); }
            set { SetValue(FontFaceProperty, value); }
        }


        /// <summary>
        /// X position of the first label; later labels follow on from it.
        /// </summary>
        public static DependencyProperty StartLeftProperty =
            DependencyProperty.Register(nameof(StartLeft), typeof(double), typeof(SCalcTypeBox),
                new PropertyMetadata(4.0, OnStartLeftChanged));
        private static void OnStartLeftChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SCalcTypeBox typeBox = (sender as SCalcTypeBox);

            if (typeBox != null)
            {
                typeBox.Setup();
                typeBox.Update();
            }
        }
        public double StartLeft
        {
            get { return (double)GetValue(StartLeftProperty); }
            set { SetValue(StartLeftProperty, value); }
        }


        /// <summary>
        /// Y position shared by every label, since all of them sit on one row.
        /// </summary>
        public static DependencyProperty StartTopProperty =
            DependencyProperty.Register(nameof(StartTop), typeof(double), typeof(SCalcTypeBox),
                new PropertyMetadata(1.0, OnStartTopChanged));
        private static void OnStartTopChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SCalcTypeBox typeBox = (sender as SCalcTypeBox);

            if (typeBox != null)
            {
                typeBox.Setup();
                typeBox.Update();
            }
        }
        public double StartTop
        {
            get { return (double)GetValue(StartTopProperty); }
            set { SetValue(StartTopProperty, value); }
        }


        /// <summary>
        /// Gap added after each label's width. With StartLeft 4, widths 30 and 40 and margin 10,
        /// the labels start at x = 4, 44 and 94.
        /// </summary>
        public static DependencyProperty ButtonMarginProperty =
            DependencyProperty.Register(nameof(ButtonMargin), typeof(double), typeof(SCalcTypeBox),
                new PropertyMetadata(10.0, OnButtonMarginChanged));
        private static void OnButtonMarginChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SCalcTypeBox typeBox = (sender as SCalcTypeBox);

            if (typeBox != null)
            {
                typeBox.Setup();
                typeBox.Update();
            }
        }
        public double ButtonMargin
        {
            get { return (double)GetValue(ButtonMarginProperty); }
            set { SetValue(ButtonMarginProperty, value); }
        }


        /// <summary>
        /// Thickness of the bar under the selected label.
        /// </summary>
        public static DependencyProperty SelectionBorderSizeProperty =
            DependencyProperty.Register(nameof(SelectionBorderSize), typeof(double), typeof(SCalcTypeBox),
                new PropertyMetadata(3.0, OnSelectionBorderSizeChanged));
        private static void OnSelectionBorderSizeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SCalcTypeBox typeBox = (sender as SCalcTypeBox);

            if (typeBox != null)
            {
                typeBox.Setup();
                typeBox.Update();
            }
        }
        public double SelectionBorderSize
        {
            get { return (double)GetValue(SelectionBorderSizeProperty); }
            set { SetValue(SelectionBorderSizeProperty, value); }
        }

        /// <summary>
        /// Raised only by a mouse click that changes the selection; setting Selection in code does
        /// not raise it.
        /// </summary>
        public event Action<object, SCalcTextBox.DisplayMode> SelectionChanged;

        public const string BaseChar = "0";
        public const double LineSpace = 1;
        protected const double DefaultFontSize = 16;

        protected string _region;
        /// <summary>
        /// Index of the hovered label, or -1 when none is hovered.
        /// </summary>
        protected int _hilight = -1;
        /// <summary>
        /// Set at the end of OnLoaded; until then OnRendering draws nothing.
        /// </summary>
        protected bool _isInitialized;

        protected SCalcTextBox.DisplayMode _selection;

        protected ToolTip _tooltip = new ToolTip();

        /// <summary>
        /// The table is read by position, so a replacement array needs at least 17 entries: index 0
        /// is the background and indices 13 to 16 are used by the labels.
        /// </summary>
        protected Brush[] _systemColor = new Brush[]
        {
            ColorBrush("#444"),     // Back
            ColorBrush("#CCF"),     // DigitColor
            ColorBrush("#877A"),    // EqualBack
            ColorBrush("#8CCF"),    // False
            ColorBrush("#BBF"),     // PointButton
            ColorBrush("#AAF"),     // DigitButton
            ColorBrush("#FD8"),     // OperatorButton
            ColorBrush("#5DD"),     // FunctionButton
            ColorBrush("#86F"),     // StatButton
            ColorBrush("#BB5"),     // EqualButton
            ColorBrush("#777"),     // DefaultButton
            ColorBrush("#7E7"),     // True
            ColorBrush("#F80"),     // Error
            ColorBrush("#CCD"),     // MainText
            ColorBrush("#FFC"),     // MainTextHilight
            ColorBrush("#CCF"),     // SelectionTextColor
            ColorBrush("#EA0"),     // SelectionBarColor
        };

        /// <summary>
        /// Tooltip texts in the same order as the labels, chosen once in the constructor according
        /// to the region.
        /// </summary>
        protected string[] _toolTipMessages;

        protected Size _charSize;

        /// <summary>
        /// Fixed English culture handed to the drawing object.
        /// </summary>
        protected CultureInfo _cultureInfo = new CultureInfo("en");
        /// <summary>
        /// Four slots, filled by Setup in Enum.GetValues order.
        /// </summary>
        protected Button[] _buttons = new Button[4];

        /// <summary>
        /// The control cannot take focus and hides both scrollbars. The tooltip is placed relative
        /// to this control, so the offsets set on mouse move are control coordinates.
        /// </summary>
        public SCalcTypeBox()
        {
            Loaded += OnLoaded;

            Focusable = false;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // The region code is read once; GetStr compares it to pick the language of each text.
            _region = SCulture.GetRegionCode();

            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _tooltip.PlacementTarget = this;
            _tooltip.HorizontalOffset = 0;
            _tooltip.VerticalOffset = 0;

            _toolTipMessages = new string[]
            {
                GetStr("Real number representation", "実数値表記"),
                GetStr("Integer number representation", "整数値表記"),
                GetStr("Hexadecimal number representation", "16進数値表記"),
                GetStr("Binary number representation", "2進数値表記"),
            };

            BgBrush = null;
        }

        public SCalcTextBox TextBox
        {
            get; set;
        }

        /// <summary>
        /// Exposes the array itself, so changing an element changes this control's colors. Neither
        /// path redraws the control.
        /// </summary>
        public Brush[] SystemColors
        {
            get
            {
                return _systemColor;
            }
            set
            {
                _systemColor = value;
            }
        }

        public SCalcTextBox.DisplayMode Selection
        {
            get
            {
                return _selection;
            }
            // Before Setup has filled the slots only the value is kept, and OnLoaded marks the
            // label.
            set
            {
                _selection = value;
                Update();
            }
        }

        /// <summary>
        /// The null-conditional skips slots that Setup has not filled yet, so this can run before
        /// load.
        /// </summary>
        public void Update()
        {
            int n = 0;
            foreach (var btn in _buttons)
            {
                btn?.IsSelect = n == (int)_selection;
                n++;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Layout has to exist before Update can mark the selected label. _isInitialized is set
        /// afterwards so the first render sees complete labels.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusVisualStyle = null;

            Setup();

            Update();

            _isInitialized = true;
            InvalidateVisual();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Label positions depend only on the properties and the font, but they are rebuilt on
        /// every resize as well.
        /// </summary>
        protected override void OnSizeChanded()
        {
            base.OnSizeChanded();

            Setup();
            Update();
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Each label under the pointer gets the tooltip. Only a label that is not selected becomes
        /// highlighted and shows the hand cursor, and UpdateHilight runs only when the hovered
        /// index actually changes.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            Point pt = e.GetPosition(this);

            bool noHilight = true;
            bool noTooltip = true;
            int n = 0;
            foreach (var btn in _buttons)
            {
                if (btn.HitTest(pt))
                {
                    if ((int)_selection != n)
                    {
                        if (_hilight != n)
                        {
                            _hilight = n;
                            UpdateHilight();
                        }
                        Mouse.OverrideCursor = Cursors.Hand;

                        noHilight = false;
                    }

                    // The tooltip sits 24 units below the pointer, so it does not cover the label.
                    _tooltip.Content = _toolTipMessages[n];
                    _tooltip.IsOpen = true;
                    _tooltip.HorizontalOffset = pt.X;
                    _tooltip.VerticalOffset = pt.Y + 24;

                    noTooltip = false;
                }
                n++;
            }
            // This is also true while the pointer is over the selected label, so hovering that
            // label clears the highlight and restores the cursor.
            if (noHilight)
            {
                _hilight = -1;
                UpdateHilight();
                Mouse.OverrideCursor = null;
            }
            if (noTooltip)
            {
                _tooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// A release on the label that is already selected does nothing. On a change, the event
        /// fires before Update redraws, and the return stops the scan.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Point pt = e.GetPosition(this);

            int n = 0;
            foreach (var btn in _buttons)
            {
                if (btn.HitTest(pt))
                {
                    var mode = (SCalcTextBox.DisplayMode)n;
                    if (_selection != mode)
                    {
                        _selection = mode;

                        if (SelectionChanged != null)
                        {
                            SelectionChanged(this, mode);
                        }

                        Update();
                        return;
                    }
                }
                n++;
            }
        }

        /// <summary>
        /// Leaving the control clears the highlight, the tooltip and the cursor override, so no
        /// hand cursor is left set over other controls.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            _hilight = -1;
            UpdateHilight();
            _tooltip.IsOpen = false;
            Mouse.OverrideCursor = null;
            InvalidateVisual();
        }

        /// <summary>
        /// The base class is not called, so wheel input has no effect here.
        /// </summary>
        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// The background fill reaches one unit beyond the content on every side. Labels draw in
        /// bold with this control's font settings.
        /// </summary>
        protected override void OnRendering(SDrawing dr, Size sz)
        {
            if (!_isInitialized)
            {
                return;
            }
            dr.CultureInfo = _cultureInfo;
            dr.FontFace = FontFace;
            dr.FontSize = FontSize;
            dr.FontBold = true;

            dr.Fill(-1, -1, ContentSize.Width + 2, ContentSize.Height + 2, _systemColor[0]);

            foreach (var btn in _buttons)
            {
                btn.OnRendering(dr);
            }
        }

        /// <summary>
        /// Setup creates new Button objects on every call and measures BaseChar into _charSize.
        /// Each label's x is the previous x plus its width plus ButtonMargin.
        /// </summary>
        protected void Setup()
        {
            _charSize = GetTextSize(BaseChar);
            double x = StartLeft;
            double y = StartTop;
            int n = 0;
            foreach (SCalcTextBox.DisplayMode mode in Enum.GetValues(typeof(SCalcTextBox.DisplayMode)))
            {
                var button = new Button(this, mode, x, y);
                _buttons[n] = button;
                x += button.Width + ButtonMargin;
                n++;
            }
        }

        /// <summary>
        /// Sets the highlight flag only on the label whose index equals _hilight. A value of -1
        /// clears every label.
        /// </summary>
        protected void UpdateHilight()
        {
            int n = 0;
            foreach (var btn in _buttons)
            {
                btn.IsHilight = n == _hilight;
                n++;
            }
            InvalidateVisual();
        }

        /// <summary>
        /// The measured width is widened by 6%, for example 20 becomes 21.2. Both the hit areas and
        /// the spacing use this widened width.
        /// </summary>
        protected Size GetTextSize(string text)
        {
            Size sz = WpfStringUtil.MeasureText(text, FontFace, FontSize);
            sz.Width *= 1.06;
            return sz;
        }

        /// <summary>
        /// Only the exact code "jp" selects the Japanese text; any other region gets English.
        /// </summary>
        protected string GetStr(string en, string jp)
        {
            return _region == "jp" ? jp : en;
        }
    }
}
