/*
 * Draws a blinking text caret as a half-transparent rectangle in an adorner over an owner element,
 * and builds a character-position map of a shared StringBuilder for hit testing. Caret shows,
 * hides and blinks the adorner through a timer, but only while the owner has keyboard focus.
 * CharHitManager lays the text out one character at a time from a start point, wrapping at the
 * render width, and fills its CharHit with one rectangle per index. CharHit then maps a point to a
 * text index, or an index to its top-left corner and width. SetFont must run before UpdateCharHit,
 * because the line height comes from measuring "0".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using SSys;

namespace SCalcTextBox
{
    public class Caret : IDisposable
    {
        private ControlAdorner _adorner;
        private Rectangle _rectangle;
        private Brush _brush = Brushes.Black;
        private FrameworkElement _owner;
        private STimer _timer;
        /// <summary>
        /// Records whether the adorner is currently shown, so Show and each blink tick know which
        /// way to toggle.
        /// </summary>
        private bool _isShow = false;
        /// <summary>
        /// Set only by the focus handlers; while it is false, Show and the blink ticks change
        /// nothing.
        /// </summary>
        private bool _hasFocus = false;

        // キャレットの幅
        public double CaretWidth
        {
            get { return _rectangle.Width; }
            // Show restarts the blink, so a resized caret appears at once when focused.
            set { _rectangle.Width = value; Show(); }
        }

        // キャレットの高さ
        public double CaretHeight
        {
            get { return _rectangle.Height; }
            set { _rectangle.Height = value; Show(); }
        }

        // キャレットのブラシ デフォルト＝Brushes.Black
        public Brush CaretBrush
        {
            set { _brush = value; _rectangle.Fill = _brush; }
        }

        // キャレットの座標
        public Point CaretPos
        {
            set
            {
                // Only moves the adorner relative to the owner; visibility is left as it is.
                _adorner.LeftOffset = value.X;
                _adorner.TopOffset = value.Y;
            }
        }

        public Caret(FrameworkElement owner)
        {
            _rectangle = new Rectangle();
            _rectangle.Fill = _brush;
            _rectangle.StrokeThickness = 0;
            _owner = owner;
            _adorner = new ControlAdorner(_owner, true, false);
            _adorner.Content = _rectangle;
            // 300 is the fade used by blink ticks; Show and Hide set it to 0 for the duration of
            // their own call.
            _adorner.Opacity = 0.5;
            _adorner.AnimDuration = 300;
            // The timer starts at once, but its ticks do nothing until focus arrives.
            _timer = new STimer(TimerFunc, 0.6, true);
            _timer.Start();

            _owner.GotKeyboardFocus += GotKeyboardFocus;
            _owner.LostKeyboardFocus += LostKeyboardFocus;
        }

        private void LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            _hasFocus = false;
            Hide();
            _timer.Stop();
        }

        private void GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            _hasFocus = true;
            Show();
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Stop();
            _adorner.Hide();
            _owner.GotKeyboardFocus -= GotKeyboardFocus;
            _owner.LostKeyboardFocus -= LostKeyboardFocus;
        }

        /// <summary>
        /// Makes the caret visible at once and restarts the timer so a full blink period follows;
        /// if it is already shown, it is hidden and shown again to reset the blink phase.
        /// </summary>
        public void Show()
        {
            if (_hasFocus)
            {
                if (_isShow == false)
                {
                    _isShow = true;
                    // A zero duration shows the caret without a fade; restoring 300 keeps blink
                    // ticks animated.
                    _adorner.AnimDuration = 0;
                    _adorner.Show();
                    _adorner.AnimDuration = 300;
                    _timer.Start();
                }
                else
                {
                    _adorner.Hide();
                    _timer.Stop();
                    _adorner.AnimDuration = 0;
                    _adorner.Show();
                    _adorner.AnimDuration = 300;
                    _timer.Start();
                }
                _adorner.InvalidateVisual();
            }
        }

        /// <summary>
        /// Hides a visible caret; the timer is stopped either way, so no blink tick shows a caret
        /// that a blink had already hidden.
        /// </summary>
        public void Hide(bool noAnimation = false)
        {
            if (_isShow)
            {
                _adorner.AnimDuration = 0;
                _isShow = false;
                _adorner.Hide(noAnimation);
                _adorner.AnimDuration = 300;
            }
            _timer.Stop();
        }

        /// <summary>
        /// Each tick flips visibility with the animated duration, which makes the blink.
        /// </summary>
        void TimerFunc(object? sender, EventArgs e)
        {
            if (_hasFocus)
            {
                if (_isShow)
                {
                    _isShow = false;
                    _adorner.Hide();
                }
                else
                {
                    _isShow = true;
                    _adorner.Show();
                }
            }
        }
    }
    /// <summary>
    /// One laid-out character: its rectangle and its text index.
    /// </summary>
    class ChrHit
    {
        public Rect rect;
        public int pos;
    }

    public class CharHit
    {
        private List<ChrHit> _chars = new List<ChrHit>();
        public CharHit() { }

        public void Clear()
        {
            _chars.Clear();
        }

        public void Add(double x, double y, double w, double h, int pos)
        {
            // Entries with negative width or height are dropped; zero-size entries are kept.
            if (w < 0 || h < 0)
            {
                return;
            }

            var ch = new ChrHit();
            ch.rect = new Rect(x, y, w, h);
            ch.pos = pos;
            _chars.Add(ch);
        }

        /// <summary>
        /// Linear scan where the first match wins; bounds are half-open, so an edge shared by
        /// neighbours goes to the right-hand one, and -1 means no rectangle holds the point.
        /// </summary>
        public int HitTest(Point pt)
        {
            foreach (var ch in _chars)
            {
                if (pt.X >= ch.rect.Left && pt.X < ch.rect.Right &&
                    pt.Y >= ch.rect.Top && pt.Y < ch.rect.Bottom)
                {
                    return ch.pos;
                }
            }
            return -1;
        }

        public Point? GetXY(int pos)
        {
            // Indexes the list by position rather than by the stored pos field; an index out of
            // range gives null.
            if (pos >= 0 && pos < _chars.Count)
            {
                var ch = _chars[pos];
                return new Point(ch.rect.Left, ch.rect.Top);
            }
            return null;
        }

        public double GetWidth(int pos)
        {
            if (pos >= 0 && pos < _chars.Count)
            {
                var ch = _chars[pos];
                return ch.rect.Right - ch.rect.Left;
            }
            return 0;
        }
    }

    public class CharHitManager
    {
        private System.Text.StringBuilder _text;
        private CharHit _charHit = new CharHit();
        private string _fontFace = "";
        private double _fontSize;
        private double _tw;
        private double _th;
        private Size _renderSize;
        private double _maxHeight;

        public CharHitManager(System.Text.StringBuilder text)
        {
            this._text = text;
        }

        public CharHit CharHit
        {
            get { return _charHit; }
        }

        public Size RenderSize
        {
            set { this._renderSize = value; }
        }

        public bool SpecialMulDivChar { get; set; }

        public double MaxHeight
        {
            get { return _maxHeight; }
        }

        public void SetFont(string fontFace, double fontSize)
        {
            _fontFace = fontFace;
            _fontSize = fontSize;
            // Line height is the height of "0" plus one, for every line.
            Size size = GetTextSize("0");
            _tw = size.Width;
            _th = size.Height + 1;
        }

        /// <summary>
        /// Returns the index of the first character whose wrapped line does not fit vertically, or
        /// 0 when all text fits; MaxHeight is updated on both paths.
        /// </summary>
        public int UpdateCharHit(double x, double y)
        {
            String? text = _text.ToString();
            double startX, left, startY;
            startX = x;
            startY = y;
            int i = 0;
            double rw = _renderSize.Width;
            double rh = _renderSize.Height;

            _charHit.Clear();
            for (; i < text.Length; ++i)
            {
                Char c = text[i];
                // The quote and apostrophe are measured as × and ÷, so widths match what is shown
                // for them.
                if (SpecialMulDivChar)
                {
                    if (c == '"')
                        c = '×';
                    else if (c == '\'')
                        c = '÷';
                }
                left = x;
                string one = new string(c, 1);
                Size size = GetTextSize(one);
                // With rw=100, x=95 and a 10-wide character, 105 > 100, so the character starts
                // the next line at startX.
                if (x + size.Width > rw)
                {
                    left = x = startX;
                    y += _th;
                    // A new line is accepted if at least half of it fits: with rh=40, _th=21 and
                    // y=42, 52.5 > 40, so layout stops.
                    if (y + _th * 0.5 > rh)
                    {
                        // The stopping index gets a rectangle from x to the right edge, so clicks
                        // there map to it.
                        _charHit.Add(x, y, rw - x, _th, i);
                        _maxHeight = y - startY + _th;
                        return i;
                    }
                }
                x += size.Width;

                _charHit.Add(left, y, x - left, _th, i);
            }

            // A final entry at index text.Length covers the rest of the last line, so a click past
            // the end maps to the end position.
            _charHit.Add(x, y, rw - x, _th, i);// 行末尾
            _maxHeight = y - startY + _th;
            return 0;
        }

        private Size GetTextSize(String str)
        {
            var size = WpfStringUtil.MeasureText(str, _fontFace, _fontSize);
            // Widths are rounded to whole units, so character edges are integer sums from the
            // start x.
            size.Width = Math.Round(size.Width);
            return size;
        }
    }
}
