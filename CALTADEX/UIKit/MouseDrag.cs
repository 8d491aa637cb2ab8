/*
 * Turns a left-button press, move and release on one element into a drag gesture with optional
 * callbacks. Mouse capture marks that a drag is under way. shouldStart may veto a press; otherwise
 * the element captures the mouse, and while it is captured each move reports the previous and
 * current point. A left release ends the drag with didComplete, a right press cancels it with
 * didCancel, and either one then calls cleanup.
 */
using System;
using System.Windows;

namespace CALTADEX
{
	namespace UIKit
	{
		public class MouseDrag
		{
			public MouseDrag(FrameworkElement target)
			{
				target.MouseLeftButtonDown += (s, e) =>
				{
					startPoint = e.GetPosition(target);
					if (shouldStart != null && !shouldStart(startPoint))
						return;

					lastPoint = startPoint;
					// Handled is set only when capture succeeds; if capture fails, IsMouseCaptured
					// stays false and later moves and releases are ignored.
					e.Handled = target.CaptureMouse();

					if (didStart != null)
						didStart(startPoint);
				};

				target.MouseMove += (s, e) =>
				{
					if (target.IsMouseCaptured)
					{
						var curPoint = e.GetPosition(target);
						if (didMove != null)
						{
							e.Handled = true;
							didMove(lastPoint, curPoint);
							// lastPoint advances only while didMove is set, so with no handler it
							// stays at the press point.
							lastPoint = curPoint;
						}
					}
				};

				target.MouseLeftButtonUp += (s, e) =>
				{
					if (target.IsMouseCaptured)
					{
						var curPoint = e.GetPosition(target);
						target.ReleaseMouseCapture();
						if (didComplete != null)
							didComplete(curPoint);
						if (cleanup != null)
							cleanup();
					}
				};

				// Shared by the two right-button handlers: it is set when a right press cancelled
				// a drag, so the matching release is marked handled as well.
				bool swallowRMBup = false;
				target.MouseRightButtonDown += (s, e) =>
				{
					swallowRMBup = false;
					if (target.IsMouseCaptured)
					{
						swallowRMBup = true;
						e.Handled = true;
						target.ReleaseMouseCapture();
						if (didCancel != null)
							didCancel();
						if (cleanup != null)
							cleanup();
					}
				};

				target.MouseRightButtonUp += (s, e) =>
				{
					if (swallowRMBup)
						e.Handled = true;
				};
			}

			public Func<Point, bool> shouldStart;

			public Action<Point> didStart;
			public Action<Point, Point> didMove;
			public Action<Point> didComplete;
			public Action didCancel;
			public Action cleanup;

			public Point startPoint { get; private set; }
			public Point lastPoint { get; private set; }
		}
	}
}
