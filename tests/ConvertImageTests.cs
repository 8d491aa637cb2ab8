/*
 * Runs the ConvertImage executable under mono as a child process on generated 16-bit TIFF and
 * colour PNG inputs. It checks the preview it writes against the invert and colour settings set
 * through ConverterConfig in this process. Because the child runs separately, the settings travel
 * through the saved defaults. XDG_DATA_HOME therefore points at a folder inside the test directory
 * for each test and is restored in Dispose. Exit codes are checked as well: 0 on success, 1 with
 * no arguments, and 2 for input that is not an image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;
using CALTADEX.ImageKit;
using ConvertImage;
using Xunit;

namespace CALTADEX.Tests
{
    /// <summary>
    /// ConvertImage.exe run as the preview runs it, with the policies saved through ConverterConfig.
    /// The saved defaults go to a folder of the test's own (XDG_DATA_HOME), not the user's.
    /// </summary>
    public class ConvertImageTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// This holds the value from before the test, possibly null; restoring null removes the
        /// variable again.
        /// </summary>
        readonly string userDefaults = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ConvertImageTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "defaults"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userDefaults);
            Directory.Delete(dir, true);
        }

        static int Run(string arguments)
        {
            // The executable is expected in the same folder as the assembly that holds
            // ConverterConfig.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(ConverterConfig).Assembly.Location), "ConvertImage.exe");
            // Standard error is redirected and read to the end before WaitForExit, so a child
            // writing much error output cannot stall on a full pipe.
            using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        string Convert(string input)
        {
            // Each input gets its own output path, so converting the same input again overwrites
            // its earlier preview.
            var output = input + ".preview.tif";
            Assert.Equal(0, Run($"\"{input}\" \"{output}\" \"-1\""));
            return output;
        }

        /// <summary>
        /// This builds a 10×10 image filled with background, with the band value written along row
        /// 4, which the asserts read at (0, 4).
        /// </summary>
        string Tiff16(string name, ushort background, ushort band)
        {
            var img = new ImageMemory(10, 10);
            img.Clear(background);
            img.SetPixels(band, 0, 4, 10);
            var path = Path.Combine(dir, name);
            ImageIO.write(img, path);
            return path;
        }

        [Fact]
        public void InvertPoliciesOnASixteenBitTiff()
        {
            var bright = Tiff16("bright.tif", 60000, 1000);
            var dark = Tiff16("dark.tif", 1000, 60000);

            ConverterConfig.interp = interp_t.ALWAYS;
            // ALWAYS inverts whatever the image holds: the bright background 60000 becomes 65535 −
            // 60000 = 5535, and so does the dark image's band.
            Assert.Equal(65535 - 60000, ImageIO.read(Convert(bright)).GetPixelValueS(0, 0));
            Assert.Equal(65535 - 60000, ImageIO.read(Convert(dark)).GetPixelValueS(0, 4));

            ConverterConfig.interp = interp_t.NEVER;
            Assert.Equal(60000, ImageIO.read(Convert(bright)).GetPixelValueS(0, 0));

            // The test expects AUTO to invert the image with the bright background, where 60000
            // becomes 5535 and the band 1000 becomes 64535. It expects AUTO to leave the dark
            // image at 1000.
            ConverterConfig.interp = interp_t.AUTO;
            var converted = ImageIO.read(Convert(bright));
            Assert.Equal(65535 - 60000, converted.GetPixelValueS(0, 0));
            Assert.Equal(65535 - 1000, converted.GetPixelValueS(0, 4));
            Assert.Equal(1000, ImageIO.read(Convert(dark)).GetPixelValueS(0, 0));
        }

        [Fact]
        public void ColourPngBecomesOneGreyPlaneOrOnePlanePerChannel()
        {
            var png = Path.Combine(dir, "colour.png");
            // The image is a 4×2 black PNG with a single coloured pixel at (1, 1).
            using (var b = new Bitmap(4, 2))
            {
                using (var g = Graphics.FromImage(b))
                    g.Clear(Color.Black);
                b.SetPixel(1, 1, Color.FromArgb(200, 100, 0));
                b.Save(png);
            }
            ConverterConfig.interp = interp_t.NEVER;

            // NO is the value read from the fresh defaults folder.
            Assert.Equal(rgb_t.NO, ConverterConfig.rgb);
            var grey = Convert(png);
            // Grey is weighted 299/587/114 per thousand with rounding: (200·299 + 100·587 + 500) /
            // 1000 = 119000 / 1000 = 119.
            Assert.Equal((200 * 299 + 100 * 587 + 500) / 1000, ImageIO.read(grey).GetPixelValueS(1, 1));
            using (var tif = Tiff.Open(grey, "r"))
                Assert.Equal(1, tif.NumberOfDirectories());

            ConverterConfig.rgb = rgb_t.YES;
            var planes = Convert(png);
            // With YES there are three directories, one per channel, and the value read back at
            // (1, 1) is the red channel's 200.
            Assert.Equal(200, ImageIO.read(planes).GetPixelValueS(1, 1));
            using (var tif = Tiff.Open(planes, "r"))
                Assert.Equal(3, tif.NumberOfDirectories());
        }

        [Fact]
        public void UsageAndUnreadableInputFailWithoutOutput()
        {
            var text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not an image");
            Assert.Equal(1, Run(""));
            Assert.Equal(2, Run($"\"{text}\" \"{text}.preview.tif\" -1"));
            // A failed conversion leaves no preview file behind.
            Assert.False(File.Exists(text + ".preview.tif"));
        }
    }
}
