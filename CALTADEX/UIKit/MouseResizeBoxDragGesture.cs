/*
 * Resizes a rectangle by following the mouse from a button press until release or cancel, and
 * reports each new rectangle through a callback. The DragMask attached string on the source
 * element chooses which edges move: four comma-separated integers for left, top, right and bottom,
 * where a nonzero value makes that edge follow the pointer. Mouse events come from a coordinate
 * root element that captures the mouse in the constructor. cleanup releases the capture and
 * removes every handler. Nothing changes until the pointer has moved more than 5 units from the
 * press point.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CALTADEX
{
	namespace UIKit
	{
		public class MouseResizeBoxDragGesture
		{
			public Action dragDidComplete;
			public Action dragDidCancel;

			/// <summary>
			/// The default "0,0,0,0" moves no edge. A value is accepted only if it is a string that
			/// parseDragMask reads as exactly four integers, so "1,0,0" and "1,a,0,0" are both
			/// rejected.
			/// </summary>
			public static readonly DependencyProperty DragMaskProperty = DependencyProperty.RegisterAttached(
				"DragMask", typeof(string), typeof(MouseResizeBoxDragGesture), new FrameworkPropertyMetadata("0,0,0,0"),
				new ValidateValueCallback((value) =>
				{
					string str = value as string;
					if (str == null)
						return false;

					bool[] parsedMask = null;
					if (!parseDragMask(str, out parsedMask))
						return false;

					return true;
				}));

			/// <summary>
			/// Calling this starts the gesture at once, because capture and handlers are in place
			/// before it returns; dragDidComplete and dragDidCancel should be assigned straight
			/// after the call.
			/// </summary>
			public static MouseResizeBoxDragGesture Drag(Rect startingRect, UIElement source, MouseButtonEventArgs initiatingEvent, UIElement coordinateSystemRootElement, Action<Rect> realiseNewRect)
			{
				return new MouseResizeBoxDragGesture(startingRect, source, initiatingEvent, coordinateSystemRootElement, realiseNewRect);
			}

			private MouseResizeBoxDragGesture(Rect startingRect, UIElement source, MouseButtonEventArgs initiatingEvent, UIElement coordinateSystemRootElement,
				Action<Rect> realiseNewRect)
			{
				// The mask on source was validated when it was set, so the parse result is not
				// checked here.
				parseDragMask(GetDragMask(source), out _dragMask);

				_callback = realiseNewRect;
				_coordinateSystemRootElement = coordinateSystemRootElement;
				// All positions are taken relative to the same root element, so deltas measured
				// from this point stay consistent.
				_lastPoint = initiatingEvent.GetPosition(coordinateSystemRootElement);
				_mouseDownPoint = _lastPoint;
				_startingRect = startingRect;
				_rect = _startingRect;

				_coordinateSystemRootElement.CaptureMouse();
				_brokenDeadzone = false;

				_coordinateSystemRootElement.MouseMove += onDragMove;
				_coordinateSystemRootElement.MouseLeftButtonUp += onDragComplete;
				_coordinateSystemRootElement.MouseRightButtonDown += onDragCancel;
				_coordinateSystemRootElement.MouseRightButtonUp += onRMBUp;
			}

			public Rect startingRect { get { return _startingRect; } }
			public Rect rect { get { return _rect; } }

			public static void SetDragMask(UIElement element, string value)
			{
				element.SetValue(DragMaskProperty, value);
			}

			public static string GetDragMask(UIElement element)
			{
				return (string)element.GetValue(DragMaskProperty);
			}

			private void onDragMove(object sender, MouseEventArgs e)
			{
				var pos = e.GetPosition(_coordinateSystemRootElement);
				var dx = pos.X - _mouseDownPoint.X;
				var dy = pos.Y - _mouseDownPoint.Y;
				// Once the pointer leaves the 5-unit radius the flag stays set, so returning near
				// the press point still resizes.
				if (Conv.distanceTo(pos, _mouseDownPoint) > 5.0)
					_brokenDeadzone = true;
				if (_brokenDeadzone == false)
					return;

				double x = _startingRect.X;
				double y = _startingRect.Y;
				double w = _startingRect.Width;
				double h = _startingRect.Height;
				// Moving the left edge shifts x and shrinks width by the same dx, keeping the
				// right edge fixed: starting x=10, w=50, dx=5 gives x=15, w=45.
				if (_dragMask[0]) { x += dx; w -= dx; }
				if (_dragMask[1]) { y += dy; h -= dy; }
				// Right and bottom edges change only the size: x=10, w=50, dx=5 gives w=55 with x
				// unchanged.
				if (_dragMask[2]) { w += dx; }
				if (_dragMask[3]) { h += dy; }
				// A dragged left or top edge stops at 0 and one unit before the opposite edge,
				// which stays where it was.
				if (_dragMask[0] && !_dragMask[2]) { x = Math.Max(0.0, Math.Min(x, _startingRect.Right - 1.0)); w = _startingRect.Right - x; }
				if (_dragMask[1] && !_dragMask[3]) { y = Math.Max(0.0, Math.Min(y, _startingRect.Bottom - 1.0)); h = _startingRect.Bottom - y; }
				// Final floor: position at least 0 and size at least 1. When both opposite edges
				// are masked, the size is unchanged and the whole box moves by the delta.
				x = Math.Max(0.0, x);
				y = Math.Max(0.0, y);
				w = Math.Max(1.0, w);
				h = Math.Max(1.0, h);
				_rect = new Rect(x, y, w, h);

				// Deltas are taken from the mouse-down point, so the rect keeps tracking the pointer
				// after a clamp.
				_lastPoint = pos;

				_callback(_rect);
			}

			private void onDragComplete(object sender, MouseButtonEventArgs e)
			{
				// A release inside the dead zone is left unhandled and reports no completion, so a
				// plain click passes through; cleanup runs either way.
				if (_brokenDeadzone)
				{
					e.Handled = true;
					if (dragDidComplete != null)
						dragDidComplete();
				}

				cleanup();
			}

			private void onDragCancel(object sender, MouseButtonEventArgs e)
			{
				if (_brokenDeadzone)
				{
					e.Handled = true;
					if (dragDidCancel != null)
						dragDidCancel();
				}

				cleanup();
				// The right-up of this press is still to come: onRMBUp handles it, then unsubscribes.
				_coordinateSystemRootElement.MouseRightButtonUp += onRMBUp;
			}

			private void onRMBUp(object sender, MouseButtonEventArgs e)
			{
				// The release is marked handled only if the drag had moved, matching how
				// onDragCancel treated the press.
				e.Handled = _brokenDeadzone;
				_coordinateSystemRootElement.MouseRightButtonUp -= onRMBUp;
			}

			private void cleanup()
			{
				_coordinateSystemRootElement.ReleaseMouseCapture();
				_coordinateSystemRootElement.MouseMove -= onDragMove;
				_coordinateSystemRootElement.MouseLeftButtonUp -= onDragComplete;
				_coordinateSystemRootElement.MouseRightButtonDown -= onDragCancel;
				_coordinateSystemRootElement.MouseRightButtonUp -= onRMBUp;
			}

			/// <summary>
			/// Returns false on a wrong number of parts or a non-integer part. result is always a
			/// four-element array, which may be partly filled when parsing fails.
			/// </summary>
			private static bool parseDragMask(string str, out bool[] result)
			{
				result = new bool[4];

				string[] splits = str.Split(new char[] { ',' });
				if (splits.Length != 4)
					return false;

				for (int i = 0; i < 4; ++i)
				{
					int v;
					if (!int.TryParse(splits[i], out v))
						return false;
					result[i] = v != 0;
				}

				return true;
			}

			private Action<Rect> _callback;

			private bool[] _dragMask;

			private bool _brokenDeadzone;
			private Point _mouseDownPoint;
			private Point _lastPoint;

			private UIElement _coordinateSystemRootElement;

			private Rect _startingRect;
			private Rect _rect;
		}
	}
}
