/*
 * Checks the image library with small images built by hand, so expected values can be worked out
 * in the asserts. It covers histograms and level analysis, TIFF and PNG reading and writing, line
 * drawing and flood fill, spectrum equality, and binary row layout. Files go to random temp paths
 * and are deleted right after reading back, before any assert can fail.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CALTADEX.ImageKit;
using Xunit;

namespace CALTADEX.Tests
{
    public class ImageKitTests
    {
        /// <summary> 90 background pixels at 100 and a band of 10 pixels at 1000. </summary>
        static ImageMemory BandImage()
        {
            var img = new ImageMemory(10, 10);
            // Clearing to 100 and then setting row 0 to 1000 gives 90 pixels at 100 and 10 at
            // 1000.
            img.Clear(100);
            img.SetPixels(1000, 0, 0, 10);
            return img;
        }

        [Fact]
        public void HistogramAndAutoLevels()
        {
            var h = new Histogram(BandImage());
            // There are 65536 bins, one per 16-bit value; 100 pixels are recorded in a 10×10
            // image, and only 2 levels are in use.
            Assert.Equal(65536, h.Size);
            Assert.Equal(100, h.PixelsRecorded);
            Assert.Equal(2, h.PixelLevelsInUse);
            var levels = HistogramAnalysis.autoLevels(BandImage());
            // autoLevels reports lo 90, while bounds on the same histogram gives 100, the lowest
            // value in use.
            Assert.Equal(90, levels.lo);
            Assert.Equal(1000, levels.hi);
            Assert.Equal(100, HistogramAnalysis.bounds(h).lo);
        }

        [Fact]
        public void VolumePercentileWeighsBinsByIntensity()
        {
            // volume 90*100 + 10*1000: half of it is only passed in the band's bin
            Assert.Equal(999, new Histogram(BandImage()).ValueForVolumePercentile(50, -1));
            // A 255-bin histogram holds 0 and 200, so the total volume is 200 and half of it is
            // passed only in bin 200. The result 199 is one below that bin, as 999 is one below
            // the band's 1000 above.
            var added = new Histogram(255);
            added.Add(0);
            added.Add(200);
            Assert.Equal(199, added.ValueForVolumePercentile(50, -1));
            // The histogram reduced to 256 bins still yields a value other than the -1 passed in.
            Assert.NotEqual(-1, new Histogram(BandImage()).reduce(256).ValueForVolumePercentile(50, -1));
        }

        [Fact]
        public void TiffWrittenAndReadBackKeepsPixelsAndTags()
        {
            var img = new ImageMemory(5, 3);
            // Opposite corners are set, so swapped x and y or a lost final pixel would show in the
            // readback.
            img.SetPixelValueXY(40000, 4, 2);
            img.SetPixelValueXY(7, 0, 0);
            // The tag value is stored as an object array, and the readback only checks that the
            // tag is present.
            img.Tags[CALTADEX.ImageKit.Internal.CustomTags.ResolutionUnit] = new object[] { 2 };
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            ImageIO.write(img, path);
            var back = ImageIO.read(path);
            File.Delete(path);

            Assert.Equal(5, back.Width);
            Assert.Equal(3, back.Height);
            Assert.Equal(40000, back.GetPixelValueS(4, 2));
            Assert.Equal(7, back.GetPixelValueS(0, 0));
            // A written 16-bit TIFF reads back with a maximum of 65535.
            Assert.Equal(65535, back.MaximumPossiblePixelValue);
            Assert.True(back.Tags.Contains(CALTADEX.ImageKit.Internal.CustomTags.ResolutionUnit));
        }

        [Fact]
        public void PngIsReadAsEightBitGrey()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            // The PNG is colour; reading it gives 8-bit grey with a maximum of 255.
            using (var bmp = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
            {
                bmp.SetPixel(1, 1, Color.FromArgb(200, 200, 200));
                bmp.SetPixel(2, 0, Color.FromArgb(255, 0, 0));
                bmp.Save(path, ImageFormat.Png);
            }
            var img = ImageIO.read(path);
            File.Delete(path);

            Assert.Equal(4, img.Width);
            Assert.Equal(255, img.MaximumPossiblePixelValue);
            Assert.Equal(200, img.GetPixelValueS(1, 1));
            // Pure red becomes grey at 255·299/1000 = 76.245, which truncates to 76, using the
            // same red weight as the converter test.
            Assert.Equal(76, img.GetPixelValueS(2, 0));
            Assert.Equal(0, img.GetPixelValueS(0, 0));
        }

        [Fact]
        public void FillStopsAtALineDrawnAcrossTheImage()
        {
            var m = new ImageMemory8(10, 10);
            // The line starts off the image at x = −1, yet the asserts expect value 1 across all
            // of row 5.
            ImageMemoryDrawing.DrawLine(m, -1, 5, 9, 5, 1);
            // The fill from (2, 2) covers rows 0–4 with 2 and stops at the line; rows 6–9 stay 0.
            ImageMemoryDrawing.Fill(m, 2, 2, 2);
            for (var y = 0; y < 10; y++)
                for (var x = 0; x < 10; x++)
                    Assert.Equal(y < 5 ? 2 : y == 5 ? 1 : 0, m.GetPixelValueS(x, y));

            var d = new ImageMemory8(5, 3);
            // The diagonal from (0, 0) to (4, 2) passes through (2, 1) and includes its end pixel,
            // while (2, 0) is left at 0.
            ImageMemoryDrawing.DrawLine(d, 0, 0, 4, 2, 9);
            Assert.Equal(9, d.GetPixelValueS(2, 1));
            Assert.Equal(9, d.GetPixelValueS(4, 2));
            Assert.Equal(0, d.GetPixelValueS(2, 0));
        }

        [Fact]
        public void SpectraWithTheSameNotchesAreEqual()
        {
            Assert.Equal(colorSpectrum_t.simple(Coloris.red), colorSpectrum_t.simple(Coloris.red));
            // The HashSet keeps one entry, so equal spectra also give equal hash codes.
            Assert.Single(new System.Collections.Generic.HashSet<colorSpectrum_t> { colorSpectrum_t.simple(Coloris.red), colorSpectrum_t.simple(Coloris.red) });
            Assert.NotEqual(colorSpectrum_t.simple(Coloris.red), colorSpectrum_t.simple(Coloris.green));
        }

        [Fact]
        public void BinaryImageRowIsOneBytePerPixel()
        {
            // WidthStep equals the width of 10: one byte per pixel with no bit packing, and no row
            // padding at this width.
            Assert.Equal(10, new ImageMemoryBinary(10, 2).WidthStep);
        }
    }
}
