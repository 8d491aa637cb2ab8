/*
 * Turns mouse gestures on a transparent overlay into selection callbacks. The controller holds the
 * callbacks, the options and the current selection, and its view wires the mouse handlers that
 * report back through it. A left press records a start point. Moving more than 5 units in either
 * axis captures the mouse and turns the press into a drag, and mouseSelectionRect is updated while
 * the pointer moves. Releasing fires didDragRect for a drag and didClick otherwise, and a right
 * press during a drag cancels it.
 */
namespace CALTADEX.UIKit {
	using CALTADEX.Kit;
	using System;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Controls;

	/*
		Used for an UI layer to implement drag selection behavior.
	*/
	
	public sealed class DragSelectOverlayViewController : TLViewController, TLScrollView.Delegate {
		/// <summary>
		/// Receives the selection rectangle in view coordinates when a captured drag ends; its
		/// width and height are at least 5.
		/// </summary>
		public System.Action
			<Rect> didDragRect;
			
		public System.Action
			<Point> didClick;
			
		/// <summary>
		/// Called from the view's right-button handler with the press point; when it is set, the
		/// event is marked handled, otherwise it is left to bubble.
		/// </summary>
		public System.Action
			<Point> didRightClick;
		
		public
		DragSelectOverlayViewController() {
			header = "Selection";
			color = Colors.Orange;
			allowDrag = true;
			
			this.background = Brushes.Transparent;
		}
		
		public bool allowDrag {
			get; set;
		}
		
		public Rect? mouseSelectionRect {
			get { return this.valueForKey<Rect> ("mouseSelectionRect"); }
			set { this ["mouseSelectionRect"] = value; }
		}
		
		public double viewportScale {
			// Reads fall back to 1.0 when no value is stored; the scroll view callback stores the
			// inverse of its scale, so scale 2 gives 0.5.
			get { return this.valueForKey<double> ("viewportScale") ?? 1.0; }
			set { this ["viewportScale"] = value; }
		}
		
		public void TLScrollView_viewportDidMoveToPosition(CALTADEX.Kit.Recti pos, double scale) {
			viewportScale = 1 / scale;
		}
		
		public Cursor cursor {
			get; set;
		}
		public Color color {
			get; set;
		}

		public Brush background {
			get { return this.objectForKey<Brush> ("background"); }
			set { this ["background"] = value; }
		}

		public override FrameworkElement loadView() {
			return new DragSelectOverlayView(this);
		}
		
		internal void __fireDrag(Rect r) {
			if (didDragRect != null) {
				didDragRect.Invoke(r);
			}
		}
		
		internal void __fireClick(Point p) {
			if (didClick != null) {
				didClick.Invoke(p);
			}
		}
	}
	
	/**
		The view associated withj sa DragSelectOverlayViewController.
	*/
	public partial class DragSelectOverlayView : UserControl {
		public DragSelectOverlayViewController c {
			get; private set;
		}
		
		public
		DragSelectOverlayView(DragSelectOverlayViewController controller) {
			this.c = controller;
			
			// The cursor is read only once here, so changing c.cursor afterwards does not change
			// this view's cursor.
			Cursor = c.cursor;
			
			// Handlers are attached on the first Loaded only, so loading the view again adds no
			// second set.
			var attached = false;
			Loaded += (ls, le) => {
				if (attached) return;
				attached = true;
				Point? dragStart = default(Point?);
				
				PreviewMouseLeftButtonDown += (s, e) => {
					dragStart = e.GetPosition(this);
				};
				
				MouseRightButtonDown += (s, e) => {
					// A right press while a drag is in progress cancels the drag: capture is
					// dropped and the selection is cleared, with no callback.
					if (IsMouseCaptured && dragStart != null) {
						ReleaseMouseCapture();
						dragStart = default(Point?);
						c.mouseSelectionRect = default(Rect?);
						e.Handled = true;
					} else {
						if (c.didRightClick != null) {
							e.Handled = true;
							
							c.didRightClick(e.GetPosition(this));
						} else {
							e.Handled = false;
						}
					}
				};
				
				MouseMove += (s, e) => {
					if (c.allowDrag) {
						if (dragStart != null) {
							var pt = e.GetPosition(this);
							
							var x0 = Math.Min(pt.X, dragStart.Value.X);
							var y0 = Math.Min(pt.Y, dragStart.Value.Y);
							var x1 = Math.Max(pt.X, dragStart.Value.X);
							var y1 = Math.Max(pt.Y, dragStart.Value.Y);

							if (! IsMouseCaptured) {
								// Example: a start at (10,10) and the pointer at (13,40) give a 3
								// by 30 span. Since 30 exceeds 5, the mouse is captured and the
								// rect becomes (10,10,5,30), with the width raised to the minimum
								// of 5.
								if (x1 - x0 > 5 || y1 - y0 > 5) {
									CaptureMouse();
								}
							}
							
							if (IsMouseCaptured) {
								c.mouseSelectionRect = new Rect(x0, y0, Math.Max(5, x1 - x0), Math.Max (5, y1 - y0));
							}
						}
					}
				};
				
				MouseLeftButtonUp += (s, e) => {
					// Without a captured drag, the release counts as a click; this also holds when
					// allowDrag is false, because no capture happens then.
					if (dragStart != null) {
						if (IsMouseCaptured) {
							if (c.mouseSelectionRect != null) {
								c.__fireDrag(c.mouseSelectionRect.Value);
							}
							c.mouseSelectionRect = default(Rect?);
					
						} else {
							c.__fireClick(e.GetPosition(this));
						}
						dragStart = default(Point?);
					}
					
					// Runs on every left release, so any capture ends with the button.
					ReleaseMouseCapture();
				};
			};
			
			this.InitializeComponent()
			;
		}
	}
}
