/*
 * Edits a horizontal color gradient held as a collection of GradientStop objects. The gradient is
 * drawn as a filled bar below an 8-pixel header, with a triangle marker for each stop. Stop
 * offsets map linearly to x across the full width, and each handler hit-tests markers the same
 * way, taking the first stop within 4 pixels. A left drag moves a stop and keeps the collection
 * sorted, a double-click recolors a stop through ColorDialog, and a right-click deletes the stop
 * under the cursor or adds one there. Edits end in Update, which raises ValueChanged; redraws come
 * from InvalidateVisual or the collection's change event.
 */
using SSys;
using cssys;

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;

namespace ColorDialog {
	public
		class GradientBar: System.Windows.FrameworkElement {
		#region Protected member variables
		protected ObservableCollection<GradientStop>
			_items = new ObservableCollection<GradientStop>();
		protected BallonAdorner? _adorner = null;
		protected string _region = "en";
		/// <summary>
		/// This palette is handed to ColorDialog only when a new stop is added, not when an
		/// existing stop is recolored.
		/// </summary>
		protected ObservableCollection<Item>
			?_importPallet = null;
		#endregion
		#region Protected Members
		protected const double HeaderH = 8;
		protected GradientStop?
			_hilite = null,	_dragItem = null;
		/// <summary>
		/// Stores the offset the dragged stop had at press time, so it can be restored if the right
		/// button is pressed mid-drag.
		/// </summary>
		protected double	_dragSaveOffset = 0.0;
		protected Point 	_dragPos;
		#endregion

		#region Public Members
		public
			GradientBar(
			):
			base() {
			_region = SCulture.GetRegionCode();
			_items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(
				OnCollectionChanged);
			// The handler is attached before the two default stops (opaque black at 0, white at 1)
			// are added, so those additions already request a redraw.
			_items.Add( new GradientStop{Color = Color.FromArgb(255,0,0,0),Offset = 0.0});
			_items.Add( new GradientStop{Color = Color.FromArgb(255,255,255,255),Offset = 1.0});
			MouseDown += new MouseButtonEventHandler(OnMouseDown);
			MouseMove += new MouseEventHandler(OnMouseMove);
			MouseUp += new MouseButtonEventHandler(OnMouseUp);
			MouseLeave += new MouseEventHandler(OnMouseLeave);
			MouseEnter += new MouseEventHandler(OnMouseEnter);
			Loaded	+= OnLoaded;
		}
		#endregion
		#region events

		public 
			event System.Action<object>	ValueChanged;
		#endregion
		#region Public Members
		public void
			SetColorPallet(
			ObservableCollection<Item> pal
		){
			_importPallet = pal;
		}
		/// <summary>
		/// The getter returns clones, so changes to the returned collection don't reach the bar.
		/// The setter replaces the stops with clones and redraws through CollectionChanged, without
		/// sorting or raising ValueChanged.
		/// </summary>
		public GradientStopCollection Collection{
			get{
				GradientStopCollection	res = new GradientStopCollection();
				foreach( GradientStop item in _items ){
					res.Add( item.Clone() );
				}
				return res;
			}
			set{
				_items.Clear();
				foreach( GradientStop item in value ){
					_items.Add( item.Clone() );
				}
			}
		}
		/// <summary>
		/// Returns the live collection: adds or removes made through it redraw via
		/// CollectionChanged but raise no ValueChanged.
		/// </summary>
		public ObservableCollection<GradientStop> Stops {
			get => _items;
		}
		#endregion
		#region Private Members
		protected override 
			void OnRender(
				DrawingContext dc
			 ) {

			//Draw guidelines
			SDrawing	dr = new SDrawing(dc);
			Size	sz = RenderSize;

			dr.PushGuideLines(sz.Width , sz.Height);
			// Nothing is drawn when there is no height left below the header or there are no
			// stops.
			if( sz.Height <= HeaderH ){
				return;
			}
			if( _items.Count <= 0 ){
				return; 
			}

			//Draw Gradation
			LinearGradientBrush	brh = new LinearGradientBrush();
			brh.StartPoint = new(0.0,0.0);
			brh.EndPoint = new(1.0,0.0);
			foreach( GradientStop item in _items ){
				brh.GradientStops.Add(item);
				
			}
			dr.Fill(0.0,HeaderH,sz.Width,sz.Height-HeaderH,brh);
			dr.Box(0.0,HeaderH,sz.Width,sz.Height-HeaderH,"#FFF");

			//Draw Markers
			foreach( GradientStop	item in _items ){
				double	x = XFromOffset(item.Offset);
				string	col = "#F00";
				string	col2 = "#555";
				// The hovered stop gets a blue line and outline instead of red and gray.
				if( _hilite == item ){
					col = "#00F";
					col2 = "#00F";
				}
				dr.Line(x,HeaderH,x,sz.Height,col);

				//Draw Headers
				dr.DropShadow(
					"#000",3,330.0,3,sz,
					(d)=>{
						// The triangle's tip sits on the top edge of the bar at x and widens 6
						// pixels to each side over 7 pixels up into the header.
						d.Polygon(
							x,HeaderH,
							new Point[]{
								new(0.0,0.0),
								new(-6,-7),
								new(6,-7)},
								col2,
								SDrawing.GradientBrush(
									"#FFF",
									"#666",
									false
								));
					}
				);
				
				
			}
			dr.Pop();
		}
		#endregion


