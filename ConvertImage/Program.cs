using System;
using System.IO;
using System.Linq;
using CALTADEX.ImageKit;

namespace ConvertImage
{
    /// <summary>
    /// ConvertImage.exe input output n: reads the input image, applies the saved policies
    /// (ConverterConfig) and writes the output as a grey TIFF, one page per plane. n is not used.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ConvertImage.exe <input image> <output TIFF> <n>");
                return 1;
            }
            try
            {
                ImageIO.write(convert(args[0], ConverterConfig.interp, ConverterConfig.rgb), args[1]);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0}: {1}", args[0], e.Message);
                return 2;
            }
        }

        /// <summary>
        /// The planes of the converted image: one grey plane, or with YES one per colour channel of
        /// a colour image.
        /// </summary>
        public static ImageMemory[] convert(string filename, interp_t interp, rgb_t rgb)
        {
            var ext = Path.GetExtension(filename).ToLowerInvariant();
            ImageMemory[] planes = null;
            if (rgb == rgb_t.YES && ext != ".tif" && ext != ".tiff")
            {
                planes = ImageIO.readRGB(filename);
                // a grey picture stored as colour stays one plane, which is its grey
                if (planes[0].Intensities.SequenceEqual(planes[1].Intensities) && planes[1].Intensities.SequenceEqual(planes[2].Intensities))
                    planes = new[] { planes[0] };
            }
            planes = planes ?? new[] { ImageIO.read(filename) };
            foreach (var plane in planes)
                if (interp == interp_t.ALWAYS || (interp == interp_t.AUTO && isNegative(plane)))
                    invert(plane);
            return planes;
        }

        /// <summary>
        /// A negative has a bright background: its median is in the upper half of the range, while
        /// signal should be the high values.
        /// </summary>
        static bool isNegative(ImageMemory plane)
        {
            return new Histogram(plane).ValueForRangePercentile(50) > plane.MaximumPossiblePixelValue / 2;
        }

        static void invert(ImageMemory plane)
        {
            var max = plane.MaximumPossiblePixelValue;
            foreach (var row in plane.ImageRows)
                for (var x = 0; x < row.Length; x++)
                    row[x] = (ushort)(max - row[x]);
        }
    }
}
