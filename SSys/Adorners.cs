using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SSys
{
	/// <summary>
	/// Shows Content (an element, or a text) over its owner at LeftOffset, TopOffset, fading in
	/// and out over AnimDuration milliseconds.
	/// </summary>
	public class ControlAdorner : Adorner
	{
		private UIElement? _child;
		private object? _content;
		private double _left, _top;

		/// <param name="isHidden">starts hidden until Show</param>
		/// <param name="isHitTestVisible">takes the mouse</param>
		public ControlAdorner(FrameworkElement owner, bool isHidden, bool isHitTestVisible) : base(owner)
		{
			IsHitTestVisible = isHitTestVisible;
			Visibility = isHidden ? Visibility.Hidden : Visibility.Visible;
			// The owner may not be in a window yet: the adorner joins its layer when it can.
			if (!Attach())
				owner.Loaded += (s, e) => Attach();
		}

		private bool Attach()
		{
			var layer = AdornerLayer.GetAdornerLayer(AdornedElement);
			if (layer == null || VisualTreeHelper.GetParent(this) != null)
				return layer != null;
			layer.Add(this);
			return true;
		}

		public int AnimDuration { get; set; } = 300;

		public double LeftOffset { get => _left; set { _left = value; InvalidateArrange(); } }
		public double TopOffset { get => _top; set { _top = value; InvalidateArrange(); } }

		public virtual object? Content
		{
			get => _content;
			set {
				_content = value;
				if (_child != null)
					RemoveVisualChild(_child);
				_child = value as UIElement ?? new TextBlock() { Text = value?.ToString() };
				AddVisualChild(_child);
				InvalidateMeasure();
			}
		}

		public void Show(bool noAnimation = false)
		{
			Visibility = Visibility.Visible;
			Fade(1.0, noAnimation, null);
		}

		public void Hide(bool noAnimation = false)
		{
			Fade(0.0, noAnimation, () => Visibility = Visibility.Hidden);
		}

		private void Fade(double to, bool noAnimation, Action? done)
		{
			if (_child == null) {
				done?.Invoke();
				return;
			}
			if (noAnimation || AnimDuration <= 0) {
				_child.BeginAnimation(OpacityProperty, null);
				_child.Opacity = to;
				done?.Invoke();
				return;
			}
			var animation = new DoubleAnimation(to, TimeSpan.FromMilliseconds(AnimDuration));
			if (done != null)
				animation.Completed += (s, e) => { if (_child.Opacity == to) done(); };
			_child.BeginAnimation(OpacityProperty, animation);
		}

		protected override int VisualChildrenCount => _child == null ? 0 : 1;

		protected override Visual GetVisualChild(int index) => _child!;

		/// <summary>The child keeps the size it asks for, whatever the owner's size.</summary>
		protected override Size MeasureOverride(Size constraint)
		{
			_child?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			return AdornedElement.RenderSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			_child?.Arrange(new Rect(new Point(_left, _top), _child.DesiredSize));
			return finalSize;
		}
	}

	/// <summary>A hint: Content's text in a one-line speech balloon pointing at the owner.</summary>
	public class BallonAdorner : ControlAdorner
	{
		public BallonAdorner(FrameworkElement owner, bool isHidden) : base(owner, isHidden, false)
		{
		}

		public override object? Content
		{
			get => base.Content;
			set {
				var balloon = new StackPanel();
				balloon.Children.Add(new Border() {
					Background = SDrawing.ColorBrush("#FFFFE1"), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1),
					CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 3, 6, 3),
					Child = new TextBlock() { Text = value?.ToString() },
				});
				balloon.Children.Add(new System.Windows.Shapes.Polygon() {
					Points = new PointCollection() { new Point(8, 0), new Point(16, 0), new Point(10, 7) },
					Fill = SDrawing.ColorBrush("#FFFFE1"), Stroke = Brushes.Gray,
				});
				base.Content = value is UIElement ? value : balloon;
			}
		}
	}
}
