using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace CALTADEX.ImageKit {
	/// <summary>
	/// Reads and writes grey images: TIFF (8 or 16 bits, one sample) with its tags, and any other
	/// image file System.Drawing opens, read as 8-bit grey.
	/// </summary>
	public static class ImageIO {
		public static readonly string filenameFilterForSupportedImageTypes = "*.tif;*.tiff;*.png;*.bmp;*.jpg;*.jpeg;*.gif";

		/// <summary>
		/// The tags kept in ImageMemoryX.Tags: everything else in a TIFF describes its layout.
		/// </summary>
		static readonly TiffTag[] carriedTags = { TiffTag.IMAGEDESCRIPTION, TiffTag.SOFTWARE, TiffTag.DATETIME, TiffTag.XRESOLUTION, TiffTag.YRESOLUTION, TiffTag.RESOLUTIONUNIT };

		public static ImageMemory read(string filename) {
			var ext = Path.GetExtension(filename).ToLowerInvariant();
			return (ext == ".tif" || ext == ".tiff") ? readTIFF(filename) : readBitmap(filename);
		}

		static ImageMemory readTIFF(string filename) {
			using (var tif = Tiff.Open(filename,"r")) {
				if (tif == null)
					throw new IOException("Cannot read TIFF " + filename);
				var w = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				var h = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				var bitsField = tif.GetField(TiffTag.BITSPERSAMPLE);
				var samplesField = tif.GetField(TiffTag.SAMPLESPERPIXEL);
				var bits = bitsField == null ? 1 : bitsField[0].ToInt();
				var samples = samplesField == null ? 1 : samplesField[0].ToInt();
				if ((bits != 8 && bits != 16) || samples != 1)
					throw new NotSupportedException(string.Format("{0}: {1}-bit TIFF with {2} samples per pixel is not grey 8 or 16 bit",filename,bits,samples));

				var img = new ImageMemory(w,h,bits);
				var buffer = new byte[tif.ScanlineSize()];
				for (var y = 0; y < h; y++) {
					tif.ReadScanline(buffer,y);
					var row = img.ImageRow(y);
					if (bits == 16)
						Buffer.BlockCopy(buffer,0,row,0,w * 2);
					else
						for (var x = 0; x < w; x++)
							row[x] = buffer[x];
				}
				foreach (var tag in carriedTags) {
					var values = tif.GetField(tag);
					if (values != null)
						img.Tags[(int)tag] = values.Select(v => v.Value).ToArray();
				}
				return img;
			}
		}

		/// <summary>
		/// Grey is the luminance of the colour planes.
		/// </summary>
		static ImageMemory readBitmap(string filename) {
			var rgb = readRGB(filename);
			var img = new ImageMemory(rgb[0].Width,rgb[0].Height,8);
			for (var y = 0; y < img.Height; y++) {
				ushort[] r = rgb[0].ImageRow(y), g = rgb[1].ImageRow(y), b = rgb[2].ImageRow(y), row = img.ImageRow(y);
				for (var x = 0; x < row.Length; x++)
					row[x] = (ushort)((r[x] * 299 + g[x] * 587 + b[x] * 114 + 500) / 1000);
			}
			return img;
		}

		/// <summary>
		/// The red, green and blue planes, 8 bits each, of an image file System.Drawing opens.
		/// </summary>
		public static ImageMemory[] readRGB(string filename) {
			using (var bmp = new Bitmap(filename)) {
				int w = bmp.Width, h = bmp.Height;
				var planes = new[] { new ImageMemory(w,h,8), new ImageMemory(w,h,8), new ImageMemory(w,h,8) };
				var data = bmp.LockBits(new Rectangle(0,0,w,h),ImageLockMode.ReadOnly,PixelFormat.Format24bppRgb);
				var line = new byte[w * 3];
				for (var y = 0; y < h; y++) {
					Marshal.Copy(data.Scan0 + y * data.Stride,line,0,line.Length);
					// 24bpp rows run B, G, R.
					for (var c = 0; c < 3; c++) {
						var row = planes[c].ImageRow(y);
						for (var x = 0; x < w; x++)
							row[x] = line[x * 3 + 2 - c];
					}
				}
				bmp.UnlockBits(data);
				return planes;
			}
		}

		/// <summary>
		/// Writes a grey TIFF, 16 bits unless the image tops out at 8, with the image's tags.
		/// </summary>
		public static void write(ImageMemory img,string filename) {
			write(new[] { img },filename);
		}

		/// <summary>
		/// Writes a TIFF of one grey page per plane; read gives the first.
		/// </summary>
		public static void write(ImageMemory[] planes,string filename) {
			using (var tif = Tiff.Open(filename,"w")) {
				if (tif == null)
					throw new IOException("Cannot write TIFF " + filename);
				foreach (var img in planes)
					writePage(tif,img);
			}
		}

		static void writePage(Tiff tif,ImageMemory img) {
			var bits = img.MaximumPossiblePixelValue > 255 ? 16 : 8;
			tif.SetField(TiffTag.IMAGEWIDTH,img.Width);
			tif.SetField(TiffTag.IMAGELENGTH,img.Height);
			tif.SetField(TiffTag.BITSPERSAMPLE,bits);
			tif.SetField(TiffTag.SAMPLESPERPIXEL,1);
			tif.SetField(TiffTag.PHOTOMETRIC,Photometric.MINISBLACK);
			tif.SetField(TiffTag.PLANARCONFIG,PlanarConfig.CONTIG);
			tif.SetField(TiffTag.ROWSPERSTRIP,img.Height);
			foreach (var tag in img.Tags)
				tif.SetField((TiffTag)tag.Key,tag.Value);

			var buffer = new byte[img.Width * bits / 8];
			for (var y = 0; y < img.Height; y++) {
				var row = img.ImageRow(y);
				if (bits == 16)
					Buffer.BlockCopy(row,0,buffer,0,buffer.Length);
				else
					for (var x = 0; x < row.Length; x++)
						buffer[x] = (byte)row[x];
				tif.WriteScanline(buffer,y);
			}
			tif.WriteDirectory();
		}
	}
}
