using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace CALTADEX.UIKit
{
    public static class SystemDrawingExtensions
    {
        public static void saveJpg(this Bitmap bmp, System.IO.Stream destStream, int quality)
        {
            // The JPEG codec is looked up by format GUID among the decoders; GDI+ lists JPEG among
            // both decoders and encoders under the same identity.
            var jpegEncoder = ImageCodecInfo.GetImageDecoders().First(x => ImageFormat.Jpeg.Guid == x.FormatID);

            var encParms = new EncoderParameters() {
                Param = new EncoderParameter[]
                {
                    new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality)
                }
            };

            bmp.Save(destStream, jpegEncoder, encParms);
        }
    }
}
