/*
 * Stores 2-D pixel grids as one array per row, generic over the pixel type, with binary, 8-bit and
 * 16-bit grey variants. The base class owns the row arrays, the dimensions and the tags, and it
 * offers row access, lazy pixel enumeration, byte copies of a row and raw unchecked access. The
 * integer layer adds bounds-checked reads that fall back to a fixed out-of-range value, and writes
 * that ignore points outside the grid. The sealed classes map pixels to and from doubles, each
 * clamping to its own value range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CALTADEX.ImageKit
{
	public abstract class ImageMemoryX<T> {
		readonly int pixelWidth;
		readonly int pixelHeight;
		readonly int stride;
		readonly int bytesPerPixel;
		/// <summary>
		/// Jagged and indexed [y][x]; rows stay null when the constructor is told not to allocate
		/// them.
		/// </summary>
		T[][] imageBytes;
		internal abstract double GetPixelValueDouble(int x,int y);
		internal abstract void SetPixelValueDouble(double value,int x,int y);
		internal abstract ImageMemoryX<T> Clone();

		protected ImageMemoryX(int width,int height) : this(width,height,true) {
		}
		/// <summary>
		/// Initialized before every constructor body, so each instance starts with its own tag
		/// collection.
		/// </summary>
		readonly ImageTags tags = new ImageTags();
		protected ImageMemoryX(int width,int height,bool allocateAll) {
			// A bool array element is one byte, though Marshal.SizeOf(bool) is 4.
			bytesPerPixel = typeof(T) == typeof(bool) ? sizeof(bool) : Marshal.SizeOf(typeof(T));
			pixelWidth = width;
			pixelHeight = height;
			// Bytes per row, which is the count LineToByteArray and ByteArrayToLine copy; a
			// 640-wide ushort image gives 1280.
			stride = bytesPerPixel * pixelWidth;
			imageBytes = new T[height][];
			if (allocateAll) {
				for (int y = 0; y < imageBytes.Length;y ++) {
					imageBytes[y] = new T[width];
				}
			}
		}

		protected ImageMemoryX(ImageMemoryX<T> sourceImage) {
			pixelWidth = sourceImage.pixelWidth;
			pixelHeight = sourceImage.pixelHeight;
			bytesPerPixel = sourceImage.bytesPerPixel;
			stride = sourceImage.stride;
			imageBytes = new T[sourceImage.Height][];
			for (int y = 0, len = imageBytes.Length; y < len; y++)
				imageBytes[y] = (T[])sourceImage.imageBytes[y].Clone();
		}

		public ImageTags Tags {get 
				{return tags;}
		}

		public T[] ImageRow(int y) {
			return imageBytes[y];
		}

		public T[][] ImageRows { 
			// Returns the live array, so writes through it change the image.
			get { return imageBytes;}
		}

		/// <summary>
		/// Iterate over every pixel.
		/// </summary>
		public IEnumerable<T> Intensities {
			// Lazy: rows are read when enumeration reaches them, in row-major order.
			get {
				for (int r = 0;r < ImageRows.Length;r ++) {
					T[] row = ImageRows[r];
					for (int c=0;c < row.Length;c++) {
						yield return row[c];
					}
				}
			}
		}

		public struct pixel_t<TT> {
			public int x {get;set;}
			public int y {get;set;}
			public TT intensity {get;set;}
		}
		/// <summary>
		/// Iterate over each pixel.
		/// </summary>
		public IEnumerable<pixel_t<T>> Pixels {
			get {
				for (int r = 0;r < ImageRows.Length;r ++) {
					T[] row = ImageRows[r];

					for (int c=0;c < row.Length;c++) {
						yield return new pixel_t<T>() { x = c, y = r, intensity = row[c]};
					}
				}
			}
		}

		/// <summary>
		/// Copies the tags from a source image to this image.
		/// 
		/// The source image type can be different because only the Tags are being copied.
		/// </summary>
		/// <param name="sourceImage">Image that contains the Tags to be copied to this image.</param>
		public void CopyTagsFrom<TSource>(ImageMemoryX<TSource> sourceImage) {
			Tags.AddRange(sourceImage.Tags);
		}

		// buffer.Length must be >= line
		protected void LineToByteArray(int y, byte[] buffer)
		{
			// Buffer.BlockCopy counts bytes, so the length is stride, not Width.
			Buffer.BlockCopy(imageBytes[y],0,buffer,0,stride);		
		}

		protected void ByteArrayToLine(int y, byte[] buffer)
		{
			Buffer.BlockCopy(buffer,0,imageBytes[y],0,stride);		
		}

		internal static void SwapImageBytes(ImageMemoryX<T> first, ImageMemoryX<T> second) {
			// Only the row arrays trade places; width, height, stride and tags stay with each
			// object.
			var im = first.imageBytes;
			first.imageBytes = second.imageBytes;
			second.imageBytes = im;
		}

		/// <summary>
		/// No bounds check: indices outside the grid throw IndexOutOfRangeException.
		/// </summary>
		internal void SetPixelValueUnchecked(T value, int x, int y) {
			imageBytes[y][x] = value;
		}
		public T GetPixelValueUncheckedS(int x,int y) {
			return imageBytes[y][x];
		}

		public void Clear(T value) {
			for (int y= 0;y<imageBytes.Length;y++) {
				T[] row = imageBytes[y];
				for (int x=0;x<row.Length;x++) {
					row[x] = value;
				}
			}
		}

		/// <summary>
		/// [columns]*[color channels]
		/// </summary>
		public int WidthStep {get {return stride;}}
		public int Width {get {return pixelWidth;}}
		public int Height {get { return pixelHeight;}}
		public Size Size {get {return new Size(pixelWidth,pixelHeight);}}

		protected int FindNextRow() {
			int y;
			// Returns the first row index that is still null, or Height when every row is
			// allocated.
			for ( y=0;y<Height && imageBytes[y ] != null;y++) { 
			}
			return y;
		}
	}

	public abstract class ImageMemoryInteger<T> : ImageMemoryX<T> {
		/// <summary>
		/// Returned by reads outside the grid: 0 for ImageMemory and ImageMemory8, false for
		/// ImageMemoryBinary.
		/// </summary>
		readonly T outOfRangePixelValue;
		protected ImageMemoryInteger(int width, int height,T outOfRangePixelValue,bool allocateAll) : base(width,height,allocateAll) {
			this.outOfRangePixelValue = outOfRangePixelValue;
		}

		protected ImageMemoryInteger(int width, int height,T outOfRangePixelValue) : this(width,height,outOfRangePixelValue,true) {
		}

		protected ImageMemoryInteger(ImageMemoryInteger<T> sourceImage) : base(sourceImage) {
			outOfRangePixelValue = sourceImage.OutOfRangePixelValue;
		}

		public T GetPixelValueS(Point point) {
			return GetPixelValueS(point.X,point.Y);
		}

		public T GetPixelValueS(int x,int y) {
			if (y >= 0 && y < Height) {
				var line = ImageRow(y);
				if (x >= 0 && x < line.Length) {
					return line[x];
				}
			}
			return outOfRangePixelValue;
		}

		/// <summary>
		/// Sets the pixel value.
		/// <para>values outside of line are ignored</para> 
		/// </summary>
		public void SetPixelValueXY(T value,int x, int y) {
			if (y >=0 && y < Height) {
				var row = ImageRow(y);
				if ( x >=0 && x < row.Length)
					row[x] = value;
			}
		}
		public void SetPixelValueXY(T value,Point point) {
			SetPixelValueXY(value,point.X,point.Y);
		}

		public void SetPixels(T value, int x, int y,int length) {
			for (var i = 0; i < length; i++)
				SetPixelValueXY(value,x + i,y);
		}

		public T OutOfRangePixelValue { get 
				{return outOfRangePixelValue;}
		}
	}

	public sealed class ImageMemoryBinary : ImageMemoryInteger<bool> {
		public ImageMemoryBinary(int w,int h) : base(w,h,false){
		}

		internal override ImageMemoryX<bool> Clone()
		{
			// Copies pixel by pixel into a fresh image; tags are not copied.
			var ret = new ImageMemoryBinary(Width,Height);
			for (var y = 0; y < Height; y++)
			{
				for (var x = 0; x< Width;x++)
				{
					ret.SetPixelValueXY(GetPixelValueS(x,y),x,y);
				}
			}
			return ret;
		}
		internal override double GetPixelValueDouble(int x,int y) {
			return (GetPixelValueS(x,y) == false) ?  0.0 : 1.0;
		}

		internal override void SetPixelValueDouble(double value, int x, int y)
		{
			// double.Epsilon is the smallest positive double, so only 0.0 and -0.0 give false.
			SetPixelValueXY(Math.Abs(value) < double.Epsilon ? false : true,x,y);
		}
	}
	/// <summary>
	/// The 16-bit grey image. bitDepth (8 for an 8-bit source) sets the top value a pixel can take.
	/// </summary>
	public sealed class ImageMemory : ImageMemoryInteger<ushort> {
		readonly int bitDepth;
		public ImageMemory(int w,int h,int bitDepth = 16) : base(w,h,(ushort)0) {
			this.bitDepth = bitDepth;
		}

		ImageMemory(ImageMemory sourceImage) : base(sourceImage) {
			bitDepth = sourceImage.bitDepth;
			// Unlike the base copy constructor, this one carries the tags over.
			CopyTagsFrom(sourceImage);
		}

		public ushort MaximumPossiblePixelValue {
			// bitDepth 12 gives 4095, 16 gives 65535 and 8 gives 255.
			get {return (ushort)((1 << bitDepth) - 1);}
		}

		internal override ImageMemoryX<ushort> Clone() {
			return new ImageMemory(this);
		}

		internal override double GetPixelValueDouble(int x,int y) {
			return GetPixelValueS(x,y);
		}

		internal override void SetPixelValueDouble(double value, int x, int y) {
			// Rounds and then clamps to 0..MaximumPossiblePixelValue. At bitDepth 12, 5000.4
			// becomes 4095 and -3 becomes 0; Math.Round sends halves to the even neighbour, so 2.5
			// becomes 2.
			SetPixelValueXY((ushort)Math.Max(0,Math.Min(MaximumPossiblePixelValue,Math.Round(value))),x,y);
		}
	}

	/// <summary>
	/// The 8-bit grey image, used as a drawing mask.
	/// </summary>
	public sealed class ImageMemory8 : ImageMemoryInteger<byte> {
		public ImageMemory8(int w,int h) : base(w,h,(byte)0) {
		}

		ImageMemory8(ImageMemory8 sourceImage) : base(sourceImage) {
		}

		internal override ImageMemoryX<byte> Clone() {
			return new ImageMemory8(this);
		}

		internal override double GetPixelValueDouble(int x,int y) {
			return GetPixelValueS(x,y);
		}

		internal override void SetPixelValueDouble(double value, int x, int y) {
			// Uses the same rounding as ImageMemory, clamped to 0..255.
			SetPixelValueXY((byte)Math.Max(0,Math.Min(255,Math.Round(value))),x,y);
		}
	}
}
