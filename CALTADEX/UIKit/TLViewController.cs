namespace CALTADEX.UIKit {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using CALTADEX.Kit;

	/// <summary>
	/// Owns the state of one view, kept as keys so that the view's bindings follow it, and makes the
	/// view on demand.
	/// </summary>
	public class TLViewController : TLDict {
		internal Action _dismiss;

		public virtual FrameworkElement loadView() {
			return null;
		}

		public object header {
			get { return this["header"]; }
			set { this["header"] = value; }
		}

		/// <summary>
		/// The header when it is text, otherwise null.
		/// </summary>
		public string headerString {
			get { return header as string; }
		}

		/// <summary>
		/// Values for the properties of the window that hosts the view.
		/// </summary>
		public virtual Dictionary<DependencyProperty, object> parametersForPresentation(string presentationType) {
			var o = new Dictionary<DependencyProperty, object>();
			if (headerString != null) {
				o[Window.TitleProperty] = headerString;
			}
			return o;
		}

		/// <summary>
		/// Closes the window the controller is presented in, if any.
		/// </summary>
		public void dismiss() {
			if (_dismiss != null) {
				_dismiss();
			}
		}
	}

	public static class TLViewControllerPresenter {
		/// <summary>
		/// Shows the controller's view in a modal window over owner; true when the view stored true
		/// under "dialogresult" before it was dismissed.
		/// </summary>
		public static bool presentModal(TLViewController vc, Window owner, string presentationType) {
			var wnd = new Window {
				Content = vc.loadView(),
				Owner = owner,
				WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
			};
			foreach (var p in vc.parametersForPresentation(presentationType)) {
				wnd.SetValue(p.Key, p.Value);
			}
			vc._dismiss = wnd.Close;
			wnd.ShowDialog();
			vc._dismiss = null;
			return vc.valueForKey<bool>("dialogresult") ?? false;
		}
	}
}
