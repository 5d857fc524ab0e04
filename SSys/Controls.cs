using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SSys
{
	/// <summary>A dialog window.</summary>
	public class SDialog : Window
	{
		/// <summary>
		/// The dialog belongs to the program's active window and is centred on it; WPF takes the
		/// owner only before ShowDialog.
		/// </summary>
		public SDialog()
		{
			Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != this);
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		/// <summary>The common set-up, called from Loaded: the dialog stays out of the task bar.</summary>
		protected void Initialize()
		{
			ShowInTaskbar = false;
		}
	}

	/// <summary>
	/// A text box whose text is checked when it is committed (Enter or leaving the box): each
	/// Validation handler returns null to accept it or the message to show.
	/// </summary>
	public class ExTextBox : TextBox
	{
		public event Func<object, string, string?>? Validation;

		private Brush? _normalBorder;

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.Enter)
				Validate();
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			Validate();
		}

		/// <summary>Runs the handlers; the first message is shown on the box.</summary>
		public bool Validate()
		{
			string? message = null;
			if (Validation != null) {
				foreach (Func<object, string, string?> handler in Validation.GetInvocationList()) {
					message = handler(this, Text);
					if (message != null)
						break;
				}
			}
			_normalBorder ??= BorderBrush;
			BorderBrush = message == null ? _normalBorder : Brushes.Red;
			ToolTip = message;
			return message == null;
		}
	}

	/// <summary>A panel whose radio buttons form one group; SelectionNo is the checked one's index.</summary>
	public class RadioPanel : StackPanel
	{
		public event Action<object, int>? SelectionChanded;

		public RadioPanel()
		{
			AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnChecked));
			// The first button is checked when none is, so there is always a selection.
			Loaded += (s, e) => {
				foreach (var button in Buttons)
					button.GroupName = "RadioPanel" + GetHashCode();
				if (SelectionNo < 0 && Buttons.Any())
					SelectionNo = 0;
			};
		}

		private System.Collections.Generic.IEnumerable<RadioButton> Buttons => Children.OfType<RadioButton>();

		public int SelectionNo
		{
			get {
				int n = 0;
				foreach (var button in Buttons) {
					if (button.IsChecked == true)
						return n;
					n++;
				}
				return -1;
			}
			set {
				var button = Buttons.ElementAtOrDefault(value);
				if (button != null)
					button.IsChecked = true;
			}
		}

		private void OnChecked(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is RadioButton) {
				foreach (var button in Buttons)
					if (button != e.OriginalSource)
						button.IsChecked = false;
				SelectionChanded?.Invoke(this, SelectionNo);
			}
		}
	}

	/// <summary>A timer that calls back on the UI thread every interval seconds (once unless repeat).</summary>
	public class STimer
	{
		private readonly DispatcherTimer _timer;

		public STimer(EventHandler callback, double intervalSeconds, bool repeat)
		{
			_timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(intervalSeconds) };
			_timer.Tick += callback;
			if (!repeat)
				_timer.Tick += (s, e) => _timer.Stop();
		}

		/// <summary>Starts, or starts the period again.</summary>
		public void Start()
		{
			_timer.Stop();
			_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
		}
	}

	/// <summary>A control that draws itself: OnRendering paints it (over BgBrush, when set).</summary>
	public class CustomControlBase : ScrollViewer
	{
		public CustomControlBase()
		{
			SizeChanged += (s, e) => OnSizeChanded();
		}

		public Brush? BgBrush { get; set; }

		public Size ContentSize => new Size(ActualWidth, ActualHeight);

		protected virtual void OnSizeChanded()
		{
			InvalidateVisual();
		}

		protected virtual void OnRendering(SDrawing dr, Size sz)
		{
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (BgBrush != null)
				dc.DrawRectangle(BgBrush, null, new Rect(RenderSize));
			OnRendering(new SDrawing(dc), RenderSize);
		}
	}
}
