/*
 * Renders one or more image memories into 24-bit colour. Each component's pixels are scaled by its
 * lo/hi range into 0..1, passed through the false-colour map chosen by its spectrum, and added
 * channel by channel into a shared R, G, B byte buffer. bitmapRender produces that buffer. The
 * bitmap overloads copy it into a System.Drawing bitmap, and the bitmapSource overloads wrap it in
 * a frozen WPF BitmapSource. The single-image overloads use the default spectrum and an
 * auto-levels range.
 */
namespace CALTADEX.UIKit {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media.Imaging;
	
	using System.Linq;
	
	using CALTADEX.ImageKit;

	/// <summary>
	/// Raw render result: rgb_bytes holds width times height pixels at three bytes each, in R, G, B
	/// order, with rows packed and no padding.
	/// </summary>
	public sealed class BitmapRender {
		public int width {
			get; private set;
		}

		public int height {
			get; private set;
		}

		public byte[] rgb_bytes {
			get; private set;
		}

		public BitmapRender(int w, int h, byte[] data) {
			this.width = w;
			this.height = h;
			this.rgb_bytes = data;
		}
	}
	
	public static partial class ImageMemoryRenderer {
		/* renders multiple components as per the given spectra onto a bitmap,
		   blend them by adding the RGB values. */
		public static BitmapRender
		bitmapRender(IEnumerable<imageComponent_t> imageComponents) {
			// The output size is the largest width and the largest height over all components,
			// which need not come from the same component.
			var outw = imageComponents.Max(x => x.imageMemory.Width);
			var outh = imageComponents.Max(x => x.imageMemory.Height);
			
			return bitmapRender(outw, outh, imageComponents);
		}

		public static BitmapRender
		bitmapRender(int outw, int outh, IEnumerable<imageComponent_t> imageComponents) {
			// The buffer starts at zero, so the first component adds onto black and each later one
			// adds on top.
			var buf = new byte[outw * outh * 3];
			var comps = imageComponents.ToArray();
			
			foreach (var ic in comps) {
				var mapfn = FalseColorMapper.mapFromDisplaySettings(ic.colorSpectrum);
				var hi = ic.range.hi;
				var lo = ic.range.lo;

				for (int y = 0;y < outh;y ++) {
					for (int x = 0;x < outw;x ++) {
						double value = ic.imageMemory.GetPixelValueS(x, y);
						// Example: lo 100, hi 300 and a pixel of 250 give (250-100)/200 = 0.75;
						// values outside the range are then clamped to 0 or 1.
						value = (value - lo) / (hi - lo);
						value = clamp01(value);
						// Row-major index: with outw 4, pixel (1,2) starts at 2*4*3 + 1*3 = 27.
						var offset = y * outw * 3 + x * 3;
						var clr = mapfn(value);
						
						/*
							The buffer holds the channels in R, G, B byte order.
						
							Blending is always addition, clamped.
						*/
						buf[offset] = clamp0255(buf[offset] + clr.r);
						buf[offset + 1] = clamp0255(buf[offset + 1] + clr.g);
						buf[offset + 2] = clamp0255(buf[offset + 2] + clr.b);
					}
				}
			}
	
			return new BitmapRender(outw, outh, buf);
		}
		
		/* System.Drawing.Bitmap , backcompat */
		public static System.Drawing.Bitmap
		bitmap (IEnumerable<imageComponent_t> imageComponents) {
			var outw = imageComponents.Max(x => x.imageMemory.Width);
			var outh = imageComponents.Max(x => x.imageMemory.Height);

			return bitmap(outw, outh, imageComponents);
		}

		public static System.Drawing.Bitmap
		bitmap (ImageMemory mem) {
			return bitmap(mem.Width, mem.Height, new imageComponent_t [] {
				new imageComponent_t() {
					imageMemory = mem,
					colorSpectrum = colorSpectrum_t.def,
					range = HistogramAnalysis.autoLevels(mem)
				}
			});
		}
		
		public static System.Drawing.Bitmap
		bitmap(int outw, int outh, IEnumerable<imageComponent_t> imageComponents) {
			var br = bitmapRender (outw, outh, imageComponents);
			
			try {
				// GDI+ stores 24bpp pixels in B, G, R byte order and pads each row to Stride, so
				// rows are copied one at a time, each pixel turned from R, G, B into B, G, R.
				var b = new System.Drawing.Bitmap(outw, outh, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				var data = b.LockBits(new System.Drawing.Rectangle(0, 0, outw, outh), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				
				var rowBytes = outw * 3;
				var bgr = new byte[rowBytes];
				for (var row = 0; row < outh; row ++) {
					for (var i = 0; i < rowBytes; i += 3) {
						// The source bytes at i+2, i+1 and i go to the B, G, R positions of the
						// row buffer before it is copied into the locked bits at that row's stride
						// offset.
						bgr[i] = br.rgb_bytes[row * rowBytes + i + 2];
						bgr[i + 1] = br.rgb_bytes[row * rowBytes + i + 1];
						bgr[i + 2] = br.rgb_bytes[row * rowBytes + i];
					}
					System.Runtime.InteropServices.Marshal.Copy(bgr, 0, data.Scan0 + row * data.Stride, rowBytes);
				}
				b.UnlockBits(data);
				
				return b;
			} catch (Exception e) {
				Console.WriteLine(e.ToString());
				return null;
			}
		}
		
		/// <summary>
		/// Caps sums at 255: a channel of 200 plus 100 gives 255 instead of wrapping around.
		/// </summary>
		static byte
		clamp0255(double p) {
			return (byte)(p > 255 ? 255 : p);
		}
		
		static Double
		clamp01(Double p) {
			return 
				p > 1.0 ? 1.0 :
				p < 0 ? 0 :
				p;
		}
	}
	
	public static partial class ImageMemoryRenderer {
		internal static BitmapSource
		bitmapSource (ImageMemory img) {
			return bitmapSource(img.Width, img.Height, new [] { new imageComponent_t() {
				imageMemory = img,
				range = HistogramAnalysis.autoLevels(img),
				colorSpectrum = colorSpectrum_t.def,
			}});
		}
	
		public static BitmapSource
		bitmapSource (int w, int h, IEnumerable<imageComponent_t> components) {
			var outbuf = bitmapRender(w, h, components);
			
			// Rgb24 takes bytes in the same R, G, B order the render buffer uses, so no swap is
			// needed here; the stride is w*3 because rows are unpadded. Freezing makes the bitmap
			// immutable and usable from other threads.
			var b = BitmapSource.Create(w, h, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, outbuf.rgb_bytes, w * 3);
			b.Freeze();
			
			return b;
		}
		
		internal static BitmapSource
		bitmapSource(IEnumerable<imageComponent_t> components) {
			// Null or empty input returns null instead of reaching Max, which throws on an empty
			// sequence.
			if (components != null && components.Any()) {
				var outw = components.Max(i => i.imageMemory.Width);
				var outh = components.Max(i => i.imageMemory.Height);
				
				var outbuf = bitmapRender (outw, outh, components);
				
				var b = BitmapSource.Create(outw, outh, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, outbuf.rgb_bytes, outw * 3);
				b.Freeze ();
				
				return b;
			}
			return null;
		}
	}
}