		#region Event Handler
		public
			void OnLoaded( object sender , RoutedEventArgs e ) {
			_adorner = new BallonAdorner(this,true);
			// Any region code other than "jp" gets the English hint.
			_adorner.Content = _region != "jp"?"You can add or delete colors by right-clicking, edit colors by double-clicking, and move them by dragging and dropping." : "右クリックでカラーの追加と削除ができ、ダブルクリックでカラー編集、ドラッグアンドドロップで移動ができます。";
			_adorner.LeftOffset = -4;
			_adorner.TopOffset = -31;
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
			if( _dragItem == null ){
				if( e.LeftButton == MouseButtonState.Pressed ){
					// A press where fx - 4 <= X < fx + 4 starts dragging the first such stop; if
					// capture fails, the drag is dropped.
					if( e.ClickCount == 1 ){
						Point	pos = e.GetPosition(this);
						foreach( GradientStop item in _items ){
							double	fx = XFromOffset(item.Offset);
							double	r = 4;
							if( fx - r <= pos.X && fx + r > pos.X ){
								_dragItem = item;
								break;
							}
						}
						if( _dragItem != null ){
							_dragPos = pos;
							_dragSaveOffset = _dragItem.Offset;
							if( CaptureMouse() == false ){
								_dragItem = null;
								return;
							}
						}
					}
					else if( e.ClickCount == 2 ){
						Point	pos = e.GetPosition(this);
						GradientStop?	res = null;
						foreach( GradientStop item in _items ){
							double	fx = XFromOffset(item.Offset);
							double	r = 4;
							if( fx - r <= pos.X && fx + r > pos.X ){
								res = item;
								break;
							}
						}
						if( res != null ){
							SRGBA col = SRGBA.FromObject(res.Color);
							ColorDialog	c = new ColorDialog();
							c.Color = col;
							if( c.ShowDialog() == true ){
								res.Color = c.Color.Color;
								InvalidateVisual();
								Update();
							}
						}
					}
				}
				else if( e.RightButton == MouseButtonState.Pressed ){
					Point	pos = e.GetPosition(this);
					GradientStop?	res = null;
					foreach( GradientStop item in _items ){
						double	fx = XFromOffset(item.Offset);
						double	r = 4;
						if( fx - r <= pos.X && fx + r > pos.X ){
							res = item;
							break;
						}
					}
					if( res != null ){
						// A right-click on a marker removes that stop and stops there. Otherwise a
						// stop is added at the click's offset once the dialog is confirmed, then
						// the stops are re-sorted.
						_items.Remove(res);
						InvalidateVisual();
						Update();
						return;
					}
						GradientStop	st = new GradientStop();
						st.Offset = OffsetFromX(pos.X);
						var dlg = new ColorDialog();
						dlg.ImportColorPallet(_importPallet);
						if( dlg.ShowDialog() == true ){
							st.Color = dlg.Color.Color;
							_items.Add(st);
							SortItems();
							Update();
						}
				}
			}
		}
		public
			void OnMouseMove( object sender , MouseEventArgs e ){
			if( _dragItem != null ){
				if( e.LeftButton == MouseButtonState.Pressed ){
					Point p = e.GetPosition(this);
					// The offset follows the pointer and is clamped to 0..1; with width 200, a
					// pointer at x = -20 gives -0.1, which is stored as 0.0.
					_dragItem.Offset = OffsetFromX(p.X);
					_dragItem.Offset = ValueUtil.Clamp(_dragItem.Offset,0.0,1.0);
					SortItems();

				}
				// Pressing the right button during a drag cancels it: the saved offset is restored
				// and capture is released without Update, so no ValueChanged fires.
				if( e.RightButton == MouseButtonState.Pressed ){
					_dragItem.Offset = _dragSaveOffset;
					SortItems();
					_dragItem = null;
					ReleaseMouseCapture();
				}
			}
			else{
				// On hover, the marker under the pointer gets a resize cursor and a highlight;
				// away from markers, both are cleared.
				Point	pos = e.GetPosition(this);
				GradientStop?	res = null;
				foreach( GradientStop item in _items ){
					double	fx = XFromOffset(item.Offset);
					double	r = 4;
					if( fx - r <= pos.X && fx + r > pos.X ){
						res = item;
						break;
					}
				}
				if( res != null ){
					Cursor = Cursors.SizeWE;
					_hilite = res;
					InvalidateVisual();
				}
				else{
					Cursor = null;
					_hilite = null;
					InvalidateVisual();
				}
			}
		}
		public
			void OnMouseUp( object sender , MouseButtonEventArgs e ) {
			// A finished drag raises ValueChanged once, at release, rather than on each move.
			if( _dragItem != null ){
				_dragItem = null;
				ReleaseMouseCapture();
				Update();
			}
		}
		public
			void OnMouseLeave(
				object sender , MouseEventArgs e ){
			_hilite = null;
			InvalidateVisual();
			_adorner?.Hide(false);
		}

		public
			void OnMouseEnter(
				object sender , MouseEventArgs e ){
			_adorner?.Show(false);
		}
		#endregion
		#region Local Utility
		protected
			void Update(
			){
			// Raises the event only; callers that change colors redraw on their own.
			if( ValueChanged!= null ){
				ValueChanged(this);
			}
		}
		protected double
			OffsetFromX(
				double x 
			) {
			double	w = RenderSize.Width;

			// This is the inverse of XFromOffset: with width 200, x = 150 gives offset 0.75.
			return x / w;
		}
		public double
			XFromOffset(
				double off
			){
			double	w = RenderSize.Width;
			return off * w;
		}
		public void
			SortItems(
			){
			// Because orderby is stable, stops with equal offsets keep their relative order.
			var res = (from x in _items
				orderby x.Offset
				select x).ToList();

			// The stops are moved within the collection, so a reference taken from Stops sees
			// the sorted order and later changes.
			for( int i = 0 ; i < res.Count ; i++ ){
				_items.Move( _items.IndexOf( res[i] ), i );
			}
			InvalidateVisual();
		}
		#endregion
		
	}
}
