/*
 * Draws a circular dial whose line and grip point at an angle in radians, and lets the user set
 * that angle by pressing and dragging the left button anywhere on the element. The mouse handlers
 * turn the pointer position into an angle, store it, redraw, and raise ValueChanged with the new
 * value. OnRender reads the same stored angle and uses the same center as DirectionFromPos.
 * Setting Direction from code redraws but does not raise the event.
 */
using SSys;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using cssys;

namespace ColorDialog {
public
class DirectionCtl: System.Windows.FrameworkElement {
	#region Protected member variables
	protected const double GripR = 5.0;
	protected const double RRatio = 0.850;
	/// <summary>
	/// Holds the angle in radians as Atan2 returns it; 0 points right, and because screen y grows
	/// downward, positive angles turn clockwise.
	/// </summary>
	protected double _direction = 0.0;		// -pi to pi
	protected bool _isDrag = false;
	#endregion

	#region Public Members
	public
		DirectionCtl(
		) {
		MouseDown += new MouseButtonEventHandler(OnMouseDown);
		MouseMove += new MouseEventHandler(OnMouseMove);
		MouseUp += new MouseButtonEventHandler(OnMouseUp);
		Loaded	+= OnLoaded;
	}

	public double
		Direction {
		get { return _direction; }
		set { _direction = value; InvalidateVisual(); }
	}
	#endregion
	#region events

	public 
		event System.Action<object, double>	ValueChanged;
	#endregion

	#region Private Members
	protected override
		void OnRender( DrawingContext dc ) {

		//Draw guidelines
		SDrawing	dr = new SDrawing(dc);
		Size	sz = RenderSize;
		double	cx = sz.Width * 0.5;
		double	cy = sz.Height * 0.5;
		// The dial radius is 85% of half the shorter side; a 200 by 100 element gives 50 * 0.85 =
		// 42.5.
		double	r = Math.Min(sz.Width * 0.5 , sz.Height * 0.5) * RRatio;
		double	gx = cx + Math.Cos(_direction) * r;
		double	gy = cy + Math.Sin(_direction) * r;

		dr.PushGuideLines(sz.Width , sz.Height);

		dr.DropShadow(
			"#000",3,330.0,3,sz,
			(x)=>{
				dr.Circle(cx + 2, cy + 2, r, r, "#2000");
				dr.Circle(cx,cy,r-0.8,r-0.8,"#88A");
				dr.Circle(cx,cy,r+0.8,r+0.8,"#88A");
				dr.Circle(cx,cy,r,r,"#CCF");
				dr.Line(cx+2,cy+2,gx+2,gy+2,"#2000");
				dr.Line(cx,cy,gx,gy,"#DDE");
				x.FillCircle(gx,gy,GripR + 1,GripR + 1,"#88A");
				x.FillCircle(gx,gy,GripR,GripR,"#CCF");
				x.FillCircle(cx,cy,2,2,"#88A");
				x.FillCircle(cx,cy,1,1,"#DDE");
			}
		);
		dr.Pop();
	}
	#endregion


	#region Event Handler
	public
		void OnLoaded( object sender , RoutedEventArgs e ) {
	}
	public
		void OnCollectionChanged(
			object sender,
			System.Collections.Specialized.NotifyCollectionChangedEventArgs e
		) {
		InvalidateVisual();
	}
	public 
		void OnMouseDown( object sender , MouseButtonEventArgs e ) {
		if( e.LeftButton == System.Windows.Input.MouseButtonState.Pressed ){
			_direction = DirectionFromPos(e.GetPosition(this));
			_isDrag = true;
			// Capturing the mouse keeps move and up events arriving while the drag goes outside
			// the element.
			CaptureMouse();
			Update();
		}
	}
	public
		void OnMouseMove( object sender , MouseEventArgs e ){
		if( _isDrag ){
			_direction = DirectionFromPos(e.GetPosition(this));
			Update();
		}
	}
	public
		void OnMouseUp( object sender , MouseButtonEventArgs e ) {
		if( _isDrag ){
			_isDrag = false;
			ReleaseMouseCapture();
			Update();
		}
	}
	#endregion

	#region Local Utility
	protected
		void Update(
		) {
		InvalidateVisual();
		if( ValueChanged != null ){
			ValueChanged(this, _direction);
		}
	}
	protected double
		DirectionFromPos(
			Point pos
		) {
		double	w = RenderSize.Width;
		double	h = RenderSize.Height;
		double	x = w  * 0.5;
		double	y = h * 0.5;
		double	dx = pos.X - x;
		double	dy = pos.Y - y;
		// Only the direction from the center counts, not the distance, so a click anywhere sets
		// the angle; a point straight below the center gives Atan2(positive, 0) = pi/2.
		return Math.Atan2(dy, dx);
	}
	#endregion

}
}
