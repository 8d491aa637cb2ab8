using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALTADEX.ClipGallery.UI {
	/// <summary>
	/// Interaction logic for SearchTextBox.xaml
	/// </summary>
	public partial class SearchTextBox : UserControl, INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;

		public SearchTextBox() {
			// The control is the binding source for its own properties, replacing any inherited
			// DataContext.
			this.DataContext = this;
			InitializeComponent();
		}

		/// <summary>
		/// This is the main event that we'll expose
		/// </summary>
		public event EventHandler ApplySearch;

		/// <summary>
		/// This event fires when the contents of the search box changes.
		/// </summary>
		public event EventHandler SearchStringDidChange;

		public string Text {
			get { return searchBox.Text; }
			set {
				searchBox.Text = value;
				Notify("Text");
			}
		}

		void Notify(string p) {
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(p));
		}

		public string PromptText {
			get { return _placeholder.Text; }
			set {
				_placeholder.Text = value;
				Notify("PromptText");
			}
		}

		void CheckFilterKeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.Return:
					// Handlers receive null event args.
					if (ApplySearch != null) ApplySearch(this, null);
					break;
				case Key.Escape:
					// When text was present, the setter triggers TextChanged, which updates the
					// hint and clear button and reports the change.
					this.Text = string.Empty;
					break;
			}
		}

		private void clearFilter_Click(object sender, System.Windows.RoutedEventArgs e) {
			// When text was present, the setter's TextChanged has already reported the change, so
			// subscribers get it twice here.
			this.Text = string.Empty;
			searchBox.Focus();

			// notify that the search string has been changed when clearing the filter.
			if (SearchStringDidChange != null) SearchStringDidChange(this, null);
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e) {
			// notify that the search string has been changed.
			if (SearchStringDidChange != null) SearchStringDidChange(this, null);

			// The hint and the clear button are never shown together.
			_clearButton.Visibility = Text.Length == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			_placeholder.Visibility = Text.Length != 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}
	}
}
