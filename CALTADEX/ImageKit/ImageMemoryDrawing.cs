/*
 * Rasterizes onto ImageMemory images with a scanline flood fill, an ellipse span generator, a line
 * plotter and a clipped rectangular copy. The flood fill keeps a stack of FillSegment spans, each
 * a row plus the direction it was reached from. It pops one span, extends the filled runs left and
 * right, and pushes the neighbouring spans until the stack is empty. FillEllipse sets no pixels
 * itself; it hands each horizontal span to a DrawRow callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CALTADEX.ImageKit {
	public static class ImageMemoryDrawing {
		public static Rectangle FillWithin(ImageMemoryInteger<byte> image, int x, int y, byte setTo,Rectangle limits) {
			int hh = image.Height;
			int ww = image.Width;
			int top,left,bottom,right;

			// An empty rectangle means the whole image; otherwise Right and Bottom are exclusive
			// limits.
			if (limits.IsEmpty) {
				top = left = 0;
				bottom = hh;
				right = ww;
			} else {
				top = limits.Top;
				left = limits.Left;
				bottom = limits.Bottom;
				right = limits.Right;
			}

			int boundsLeftExtreme = x;
			int boundsRightExtreme = x;
			int boundsTopExtreme = y;
			int boundsBottomExtreme = y;

			int skipto = 0;

			FillSegments segments = new FillSegments(top,bottom);
			// Push stores y+deltaY, so these seed the row below (going down) and the seed row
			// itself (going up).
			segments.Push(y,x,x,1);
			segments.Push(y+1,x,x,-1);
			int pixelSampleValue = image.GetPixelValueS(x,y);
			// When the seed already holds setTo there is nothing to change, so this returns a
			// zero-size rectangle at the seed.
			if (pixelSampleValue == setTo)
				return Rectangle.FromLTRB(boundsLeftExtreme,boundsTopExtreme,boundsRightExtreme,boundsBottomExtreme);

			while (!segments.IsEmpty) {
				var nextSegment = segments.Pop();
				y = nextSegment.Y;

				if (y < boundsTopExtreme && y >=top)
					boundsTopExtreme = y;

				if (y > boundsBottomExtreme && y <bottom)
					boundsBottomExtreme = y;

				var changeNumber = 0;
				if (nextSegment.Left > boundsRightExtreme)
					boundsRightExtreme = nextSegment.Left;
				if (nextSegment.Left < boundsLeftExtreme)
					boundsLeftExtreme =nextSegment.Left;

				x = nextSegment.Left;
				// Fills leftwards from the span's left end; x stops at the first pixel that does
				// not match, or one past the left limit.
				while (x >=left && image.GetPixelValueS(x,y)==pixelSampleValue) { 
					image.SetPixelValueXY(setTo,x,y);
					changeNumber ++;
					x--;
				}
				if (changeNumber > 0 && x < boundsLeftExtreme)
					boundsLeftExtreme = x;

				bool skip = false;
				// Nothing was filled because the left end did not match, so the rightward pass
				// starts by searching for the next matching pixel.
				if (x >= nextSegment.Left) {
					skip = true;
				} else {
					skipto = x + 1;
					if (skipto < nextSegment.Left)
						segments.Push(y,skipto,nextSegment.Left-1,-nextSegment.DeltaY);
					x=nextSegment.Left+1;
				}
				do {
					if (!skip) {
						changeNumber = 0;
						while ( x <right &&  image.GetPixelValueS(x,y)==pixelSampleValue) { 
							image.SetPixelValueXY(setTo,x,y);
							changeNumber++;
							x++;
						}
						if (changeNumber > 0) {
							if (y < boundsTopExtreme && y>=0)
								boundsTopExtreme = y;
							if (y > boundsBottomExtreme && y<hh)
								boundsBottomExtreme = y;
							if (x > boundsRightExtreme && x<ww)
								boundsRightExtreme = x;
							if (x < boundsLeftExtreme && x>0)
								boundsLeftExtreme = x;
						}
						// The child span continues in the same direction, and any part past the
						// parent's right end also goes back the other way.
						segments.Push(y,skipto,x - 1,nextSegment.DeltaY);
						if (x > nextSegment.Right + 1)
							segments.Push(y,nextSegment.Right+1,x-1,-nextSegment.DeltaY);
					}

					x+=1;
					while (x <= nextSegment.Right && image.GetPixelValueS(x,y)!=pixelSampleValue) x++;
					skipto = x;
					skip = false;
				} while (x <= nextSegment.Right);

			}
			return Rectangle.FromLTRB(boundsLeftExtreme,boundsTopExtreme,boundsRightExtreme,boundsBottomExtreme);
		}

		public class FillSegment {
			public int Y {get; private set;}
			public int Left {get; private set;}
			public int Right {get; private set;}
			public int DeltaY {get; private set;}
			public FillSegment(int y, int left, int right, int deltaY) {
			Y = y;
			Left = left;
			Right = right;
			DeltaY = deltaY;
			}
		}

		public class FillSegments
		{
			readonly int top,bottom; 
			readonly Stack<FillSegment> stack = new Stack<FillSegment>();

			public FillSegments(int top, int bottom) {
				this.top = top;
				this.bottom = bottom;
			}

			public void Push(int y, int left, int right, int deltaY) {
				// Spans whose row lies outside top..bottom-1 are dropped here, so every popped row
				// is in range.
				var fs = new FillSegment(y + deltaY, left, right,deltaY);
				if (fs.Y >= top && fs.Y < bottom)
					stack.Push(fs);
			}

			public FillSegment Pop() { return stack.Pop(); }

				public bool IsEmpty { get { return stack.Count == 0; } }
			}

		public delegate void DrawRow(int x,int y,int pixelCount);
		public static void FillEllipse(Rectangle bounds,DrawRow drawRow) {
			int centerx = (bounds.Left + bounds.Right)/2;
			int centery = (bounds.Top + bounds.Bottom)/2;

			int a = centerx - bounds.Left;
			int b = centery - bounds.Top;

			// Starts at the top of the ellipse. horizontalLineLength is kept at 2x+1, the span
			// centred on centerx.
			int x=0,y=b;

			double asq = (double)a *(double)a;
			double bsq = (double)b *(double)b;

			// These are the thresholds of an incremental error-term test: each step moves right,
			// down or diagonally, and dx and dy update d.
			double stop1=-(asq/4 +(a%2) +bsq),stop2=-(bsq/4+(b%2)+asq),stop3=-(bsq/4+(b%2));
			double d = -asq*y, dx=2*bsq*x, dy = -2*asq*y,incx=2.0 * bsq,incy=2.0 * asq;
			int horizontalLineLength = 1;

			while (y >=0 && x <= a ){
				if ((d+bsq*x <= stop1) || (d+asq*y<=stop3)) {
					x++;
					dx+=incx;
					d+=dx;
					horizontalLineLength+=2;
				} else if (d-asq*y>stop2) {
					// Draws the current span in the top half and mirrors it below; the centre row,
					// y 0, is drawn once.
					drawRow(centerx-x,centery-y,horizontalLineLength);
					if (y!=0) drawRow(centerx-x,centery+y,horizontalLineLength);
					y--;
					dy+=incy;
					d+=dy;
				} else {
					drawRow(centerx-x,centery-y,horizontalLineLength);
					if (y!=0) drawRow(centerx-x,centery+y,horizontalLineLength);
					x++;
					dx+=incx;
					d+=dx;
					y--;
					dy+=incy;
					d+=dy;
					horizontalLineLength+=2;
				}
			}
			// With b 0, d and dx stay 0, so the loop only widens x past a, and this single call
			// draws the full centre row.
			if (b==0)
				drawRow(centerx-a,centery,2*a+1);
		}

		public static void Fill(ImageMemory8 image, int x, int y, byte setTo) {
			 FillWithin(image, x, y, setTo, Rectangle.Empty);
		}

		public static void DrawLine(ImageMemory8 image, int x1, int y1, int x2, int y2, byte color) {
			var xd = x2 - x1;
			var yd = y2 - y1;
			if (xd==0 && yd == 0) {
				image.SetPixelValueXY(color,x1,y1); 
				return;
			}
			int len;
			if (Math.Abs(xd) >= Math.Abs(yd))
				len=Math.Abs(xd);
			else
				len=Math.Abs(yd);
			
			int dx = 0;
			if (xd != 0)
				dx = xd /Math.Abs(xd);
			int dy = 0;
			if (yd != 0)
				dy = yd /Math.Abs(yd);

			var currentPoint = new Point(x1,y1);
			if (Math.Abs(xd) >= Math.Abs(yd)) {
				var d = Math.Abs((double)yd/(double)xd);
				var run = 0.0;
				// Steps along the longer axis and moves the other one when the accumulated
				// fraction passes 0.5. From (0,0) to (4,2) it sets (1,0), (2,1), (3,1) and (4,2);
				// the start pixel is set only when both ends coincide.
				for (var i = 0; i < len; i++) {
					currentPoint.X += dx;
					run += d;
					if (run > 0.5) {
						currentPoint.Y += dy;
						run -=1;
					}
					image.SetPixelValueXY(color,currentPoint.X,currentPoint.Y);
				}
			} else {
				var d = Math.Abs((double)xd/(double)yd);
				var rise = 0.0;
				for (var i = 0; i < len; i++) {
					currentPoint.Y += dy;
					rise += d;
					if (rise > 0.5) {
						currentPoint.X += dx;
						rise -=1;
					}
					image.SetPixelValueXY(color,currentPoint.X,currentPoint.Y);
				}
			}
		}

		/// <param name="offsetx">where to draw decal on canvas</param>
		/// <param name="offsety">where to draw decal on canvas</param>
		public static void Blit(ImageMemory canvas,ImageMemory decal,int offsetx,int offsety) {
			int startx = 0,starty = 0;
			if (offsetx <0) {
				startx = - offsetx;
				if (startx > decal.Width) {return;}
			}
			if (offsety  <0) {
				starty = - offsety;
				if (starty > decal.Height) {return;}
			}
			// Clips the right and bottom edges: offsetx -3, decal width 10 and canvas width 8 give
			// startx 3, maxX 10 and canvas columns 0..6. The access below is unchecked, so this
			// clipping must keep indices inside both grids.
			var maxX = Math.Min(decal.Width,canvas.Width -offsetx);
			var maxY = Math.Min(decal.Height,canvas.Height -offsety);
			for (int copyy = starty;copyy < maxY;copyy++) {
				for (int copyx = startx;copyx < maxX;copyx++) {
					canvas.SetPixelValueUnchecked(decal.GetPixelValueUncheckedS(copyx,copyy),copyx + offsetx,copyy + offsety);
				}
			}
		}
	}
}
