namespace CALTADEX.UIKit
{
    /// <summary>
    /// Holds a packed 24-bit image: three bytes per pixel, rows of width * 3 bytes with no padding.
    /// </summary>
    public sealed class BitmapRender
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public byte[] rgb_bytes { get; private set; }
        
        public BitmapRender(int w, int h, byte[] data)
        {
            this.width = w;
            this.height = h;
            this.rgb_bytes = data;
        }
    }
}
