/*
 * Checks two UIKit pieces without a window: the false-colour renderer blends one coloured
 * component per channel into a bitmap, and DSFileReader turns a dataset file's channel entries
 * into full TIFF paths that ImageIO reads back.
 */
using System.IO;
using CALTADEX.ImageKit;
using CALTADEX.UIKit;
using Xunit;

namespace CALTADEX.Tests
{
    public class UIKitTests
    {
        [Fact]
        public void TwoChannelFalseColourRenderPutsEachColourWhereItsSignalIs()
        {
            // Each channel is a 3 by 1 image with one bright pixel: red at x 0, green at x 2,
            // neither at x 1.
            var red = new ImageMemory(3, 1);
            red.SetPixelValueXY(1000, 0, 0);
            var green = new ImageMemory(3, 1);
            green.SetPixelValueXY(1000, 2, 0);
            // With the range 0 to 1000, a value of 1000 maps to the top of the scale, 255.
            var range = new histogramRange_t { lo = 0, hi = 1000 };
            var bmp = ImageMemoryRenderer.bitmap(new[] {
                new imageComponent_t { imageMemory = red, range = range, colorSpectrum = colorSpectrum_t.simple(Coloris.red) },
                new imageComponent_t { imageMemory = green, range = range, colorSpectrum = colorSpectrum_t.simple(Coloris.green) },
            });

            Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(0, 0).ToArgb());
            // The middle pixel, empty in both channels, renders black.
            Assert.Equal(System.Drawing.Color.FromArgb(0, 0, 0).ToArgb(), bmp.GetPixel(1, 0).ToArgb());
            Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 0).ToArgb(), bmp.GetPixel(2, 0).ToArgb());
        }

        [Fact]
        public void DatasetFileListsItsChannelTiffs()
        {
            // the file as MultiplexedImageWriter writes it (the writer's channels are WPF objects)
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var dest = Path.Combine(dir, "scan.ds");
            // Channel file names are stored relative to the .ds file.
            File.WriteAllLines(dest, new[] { "[MD_FILE]", "MDDSFILE=1", "[DATASET]", "DSFILETYPE=575", "DS_UNSEP_CHANNEL_COUNT=2", "UNSEP_CHANNEL1=scan_dna.tif", "UNSEP_CHANNEL2=scan_1.tif" });
            var a = new ImageMemory(4, 2);
            a.SetPixelValueXY(500, 1, 1);
            ImageIO.write(a, Path.Combine(dir, "scan_dna.tif"));
            ImageIO.write(new ImageMemory(4, 2), Path.Combine(dir, "scan_1.tif"));

            // Expected paths are the channel names joined to the dataset's folder, in channel
            // order.
            var files = DSFileReader.imageFiles(dest);
            Assert.Equal(new[] { Path.Combine(dir, "scan_dna.tif"), Path.Combine(dir, "scan_1.tif") }, files);
            // The pixel written at (1, 1) reads back as 500 from the first listed file.
            Assert.Equal(500, ImageIO.read(files[0]).GetPixelValueS(1, 1));
            Directory.Delete(dir, true);
        }
    }
}
