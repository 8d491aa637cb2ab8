/*
 * Adds a JPEG save extension to System.Drawing bitmaps, picking the JPEG codec by format GUID and
 * passing the given quality as an encoder parameter.
 */
namespace CALTADEX.UIKit {
	using System.Linq;
	using System.Drawing.Imaging;
	using System;
	
	public static class SystemDrawingExtensions {
		public static void saveJpg(this System.Drawing.Bitmap bmp, System.IO.Stream destStream, int quality) {
			var ici = ImageCodecInfo.GetImageDecoders().First(x => (x.FormatID == ImageFormat.Jpeg.Guid));
			
			var ens = new EncoderParameters();
			
			ens.Param = new [] { new EncoderParameter(Encoder.Quality, (long) quality) };
		
			bmp.Save(destStream, ici, ens);
		}
	}
}
