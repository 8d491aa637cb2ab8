namespace CALTADEX.UIKit {
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;
	using CALTADEX.Kit;

	public static class TLMenuItem {
		public static MenuItem Make(string title, Action action) {
			var item = new MenuItem { Header = title };
			item.Click += (_, __) => action();
			return item;
		}
	}

	public static class TLMenu {
		/// <summary>
		/// Opens a context menu of the items at the mouse.
		/// </summary>
		public static void show(object[] items) {
			new ContextMenu { ItemsSource = items, Placement = PlacementMode.MousePoint, IsOpen = true };
		}
	}

	public static class TLStyle {
		public static readonly Color tlSelectionTransColor = Color.FromArgb(64, 51, 153, 255);
	}

	public static class TLEXT_DependencyObject {
		/// <summary>
		/// The element's Tag as T, or null.
		/// </summary>
		public static T tag<T>(this object element) where T : class {
			var fe = element as FrameworkElement;
			return fe == null ? null : fe.Tag as T;
		}
	}

	public static class TLEXT_FrameworkElement {
		public static Window findParentWindow(FrameworkElement element) {
			return Window.GetWindow(element);
		}
	}

	public static class Conv {
		public static double distanceTo(Point a, Point b) {
			return (a - b).Length;
		}
	}

	public static class TLScrollView {
		/// <summary>
		/// Told where the viewport of a scroll view is, in content pixels, and at what scale.
		/// </summary>
		public interface Delegate {
			void TLScrollView_viewportDidMoveToPosition(Recti pos, double scale);
		}
	}

	public interface IProgressDisplay {
		void setProgress(double p);
		void addProgress(double p);
		void finish(Action completion);
		string caption { get; set; }
	}

	/// <summary>
	/// Base for objects that tell listeners of their property changes.
	/// </summary>
	public class TLEventEmitter : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		public void emit(params string[] props) {
			foreach (var p in props) {
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs(p));
				}
			}
		}
	}
}
