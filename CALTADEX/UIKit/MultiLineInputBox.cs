/*
 * Runs a modal text prompt through the view-controller framework. The options describe the prompt,
 * the controller holds them together with the text, and ModalInputBox is the view the controller
 * loads. show finds the owner window, presents the controller modally, and returns the
 * controller's text on success or null otherwise. The view's OK and Cancel handlers store a
 * dialogresult value on the controller and then dismiss it.
 */
namespace CALTADEX.UIKit {
	using Kit;
	using System.Windows;
	using System.Windows.Controls;
	using System;
	using System.Windows.Markup;

	/// <summary>
	/// A default value leaves owner null, multiline false and maxLength 0; the three-argument show
	/// overload relies on those defaults.
	/// </summary>
	public struct modalInputOptions_t {
		public String blurb { get; set; }
		public string text { get; set; }
		public string title { get; set; }
		public FrameworkElement owner { get; set; }
		public bool multiline { get; set; }
		public int maxLength { get; set; }
	}
		
	public sealed
	class ModalInputBoxViewController : TLViewController {
		modalInputOptions_t _options;
		
		public
		ModalInputBoxViewController (modalInputOptions_t options) {
			// The initial text goes into the controller's key store, which the text property reads
			// and writes; show returns whatever that property holds after the dialog.
			text = options.text;
			_options = options;
		}
		
		public override FrameworkElement loadView () {
			return new ModalInputBox(this);
		}
		
		public String blurb {
			get {
				return _options.blurb;
			}
		}
		
		public bool multiline {
			get {
				return _options.multiline;
			}
		}
		
		public int maxLength {
			get { return _options.maxLength;
			}
		}
		
		public string text {
			get { return this.objectForKey<string> ("text"); }
			set { this ["text"] = value; }
		}

		public override System.Collections.Generic.Dictionary<DependencyProperty, object> 
		parametersForPresentation (string presentationType) {
			var o = base.parametersForPresentation (presentationType);
			
			o [Window.SizeToContentProperty] = SizeToContent.WidthAndHeight;
			o [Window.WindowStyleProperty] = WindowStyle.ToolWindow;
			o [Window.ResizeModeProperty] = ResizeMode.NoResize;
			// The window title falls back to "Input Text" when headerString is null.
			o [Window.TitleProperty] = this.headerString ?? "Input Text";
			return o;
		}

		public static string
		show(string blurb, string text, string title) {
			return show(new modalInputOptions_t() {
				blurb = blurb,
				title = title,
				text = text,
			});
		}
		
		public static string
		show(modalInputOptions_t options) {
			var owner = options.owner;
			
			// Walks up the logical parents until a Window is found; if there is none, owner ends
			// up null and the dialog is presented without an owner window.
			while (!(owner is Window) && owner != null) {
				owner = owner.Parent as FrameworkElement;
			}
			
			var vc = new ModalInputBoxViewController(options);
			vc.header = options.title;
			
			if (TLViewControllerPresenter.presentModal (vc, owner as Window, null)) {
				return vc.text;
			} else {
				return null;
			}
		}
	}
	
	public partial class ModalInputBox : UserControl {
		public ModalInputBoxViewController c {
			get; private set;
		}
		
		public
		ModalInputBox(ModalInputBoxViewController c) {
			this.c = c;

			// Focuses the text box and selects its existing text on load, so typing replaces it.
			Loaded += (_, __) => {
				_tb.Focus ();
				System.Windows.Input.Keyboard.Focus(_tb);
				_tb.SelectAll();
			};
			
			this.InitializeComponent();
		}
		
		void
		onOK(object sender, RoutedEventArgs e) {
			c ["dialogresult"] = true;
			c.dismiss ();
		}
		
		void
		onCancel(object sender, RoutedEventArgs e) {
			c ["dialogresult"] = false;
			c.dismiss ();
		}
	}
}
