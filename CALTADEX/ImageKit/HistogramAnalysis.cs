/*
 * Derives display level ranges from a histogram, which is built on the spot when an image is
 * given. autoLevels picks a contrast window, and bounds gives the lowest and highest intensity
 * present.
 */
using System;

namespace CALTADEX.ImageKit {
	public static class HistogramAnalysis {
		public static histogramRange_t autoLevels(ImageMemory m) {
			return autoLevels(new Histogram(m));
		}

		public static histogramRange_t autoLevels(Histogram h) {
			var ret = new histogramRange_t();
			ret.lo = -1; // -1 == not yet determined
			ret.hi = 1;
			long integratedPixels = 0;
			var contrast_limit = h.PixelsRecorded * (99.5 / 100);
			var count = h.Size;
			for (int i = 0; i < count; i++) {
				integratedPixels += h.GetCountForIndex(i);
				if (integratedPixels > 0 && ret.lo<0)
					ret.lo = (int)(i*0.9);
				if (integratedPixels > contrast_limit) {
					ret.hi = i;
					break;
				}
			}
			// An empty histogram leaves lo at -1, which is clamped here to 0, and leaves hi at 1.
			ret.lo = Math.Max(0,ret.lo);
			return ret;
		}

		public static histogramRange_t bounds(ImageMemory m) {
			return bounds(new Histogram(m));
		}

		public static histogramRange_t bounds(Histogram h) {
			var ret = new histogramRange_t();
			ret.lo = h.LowestPixelValue;
			ret.hi = h.HighestPixelValue;
			return ret;
		}
	}
}
