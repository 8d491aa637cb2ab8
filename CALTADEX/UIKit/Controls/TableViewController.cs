namespace CALTADEX.UIKit.Controls {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	/// <summary>
	/// One column of a TableView.
	/// </summary>
	public class column_t {
		public string title { get; set; }
		public int width { get; set; }
		public bool visible { get; set; } = true;
		/// <summary>
		/// Draws the cell of an item: (item, context, x, y, row height, selected).
		/// </summary>
		public Action<int, DrawingContext, double, double, int, bool> cell { get; set; }
		/// <summary>
		/// Orders two items by this column; null where the column does not sort.
		/// </summary>
		public Comparison<int> sort { get; set; }
	}

	/// <summary>
	/// The rows and columns of a TableView. Items are numbered 0 to numItems - 1; sorting changes
	/// which item each row shows. The selection is what the view last reported through
	/// didSelectItems, unless the owner replaces that action with its own.
	/// </summary>
	public class TableViewController : TLViewController {
		int[] _order = new int[0];
		HashSet<int> _selected = new HashSet<int>();
		TableView _view;

		public Action<int[]> didSelectItems;

		public TableViewController() {
			didSelectItems = items => _selected = new HashSet<int>(items);
		}

		public override FrameworkElement loadView() {
			return _view = new TableView(this);
		}

		public int rowHeight {
			get { return valueForKey<int>("rowHeight") ?? 20; }
			set { this["rowHeight"] = value; }
		}

		public int numItems {
			get { return valueForKey<int>("numItems") ?? 0; }
			set { this["numItems"] = value; }
		}

		public column_t[] columns {
			get { return objectForKey<column_t[]>("columns") ?? new column_t[0]; }
			set { this["columns"] = value; }
		}

		public int rowWidth {
			get { return columns.Where(c => c.visible).Sum(c => c.width); }
		}

		public int activeRow { get; set; }

		public column_t sortColumn { get; private set; }

		public bool sortInverted { get; private set; }

		public int itemForRow(int row) {
			return row >= 0 && row < _order.Length ? _order[row] : row;
		}

		public bool itemIsSelected(int item) {
			return _selected.Contains(item);
		}

		public void sort(column_t column, bool inverted) {
			var order = Enumerable.Range(0, numItems).ToArray();
			Array.Sort(order, column.sort);
			if (inverted) {
				Array.Reverse(order);
			}
			_order = order;
			sortColumn = column;
			sortInverted = inverted;
		}

		public void scrollToIndex(int index) {
			if (_view != null) {
				_view._scroll.ScrollToVerticalOffset(index * rowHeight);
			}
		}
	}
}
