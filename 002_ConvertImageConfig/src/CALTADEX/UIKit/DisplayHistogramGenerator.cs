using System;
using System.Windows;
using System.Windows.Media;
using CALTADEX.ImageKit;

namespace CALTADEX.UIKit
{
    public static class DisplayHistogramGenerator
    {
        public static Histogram histogramForImageMemory(ImageMemory mem)
        {
            // The bin count comes from the image's maximum possible pixel value, so every value
            // read below should fall inside the histogram.
            Histogram h = new Histogram((int)mem.MaximumPossiblePixelValue);
            for (int y = 0; y < mem.Height; y++)
            {
                for (int x = 0; x < mem.Width; x++)
                {
                    ushort val = mem.GetPixelValueUncheckedS(x, y);
                    h.Add(val);
                }
            }
            return h;
        }
        
        public struct DisplayHistogramResult
        {
            public PointCollection points;
            public double artificialTopEnd;
        }
        
        public static DisplayHistogramResult pointsForHistogram(Histogram histo, int n)
        {
            if (histo == null)
            {
                return new DisplayHistogramResult {artificialTopEnd = 0, points = new PointCollection()};
            }
            
            PointCollection points = new PointCollection();
            points.Add(new System.Windows.Point(0, 0));
            // At least 255 is used, so an image whose pixels are all dark still spreads across the
            // full 8-bit width instead of a few bins.
            int highestPixel = Math.Max(255, histo.HighestPixelValue);
            double incHeight = (double)(histo.Size) / (double)n;
            int maxCount = 0;
            // Each plotted point is the peak of one bucket of pixel values; with highestPixel 1023
            // and n 101, increm is 10. If highestPixel were ever below n - 1, increm would be 0
            // and no point would be added.
            int increm = highestPixel / (n - 1);
            int lincr = 0;
            for (int i = 0; i < highestPixel; i++)
            {
                maxCount = Math.Max(histo.GetCountForIndex(i), maxCount);
                // Values left over after the last full bucket are never plotted.
                if (++lincr == increm)
                {
                    points.Add(new System.Windows.Point(points.Count, maxCount));
                    lincr = 0;
                    maxCount = 0;
                }
            }

            // The first two points are replaced by the third, so the leading entries do not pin
            // the curve to the origin.
            points[0] = points[2];
            points[1] = points[2];

            // Chooses the nearest display ceiling above the data: for example, highestPixel 3000
            // gives 4096, and 300 gives 1024.
            ushort artificialTopEnd = highestPixel > 4096 ? ushort.MaxValue : highestPixel > 1024 ? (ushort)4096 : highestPixel > 255 ? (ushort)1024 : (ushort)255;
            // Drops the curve to zero at the right edge and goes back to the origin, so the
            // polygon closes along the bottom axis.
            points.Add(new System.Windows.Point(points.Count, 0));
            points.Add(new System.Windows.Point(0, 0));
            return new DisplayHistogramResult { artificialTopEnd = artificialTopEnd, points = points };
        }
    }
}
