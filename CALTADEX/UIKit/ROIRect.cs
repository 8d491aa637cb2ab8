/*
 * Region of interest for data binding: an integer position, a rectangle-or-ellipse flag, and valid
 * and selected flags. Position can also be read and edited as four text fields. A list of regions
 * converts to and from lines such as "ROI Rectangle: 10,20 30x40". Each setter raises change
 * events for its own property and for the values derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Windows.Point;
using ImageKit = CALTADEX.ImageKit;
using System.ComponentModel;
using CALTADEX.Kit;

namespace CALTADEX
{
	namespace UIKit
	{
		public sealed class ROIRect : INotifyPropertyChanged
		{
			public event PropertyChangedEventHandler PropertyChanged;
			private void emit(params string[] ps)
			{
				foreach (var p in ps)
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(p));
			}
			/// <summary>
			/// Smallest rectangle enclosing all the regions; rois must not be empty, since LINQ Min
			/// throws on an empty sequence.
			/// </summary>
			public static CALTADEX.Kit.Recti bounds(ROIRect[] rois)
			{
				return CALTADEX.Kit.Recti.rectWithExtremes(rois.Min(x => x.position.left), rois.Min(x => x.position.top), rois.Max(x => x.position.right), rois.Max(x => x.position.bottom));
			}
			public override string ToString()
			{
				return roiRectStr(new ROIRect[] { this});
			}
			/// <summary>
			/// Copy moved to the given corner with the same size and shape; valid and selected keep
			/// their default values.
			/// </summary>
			internal ROIRect roiAtXY(int newx, int newy)
			{
				return new ROIRect
				{
					is_ellipse = is_ellipse,
					position = new Recti(newx, newy, position.width, position.height),
				};
			}

			public Recti position { get { return _pos; } set { _pos = value; emit("position", "posLeftStr", "posHeightStr", "posTopStr", "posWidthStr"); } }
			public bool valid { get { return _valid; } set { _valid = value; emit("valid"); } }
			public bool is_ellipse { get { return _ellipse; } set { _ellipse = value; emit("is_ellipse");  } }
			public bool selected { get { return _selected; } set { _selected = value; emit("selected", "zindex"); } }

			/// <summary>
			/// Selected regions are drawn above the others.
			/// </summary>
			public int zindex { get { return selected ? 99 : 1; } }

			private Recti _pos = Recti.zero;
			private bool _valid = true;
			private bool _ellipse = false;
			private bool _selected = false;

			///
			/// text based exchange ///
			///

			public string posLeftStr
			{
				get
				{
					return position.left.ToString();
				}
				set
				{
					int n;
					// Text that is not an integer is ignored and the position is kept. The right
					// edge stays where it is, so the width changes: left 10, right 40 and "20"
					// give width 20.
					if (int.TryParse(value, out n))
						position = Recti.rectWithExtremes(n, position.top, position.right, position.bottom);
				}
			}
			public string posTopStr
			{
				get
				{
					return position.top.ToString();
				}
				set
				{
					int n;
					if (int.TryParse(value, out n))
						position = Recti.rectWithExtremes(position.left, n, position.right, position.bottom);
				}
			}
			public string posWidthStr
			{
				get
				{
					var r = position;
					return r.width.ToString();
				}
				set
				{
					int n;
					// Width is applied by placing the right edge at the current left plus n.
					if (int.TryParse(value, out n))
						position = Recti.rectWithExtremes(position.left, position.top, position.left + n, position.bottom);
				}
			}
			public string posHeightStr
			{
				get
				{
					var r = position;
					return r.height.ToString();
				}
				set
				{
					int n;
					if (int.TryParse(value, out n))
						position = Recti.rectWithExtremes(position.left, position.top, position.right, position.top + n);
				}
			}

			public static string roiRectStr(IEnumerable<ROIRect> rects)
			{
				var str = "";
				foreach (var r in rects)
				{
					str += string.Format("ROI {0}: {1},{2} {3}x{4}\n", r.is_ellipse ? "Ellipse" : "Rectangle", r.posLeftStr, r.posTopStr, r.posWidthStr, r.posHeightStr);
				}
				// Trim drops the final newline; an empty list gives an empty string.
				return str.Trim();
			}

			internal static ROIRect parseLine(string rs)
			{
				var splits = rs.Split(new char[] { ':' });
				if (splits.Length != 2)
					return null;
				// Any prefix other than "ROI Ellipse", unknown words included, is read as a
				// rectangle.
				var ellipse = splits[0] == "ROI Ellipse";
				// Splitting on comma, space and 'x' expects exactly "x,y wxh"; extra spaces leave
				// empty parts, and the line is then rejected.
				var splits2 = splits[1].Trim().Split(new char[] { ',', ' ', 'x' });
				if (splits2.Length != 4)
					return null;
				int x, y, w, h;
				if (!int.TryParse(splits2[0], out x) || !int.TryParse(splits2[1], out y) || !int.TryParse(splits2[2], out w) || !int.TryParse(splits2[3], out h))
					return null;

				return new ROIRect { is_ellipse = ellipse, position = new Recti(x, y, w, h) };
			}

			public static ROIRect[] parse(string s)
			{
				// Null input gives an empty array. Blank lines and lines that cannot be read are
				// dropped, so one bad line does not stop the rest.
				return s?.Split(new char[] { '\n' })?.Where(x => x.Length > 0)?.Select(x => parseLine(x))?.Where(x => x != null)?.ToArray() ?? new ROIRect[] { };
			}
		}
	}
}
