namespace CALTADEX.UIKit {
	using System.Windows.Media;
	using CALTADEX.ImageKit;
	using System;
	
	public static class DisplayHistogramGenerator {
		public struct DisplayHistogramResult {
			public PointCollection points;
			public double artificialTopEnd;
		}
		
		/// <summary>
		/// Builds one histogram entry per pixel, sized to the image's maximum possible pixel value,
		/// so every reachable value has a slot.
		/// </summary>
		public static Histogram histogramForImageMemory(ImageMemory mem) {
			var ret = new Histogram((int) mem.MaximumPossiblePixelValue);
			
			for (var y = 0; y < mem.Height; y ++) {
				for (var x = 0; x < mem.Width; x ++) {
					var v = mem.GetPixelValueUncheckedS(x, y);
					ret.Add(v);
				}
			}
		
			return ret;
		}
		
		public static DisplayHistogramResult pointsForHistogram(Histogram histo, int n) {
			if (histo == null) {
				return new DisplayHistogramResult() {
					artificialTopEnd = 0,
					points = new PointCollection(),
				};
			}
			
			/*
			To set the height of each column, we need to bin the histogram so that it produces a display of about n points wide.
			*/
			var ret = new PointCollection() { new System.Windows.Point (0, 0) };
		
			// Display range is at least 0..255, so low-bit-depth images still fill a
			// standard-width plot.
			var nhi = Math.Max(255, histo.HighestPixelValue);

			var binmax = 0;
			
			var bincount = 0;
			
			// Integer division: with nhi = 1000 and n = 101, each display point covers 10
			// histogram values; a trailing partial bin is dropped. n must be at least 2; when nhi
			// is smaller than n - 1, each histogram value gets its own point.
			var display_bin_width = Math.Max(1, (int) ((nhi / (n - 1))));
			
			for (int i = 0;i < nhi;i ++) {
				binmax = Math.Max(histo.GetCountForIndex(i), binmax);
				
				if (++ bincount == display_bin_width) {
					ret.Add(new System.Windows.Point(ret.Count, binmax));
					bincount = 0;
					binmax = 0;
				};
			}
			
			// The two leading points are overwritten with the first real column so the polygon
			// starts at that height; this needs at least three points to exist.
			ret[0] = ret[2];
			ret[1] = ret[2];
			
			// Closing points drop the outline back to the baseline and return to the origin,
			// making a filled polygon.
			ret.Add(new System.Windows.Point((double)(ret.Count), 0));
			ret.Add(new System.Windows.Point(0,0));

			// Rounds the display top up to a common bit-depth ceiling, e.g. nhi = 3000 gives 4096.
			var artificial_top = 
				nhi > 4096 ? 65535 :
				nhi > 1024 ? 4096 :
				nhi > 255 ? 1024 :
				255;
			
			return new DisplayHistogramResult() {
				artificialTopEnd = artificial_top,
				points = ret,
			};
		}
	}
	
}
