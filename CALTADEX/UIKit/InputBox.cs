/*
 * Shows a small modal dialog with a caption, one input control and OK/Cancel buttons, and returns
 * what was entered. create builds the window in code, blocks in ShowDialog, and reads back the
 * TextBox text or the PasswordBox password only when OK was pressed. modal and passwordModal just
 * choose which control is used.
 */
namespace CALTADEX.UIKit {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	
	public
	sealed class InputBox: Window {
		/// <summary>
		/// The constructor is private, so the dialog can only be built through modal and
		/// passwordModal.
		/// </summary>
		InputBox() {
		}
		
		static string
		create(string title, string blurb, Control input, Window parent = null) {
			var w = new InputBox();
			
			w.Owner = parent;
			w.Title = title;
			w.WindowStyle = WindowStyle.ToolWindow;			
			w.SizeToContent = SizeToContent.WidthAndHeight;
			w.WindowStartupLocation = 
				parent == null ? WindowStartupLocation.CenterScreen :
				WindowStartupLocation.CenterOwner;
			w.MinWidth = 320;
			w.MaxWidth = 640;
			
			var tb = new TextBlock() { Text = blurb };
			
			input.Margin = new Thickness(0, 4, 0, 0);
			
			var ok = new Button() { IsDefault = true, 
				Content = new TextBlock() { Text = "OK", Margin = new Thickness(4, 2, 4, 2) } };
			
			// Setting DialogResult on a window opened with ShowDialog closes it, and the value
			// becomes ShowDialog's return value.
			ok.Click += (_, __) => {
				w.DialogResult = true;
			};
			
			var cancel = new Button();
			cancel.Margin = new Thickness(4, 0, 0, 0);
			cancel.IsCancel = true;
			cancel.Content = new TextBlock() { Text = "Cancel", Margin = new Thickness(4, 2, 4, 2) };
			
			cancel.Click += (_, __) => {
				w.DialogResult = false;
			};
			
			var okCancel = new StackPanel() { 
				Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
				Margin = new Thickness(0, 8, 0, 0),
			};
			
			okCancel.Children.Add(ok);
			okCancel.Children.Add(cancel);
			
			var sp = new StackPanel {
				Margin = new Thickness(32, 16, 32, 16)
			};
			
			sp.Children.Add(tb);
			sp.Children.Add(input);
			sp.Children.Add(okCancel);
			
			w.Content = sp;
			
			w.Loaded += (_, __) => {
				input.Focus();
			};
			
			var dialogResult = w.ShowDialog();
			
			// Cancel, Escape (through IsCancel) and closing the window all end up here as not true
			// and give null; an input control of any other type also gives null.
			if (dialogResult ?? false) {
				if (input is TextBox) 
					return (input as TextBox).Text;
				else
				if (input is PasswordBox)
					return (input as PasswordBox).Password;
					
				return null;
			} else {
				return null;
			}
		}
		
		public static string modal(string title, string blurb, string text, Window parent = null) {
			return create (title, blurb, new TextBox() { Text = text }, parent);
		}
		
		public static string passwordModal(string title, string blurb, string password = "", Window parent = null) {
			return create (title, blurb, new PasswordBox() { Password = password }, parent);
		}
	}
}
