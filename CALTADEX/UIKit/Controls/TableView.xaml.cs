/*
 * Code-behind for a virtualised table whose rows are painted by hand rather than built as
 * elements. A placeholder inside the scroll viewer is sized to the whole table so the scroll bars
 * reflect every row. draw renders only the rows in view into one DrawingVisual, shown as the
 * content panel's background brush. Scrolling redraws. Viewer size changes and changes to the
 * controller's numItems, rowHeight or columns resize the placeholder. Mouse, context-menu and
 * keyboard handlers turn row positions into items through the controller and report selections
 * through its didSelectItems callback.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CALTADEX.Kit;
 using CALTADEX.UIKit;
using System.Linq;
 using System;

namespace CALTADEX.UIKit.Controls
{
    public partial class TableView
    {
        VisualBrush _visualBrush;
        DrawingVisual _visual;

        public TableViewController c {get; private set;} 

        public TableView(TableViewController c)
        {
            this.c = c;

            InitializeComponent();

            _scroll.SizeChanged += (a, __) => resize();
            _scroll.ScrollChanged += (a, __) => draw();

            _visual = new DrawingVisual();
            _visualBrush = new VisualBrush { Visual = _visual };
            _contentPanel.Background = _visualBrush;

            TLEXT_INotifyPropertyChanged.bind(c, new [] { "numItems", "rowHeight", "columns" }, resize);

            Loaded += (_, __) => {
            };

            // Y is truncated before an integer division: Y 47.9 with rowHeight 20 gives row 2.
            int mouseRow(MouseEventArgs e) => (int)e.GetPosition(_contentPlaceholder).Y / c.rowHeight;

            var startRow = -1;
            _contentPlaceholder.MouseLeftButtonDown += (a, e) => 
            {
                startRow = mouseRow(e);
                this.c.activeRow = c.itemForRow(startRow);
                c.didSelectItems?.Invoke(new [] {c.itemForRow(startRow)});
                // Capturing the mouse keeps MouseMove arriving during a drag even outside the
                // placeholder, and the move handler uses the capture to tell a drag from plain
                // hovering.
                _contentPlaceholder.CaptureMouse();
                draw();
            };

            _contentPlaceholder.MouseMove += (a, e) => 
            {
                if (_contentPlaceholder.IsMouseCaptured)
                {
                    var forceRow = mouseRow(e);
                    if (forceRow != startRow)
                    {
                        // The range runs from the press row to the pointer row in either
                        // direction. A pointer above the content gives a negative row, clamped to
                        // 0, and rows past numItems are filtered out. Pressing on row 3 and
                        // dragging to row 7 selects rows 3 to 7.
                        var rlo = Math.Max(0, Math.Min(startRow, forceRow));
                        var rhi = Math.Max(startRow, forceRow);
                        this.c.activeRow = c.itemForRow(forceRow);
                        var res = Enumerable.Range(rlo, rhi - rlo + 1).Where(i => i < c.numItems).Select(r => c.itemForRow(r));
                        c.didSelectItems?.Invoke(res.ToArray());
                    }

                    var y = e.GetPosition(_scroll).Y;
                    // Auto-scrolls by 5 units per mouse move when the pointer is within 5 of the
                    // viewer's top or within 30 of its bottom.
                    if (y < 5)
                    {
                        _scroll.ScrollToVerticalOffset(_scroll.VerticalOffset - 5);
                    }
                    else if (y > _scroll.ActualHeight - 30)
                    {
                        _scroll.ScrollToVerticalOffset(_scroll.VerticalOffset + 5);
                    }

                    draw();
                }
            };

            _contentPlaceholder.MouseLeftButtonUp += (a, e) => 
            { 
                if (_contentPlaceholder.IsMouseCaptured)
                    _contentPlaceholder.ReleaseMouseCapture();
                draw();
            };

            _contentPlaceholder.MouseRightButtonUp += (a, e) => 
            {
                var row = mouseRow(e);

                // Rows 0..row inclusive above, and row..numItems-1 below; a right-click under the
                // last row selects every row above and none below.
                object[] items = { 
                    TLMenuItem.Make("Select Above", () => c.didSelectItems?.Invoke(Enumerable.Range(0, Math.Min(row+1, c.numItems)).Select(i => c.itemForRow(i)).ToArray())),
                    TLMenuItem.Make("Select Below", () => c.didSelectItems?.Invoke(Enumerable.Range(row,Math.Max(0, c.numItems-row)).Select(i => c.itemForRow(i)).ToArray()))
                        };
                TLMenu.show(items);
            };

            PreviewKeyDown += (a, e) =>
            { 
                var old = c.activeRow;
                // Up and Down are consumed only when the active row can move, so keys pressed at
                // either end pass on to other handlers.
                if (c.activeRow > 0 && e.Key == Key.Up)
                {
                    e.Handled = true;
                    c.activeRow--;
                    c.didSelectItems?.Invoke(new[] {c.itemForRow(c.activeRow)});
                }
                else if (c.activeRow < c.numItems-1 && e.Key == Key.Down)
                {
                    e.Handled = true;
                    c.activeRow++;
                    c.didSelectItems?.Invoke(new[] {c.itemForRow(c.activeRow)});
                }
                
                if (old != c.activeRow)
                {
                    var activeOffset = c.activeRow*c.rowHeight;
                    // Scrolls when the new row starts above the view or ends near its bottom:
                    // rowHeight 20, offset 100 and height 200 scroll for row 14 (283 > 280) but
                    // not for row 13 (263).
                    if (activeOffset < _scroll.VerticalOffset || activeOffset+3 > _scroll.VerticalOffset + _scroll.ActualHeight - c.rowHeight)
                    {
                        c.scrollToIndex(c.activeRow);
                    }
                }
            };
        }

        public void draw()
        {
            var top = _scroll.VerticalOffset;
            var bottom = top + _scroll.ActualHeight;

            // With top 45, height 100 and rowHeight 20, rows 2 to 7 are drawn: floor(2.25) and
            // ceiling(7.25), the upper bound exclusive.
            var firstVisibleRow = (int)Math.Floor(top / c.rowHeight);
            // Capped at numItems so empty space below the last row is not drawn; a partly visible
            // bottom row is kept by the ceiling.
            var lastVisibleRow = (int)Math.Min(c.numItems, Math.Ceiling(bottom / c.rowHeight));

            var bkg = new SolidColorBrush(TLStyle.tlSelectionTransColor);
            var alternateBkg = new SolidColorBrush(System.Windows.Media.Color.FromArgb(8,0,0,0));
            var rowDivider = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,240,240,240));
            var clearBkg = Brushes.Transparent;
            var outline = new Pen(Brushes.Black, 1);

            // An absolute viewport the size of the panel maps drawing units one to one onto the
            // panel.
            _visualBrush.Viewport = new System.Windows.Rect(0, 0, _contentPanel.ActualWidth, _contentPanel.ActualHeight);
            _visualBrush.ViewportUnits = BrushMappingMode.Absolute;

            using (var dc = _visual.RenderOpen())
            {
                // We do draw something right in the corner of the placeholder so the visual brush has something to go on.
                dc.DrawRectangle(Brushes.Transparent, null, new System.Windows.Rect(_contentPanel.ActualWidth-1, _contentPanel.ActualHeight-1, 1, 1));

                for (var i = firstVisibleRow; i < lastVisibleRow; ++i)
                {
                    // Coordinates subtract the scroll offsets, so rows are drawn in the visible
                    // window's space rather than the full placeholder's.
                    var y = i*c.rowHeight-top;
                    var item = c.itemForRow(i);
                    var isSelected = c.itemIsSelected(item);

                    dc.DrawRectangle(rowDivider, null, new System.Windows.Rect(0, y+c.rowHeight-1, _contentPanel.ActualWidth, 1));
                    
                    // The active-row tint is drawn first, so the selection fill of a selected row
                    // lies over it.
                    if (c.activeRow == item)
                        dc.DrawRectangle(alternateBkg, null, new System.Windows.Rect(0, y, _contentPanel.ActualWidth, c.rowHeight));

                    if (isSelected)
                        dc.DrawRectangle(bkg, null, new System.Windows.Rect(0, y, _contentPanel.ActualWidth, c.rowHeight));
                    else
                        dc.DrawRectangle(clearBkg, null, new System.Windows.Rect(0, y, _contentPanel.ActualWidth, c.rowHeight));

                    var cx = 0;
                    foreach (var col in c.columns)
                    {
                        // Hidden columns take no width and draw nothing.
                        if (col.visible)
                        {
                            // row position relative to x
                            var p = cx-_scroll.HorizontalOffset;
                            // render content
                            col.cell(item, dc, p, y, c.rowHeight, isSelected);
                            // advance supposing we've consumed width points of pixel content
                            cx += col.width;
                        }
                    }
                }
            }
        }

        private void resize()
        {
            // The placeholder's size, not the drawing, sets the scroll extent.
            _contentPlaceholder.Width = c.rowWidth;
            _contentPlaceholder.Height = c.rowHeight*c.numItems;
        }


        void onClickTableHeader(object sender, RoutedEventArgs e)
        {
            var btn = (System.Windows.Controls.Button)sender;
            
            var column = btn.tag<column_t>();
            if (column != null)
            {
                if (column.sort != null)
                {
                    // Clicking the column already sorted with sortInverted false requests
                    // descending; any other click on a sortable column requests ascending. Columns
                    // without sort only redraw.
                    var descend = column == c.sortColumn && !c.sortInverted;
                    c.sort(column, descend);
                }
            }
            
            draw();
        }
    }
}
