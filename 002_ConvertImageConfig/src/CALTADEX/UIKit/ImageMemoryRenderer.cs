using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;
using CALTADEX.ImageKit;
using System.Runtime.InteropServices;
using Color = System.Windows.Media.Color;

namespace CALTADEX.UIKit
{
    public static class ImageMemoryRenderer
    {

        public static BitmapRender bitmapRender(IEnumerable<imageComponent_t> imageComponents)
        {
            int w = imageComponents.Max(x => x.imageMemory.Width);
            int h = imageComponents.Max(x => x.imageMemory.Height);
            return bitmapRender(w,h,imageComponents);
        }
        
        public static BitmapRender bitmapRender(int outw, int outh, IEnumerable<imageComponent_t> imageComponents)
        {
            // Starts all black; each component adds its colour on top, so the components blend by
            // addition.
            byte[] render = new byte[outw * outh * 3];
            var components = imageComponents.ToArray();
            foreach (var c in components)
            {
                var m = c.imageMemory;
                var mapColor = FalseColorMapper.mapFromDisplaySettings(c.colorSpectrum);
                int hi = c.range.hi;
                int lo = c.range.lo;
                for (int screenY = 0; screenY < outh; screenY++)
                {
                    for (int screenX = 0; screenX < outw; screenX++)
                    {
                        // The bounds-checked read is used because the output size can exceed this
                        // component's own size when components differ in size.
                        double pixel = m.GetPixelValueS(screenX, screenY);
                        
                        // Linear window: with lo 100 and hi 300, the value 200 maps to 0.5. If hi
                        // equals lo, the result is infinite or NaN before clamping.
                        pixel = (pixel - lo) / (hi - lo);
                        pixel = clamp01(pixel);
                        
                        
                        int porigin = screenY * outw * 3 + (screenX * 3);
                        var col = mapColor(pixel);
                        // Additive blending saturates at 255 instead of wrapping around when
                        // several channels overlap.
                        render[porigin + 0] = clamp0255(render[porigin + 0] + col.r);
                        render[porigin + 1] = clamp0255(render[porigin + 1] + col.g);
                        render[porigin + 2] = clamp0255(render[porigin + 2] + col.b);
                    }
                }
            }
            return new BitmapRender(outw, outh, render);
        }

        public static System.Drawing.Bitmap bitmap(IEnumerable<imageComponent_t> imageComponents)
        {
            int w = imageComponents.Max(x => x.imageMemory.Width);
            int h = imageComponents.Max(x => x.imageMemory.Height);
            return bitmap(w, h, imageComponents);
        }
        
        public static System.Drawing.Bitmap bitmap(ImageMemory mem)
        {
            return bitmap(mem.Width, mem.Height, new imageComponent_t[] {
                new imageComponent_t() {
                    imageMemory = mem,
                    colorSpectrum = colorSpectrum_t.def,
                    range = HistogramAnalysis.autoLevels(mem)
                }
            });
        }
        
        public static System.Drawing.Bitmap bitmap(int outw, int outh, IEnumerable<imageComponent_t> imageComponents)
        {
            var render = bitmapRender(outw, outh, imageComponents);
            try
            {
                // The byte buffer has no row padding, but Format24bppRgb rows are aligned to 4
                // bytes. A single copy only matches when outw * 3 is a multiple of 4. GDI+ also
                // stores the bytes in B, G, R order, so red and blue come out swapped.
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(outw, outh, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                var rect = new System.Drawing.Rectangle(0, 0, outw, outh);
                var bits = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Marshal.Copy(render.rgb_bytes, 0, bits.Scan0, render.rgb_bytes.Length);
                bmp.UnlockBits(bits);
                return bmp;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null return, so callers must handle
                // null.
                Console.WriteLine(ex.ToString());
                return null;
            }
        }
        
        private static byte clamp0255(double p)
        {
            // Negative inputs are not clamped; the sums built above are never negative.
            return (byte)(p > 255 ? 255 : p);
        }
        
        private static double clamp01(double p)
        {
            if (p > 1)
                return 1;
            else if (p < 0)
                return 0;
            else
                return p;
        }
        
        internal static System.Windows.Media.Imaging.BitmapSource bitmapSource(ImageMemory img)
        {
            return bitmapSource(img.Width, img.Height, new imageComponent_t[] {
                new imageComponent_t {
                    imageMemory = img,
                    range = HistogramAnalysis.autoLevels(img),
                    colorSpectrum = colorSpectrum_t.def
                }
            });
        }
        
        internal static System.Windows.Media.Imaging.BitmapSource bitmapSource(int w, int h, IEnumerable<imageComponent_t> components)
        {
            var pn = bitmapRender(w,h, components);
            var wpfimg = System.Windows.Media.Imaging.BitmapSource.Create(w, h, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, pn.rgb_bytes, w * 3);
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that created it.
            wpfimg.Freeze();
            return wpfimg;
        }
        
        internal static System.Windows.Media.Imaging.BitmapSource bitmapSource(IEnumerable<imageComponent_t> components)
        {
            // Empty or null input returns null, because Max over an empty sequence would throw.
            if (components != null && components.Any())
            {
                int w = components.Max(i => i.imageMemory.Width);
                int h = components.Max(i => i.imageMemory.Height);
                var pn = bitmapRender(w,h, components);
                var wpfimg = System.Windows.Media.Imaging.BitmapSource.Create(w, h, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, pn.rgb_bytes, w * 3);
                wpfimg.Freeze();
                return wpfimg;
            }
            else return null;
        }

        
    }
}
