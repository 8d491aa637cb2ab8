namespace CALTADEX.UIKit {
	using System.Windows;
	using System;
	using System.Collections.Generic;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Linq;
	
	
	/*
		A scrollview that reuses a small set of row elements: only the rows in view
		are populated; elements of rows scrolled out of view are hidden and recycled
		for the rows scrolled into view.
	*/
	
	public class TLLensingScrollview : ScrollViewer {
		/// <summary>
		/// Hidden elements that can be reused, popped before any new element is created.
		/// </summary>
		Stack<FrameworkElement> _elements = new Stack<FrameworkElement>();
		
		Grid _contentPanel;
		int _rowHeight;
		int _rows;
		
		public TLLensingScrollview() {
			_contentPanel = new Grid() {
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
			};
			
			this.Content = _contentPanel;
			this.HorizontalContentAlignment = HorizontalAlignment.Left;
			this.VerticalContentAlignment = VerticalAlignment.Top;
			
			// Scroll and size handlers exist only while loaded and are detached on unload.
			this.Loaded += (_, __) => {
				this.ScrollChanged += onScrollChanged;
				this.SizeChanged += onSizeChanged;
				
				tick ();
			};
			
			this.Unloaded += (_, __) => {
				this.ScrollChanged -= onScrollChanged;
				this.SizeChanged -= onSizeChanged;
			};
		}
		
		public UIElementCollection Children {
			get { return _contentPanel.Children; }
		}
		
		public struct dataShape_t {
			public int rows { get; set; }
			public int rowHeight { get; set; }
		}
		
		/*
			`shape' gives the number of rows and the row height, `createElement' makes a
			new row element and `populate' fills an element for the given row index.
			createElement and populate are invoked from the scrollview's UI handlers.
		*/
		public
		sealed class Datasource {
			public Func<dataShape_t> shape {
				get;
				set;
			}
			
			public Func<FrameworkElement> createElement {
				get;
				set;
			}
			
			public Action
			<int, // index
			FrameworkElement // uielement
			> populate {
				get;
				set;
			}
		}
		
		Datasource _ds;
		
		public Datasource datasource {
			get {
				return _ds;
			}
			
			set {
				_ds = value;
				readDataSource ();
				// Assigning a datasource reads it right away, so its shape delegate must already
				// be set.
				this.ScrollToVerticalOffset(0);
			}
		}
		
		public Grid contentPanel {
			get { return _contentPanel; }
		}
		
		void readDataSource() {
			var shape = _ds.shape ();
			
			_rowHeight = shape.rowHeight;
			
			var oldrows = _rows;
			
			_rows = shape.rows;
			
			// The panel height gives the full scroll extent even though only visible rows have
			// elements.
			_contentPanel.Height = _rows * _rowHeight;
			
			if (oldrows != _rows) {
				if (onReshape != null) {
					onReshape();
				}
			}
			
			tick();
		}
		
		public void reloadData() {
			foreach (FrameworkElement v in _contentPanel.Children) {
				if (v.Visibility == Visibility.Visible) {
					v.Visibility = Visibility.Hidden;
					_elements.Push(v);
				}
			}
			
			readDataSource ();
		}
		
		public void reloadRow(int row) {
			reloadRows(new[] { row });
		}
		
		public void reloadRows(int[] rows) {
			evictUIForRows(rows);
			tick();
		}
		
		public void evictUIForRow(int row) {
			evictUIForRows(new [] { row });
		}
		
		public void evictUIForRows(int[] rows) {
			// Walks backwards so RemoveAt does not shift indexes still to be visited. Removed
			// elements are dropped, not recycled.
			for (int i = Children.Count - 1; i >= 0;i --) {
				var row = get_row(this.Children[i] as FrameworkElement, _rowHeight);
				
				if (rows.Contains (row) && this.Children[i].Visibility == Visibility.Visible) {
					Children.RemoveAt(i);
				}
			}
		}
		
		public void tick() {
			/*
				Recalculate the visible row span. Visible elements outside of it are hidden
				and pushed onto the reuse stack; each row in the span without a visible
				element gets one popped off the stack (or newly created), populated,
				positioned and shown.
			*/
			var offs = VerticalOffset;
			
			// Row height must be non-zero; with zero, first and get_row divide by zero.
			var first = (int)(offs / _rowHeight);
			// Rounds up by half a row so a partly visible row at the bottom is included.
			var nvisible = (int) Math.Round ((ActualHeight + _rowHeight / 2.0) / _rowHeight);
			
			var last = first + nvisible;
			last = Math.Min(_rows, last);
			
			/* Hide visibles which are out of the set. */
			for (var i = _contentPanel.Children.Count - 1; i >= 0;i --) {
				var e = _contentPanel.Children[i] as FrameworkElement;
				var row = get_row(e, _rowHeight);
				
				// Uses row > last while the fill loop stops before last, so the element one row
				// past the span stays visible.
				if (e.Visibility == Visibility.Visible && (row < first || row > last)) {
					e.Visibility = Visibility.Hidden;
					_elements.Push(e);
				}
			}
				
			for (var row = first;row < last;row ++) {
				// Linear scan per row, so the cost grows with visible rows times child count.
				if (asEnumerable(_contentPanel.Children).FirstOrDefault(x => x.Visibility == Visibility.Visible && get_row(x, _rowHeight) == row) == null) {
					var uie = _elements.Count == 0 ? null : _elements.Pop();
					
					if (uie == null) {
						uie = _ds.createElement();
						_contentPanel.Children.Add(uie);
					}
						
					_ds.populate(row, uie);
					
					// The content panel takes the width of the last populated element.
					_contentPanel.Width = uie.Width;
					
					// The top margin places the element and also stores its row index, which
					// get_row reads back.
					uie.Margin = new Thickness(0, row * _rowHeight, 0, 0);
					
					uie.VerticalAlignment = VerticalAlignment.Top;
					uie.Visibility = Visibility.Visible;
				}
			}
		}
		
		static int
		get_row(FrameworkElement ui, int rowHeight) {
			// The 0.01 guards against division landing just below a whole row number.
			return (int) ((ui.Margin.Top / rowHeight) + 0.01);
		}
		
		static IEnumerable<FrameworkElement>
		asEnumerable(UIElementCollection e) {
			foreach (var x in e) {
				yield return x as FrameworkElement;
			}
		}

		public Action onReshape;
		
		void onScrollChanged(object a, ScrollChangedEventArgs __) {
			tick();
		}
	
		void onSizeChanged(object a, SizeChangedEventArgs __) {
			tick ();
		}
	}

}
