/*
 * Counts how many pixels fall on each integer intensity, one bin per value from 0 up to a maximum,
 * and answers percentile and range queries over those counts. Bins fill from an ImageMemory row by
 * row, or one value at a time through Add, and reduce merges them into fewer bins. Each percentile
 * lookup walks the bins in ascending order and keeps a running sum, either of plain counts or of
 * counts weighted by intensity.
 */
using System;
using System.Linq;
using System.Threading;

namespace CALTADEX.ImageKit {
	public class Histogram {
		public Histogram(int maxValue)  {
			// One bin per value from 0 to maxValue inclusive, so maxValue 255 gives 256 bins.
			values = new int[maxValue + 1];
		}

		public Histogram(ImageMemory image) : this((int)image.MaximumPossiblePixelValue) {
			for ( var row = 0; row < image.Height; row++) {
				var line = image.ImageRow(row);
				foreach (var v in line)
					values[(int)v] ++;
			}
		}

		public Histogram reduce(int nBuckets) {
			if (nBuckets >= values.Length)
				return this;

			var ret = new Histogram(nBuckets);
			// Bin i goes to floor(i*nBuckets/Size): for 65536 bins reduced to 256, bins 0..255
			// land in 0, bins 256..511 land in 1, and so on.
			var factor = (double)nBuckets/(double)values.Length;
			for (var i=0; i < values.Length; i++) {
				ret.values[(int)Math.Floor(i*factor)] += values[i];
			}
			return ret;
		}

		public int[] values {get; private set;}

		/// <summary>
		/// The intensity-weighted volume, each bin n weighing count*max(1,n), taken from the bins
		/// so that it holds for reduced histograms too.
		/// </summary>
		double totalValues {
			get {
				var total = 0.0;
				for (var n = 0; n < values.Length; n++)
					total += ((double)values[n])*Math.Max(1,n);
				return total;
			}
		}

		public void Add(UInt16 value) {
			Interlocked.Increment(ref values[(int)value]);
		}

		public int ValueForVolumePercentile(double percentile, int fallback) {
			var total = totalValues;
			if (total == 0)
				return fallback;
			var runningTotal = 0.0;
			for (var n = 0; n < values.Length; n++) {
				runningTotal += ((double)values[n])*Math.Max(1,n);
				// Returns the bin before the one that pushes the weighted share past percentile.
				// Bins [0,10,10] weigh 0, 10 and 20 out of 30, so for 50 bin 2 reaches 100% and
				// the result is 1.
				if ((runningTotal/total)*100.0 > percentile)
					return Math.Max(0,n - 1);
			}
			return values.Length - 1;
		}

		public int Size {
			get {return values.Length;}
		}

		public int PixelLevelsInUse {
			get {
				return values.Count(i => i != 0);
			}
		}

		public int ValueForRangePercentile(double percentile) {
			double pixelsTotal = PixelsRecorded;
			var runningTotal = 0;
			for (var n = 0; n < values.Length; n++) {
				runningTotal += values[n];
				if ((runningTotal/pixelsTotal)*100.0 > percentile)
					return Math.Max(0,n - 1);
			}
			if (runningTotal==0)
				throw new HistogramEmptyException();
			return values.Length - 1;
		}

		public int LowestPixelValue {
			get {
				for (var i = 0; i < values.Length; i++)
					if (values[i]!=0)
						return i;
				return 0;
			}
		}

		public int HighestPixelValue {
			get {
				for (var i = values.Length - 1; i >= 0; i--)
					if (values[i]!=0)
						return i;
				// An empty histogram returns 0, as LowestPixelValue does.
				return 0;
			}
		}

		public int GetCountForIndex(int index) {
			if (index >= values.Length)
				return 0;
			return values[index];
		}

		public long PixelsRecorded {
			get {
				var v = values;
				long pixelsRecorded = 0;

				Array.ForEach(v,count=>pixelsRecorded+=count);
				return pixelsRecorded;
			}
		}

		public double[] GetLogPercentiles(double min,double max,int numberOfValues) {
			var ret = new double[numberOfValues];
			var pr = PixelsRecorded - 1;
			var delta = (max - min)/numberOfValues;
			for (var i = 0; i < numberOfValues; i++) {
				// min and max are fractions of the pixel count. With min 0, max 1 and 4 values,
				// the ranks sit at 0, .25, .5 and .75 of it, and max itself is never sampled.
				var index = (min + delta*i)*pr;
				// Math.Log of an intensity of 0 gives negative infinity.
				ret[i] = Math.Log(Interpolate(index));
			}
			return ret;
		}

		double Interpolate(double index) {
			int lower,upper;
			lower = (int)Math.Floor(index);
			upper = (int)Math.Ceiling(index);
			int higher = IntensityAtVolumeIndex(upper);
			if (lower == upper)
				return higher;


			int lowerv = IntensityAtVolumeIndex(lower);
			return lowerv + (higher-lowerv)*(index - lower);
		}

		int IntensityAtVolumeIndex(long index) {
			long chance = 0;
			for (var intensity = 0; intensity < values.Length; intensity++) {
				chance += values[intensity];
				// Counts [2,3] map ranks 0 and 1 to intensity 0 and ranks 2 to 4 to intensity 1;
				// any larger rank falls through to the last bin.
				if (index < chance)
					return intensity;
			}
			return values.Length - 1;
		}


	}
}
