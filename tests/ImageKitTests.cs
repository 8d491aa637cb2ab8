using System.IO;
using CALTADEX.ImageKit;
using Xunit;

namespace CALTADEX.Tests
{
    public class ImageKitTests
    {
        [Fact]
        public void TiffWrittenAndReadBackKeepsPixelsAndTags()
        {
            var img = new ImageMemory(5, 3);
            img.SetPixelValueXY(40000, 4, 2);
            img.SetPixelValueXY(7, 0, 0);
            img.Tags[CALTADEX.ImageKit.Internal.CustomTags.ResolutionUnit] = new object[] { 2 };
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tif");
            ImageIO.write(img, path);
            var back = ImageIO.read(path);
            File.Delete(path);

            Assert.Equal(5, back.Width);
            Assert.Equal(3, back.Height);
            Assert.Equal(40000, back.GetPixelValueS(4, 2));
            Assert.Equal(7, back.GetPixelValueS(0, 0));
            Assert.Equal(65535, back.MaximumPossiblePixelValue);
            Assert.True(back.Tags.Contains(CALTADEX.ImageKit.Internal.CustomTags.ResolutionUnit));
        }
    }
}
