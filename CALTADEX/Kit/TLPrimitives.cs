/*
 * Defines integer and double geometry value types for sizes, rectangles, points and lines, plus
 * extension methods on them. Recti stores x, y, width and height and derives its edges from them,
 * with top equal to y and bottom equal to y plus height. The extensions work on those edges and
 * rebuild results through rectWithExtremes. Recti, Pointi and Pointd write semicolon-separated
 * fields with ToString, and their parse methods read them back. Their equality compares every
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALTADEX.Kit
{
    /// <summary>
    /// Functional enchancements for primitive types
    /// </summary>
    public static class TLEXT_Primitives {

        /// <summary>
        /// area of a rectangle
        /// </summary>
        public static int area(this Recti r) => r.width*r.height;

        /// <summary>
        /// scale a rectangle by scaler
        /// </summary>
        public static Recti scale(this Recti r, int s) => new Recti(r.x*s,r.y*s,r.width*s,r.height*s);

        /// <summary>
        /// distance squared between two points
        /// </summary>
        public static double distanceToSq(this Pointi a, Pointi b) => ((a.x-b.x)*(a.x-b.x)) + ((a.y-b.y)*(a.y-b.y));

        /// <summary>
        /// distance between two points
        /// </summary>
        public static double distanceTo(this Pointi a, Pointi b) => Math.Sqrt(distanceToSq(a,b));

        /// <summary>
        /// do two rectangles intersect?
        /// </summary>
        public static bool intersects(this Recti a, Recti b)
        {
            // Edges are inclusive, so rectangles that only touch still count: a (0,0,10,10) and b
            // (10,0,5,5) give b.left 10, which is not greater than a.right 10, so the result is
            // true.
            if (b.left > a.right || b.right < a.left || b.top > a.bottom || b.bottom < a.top)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The overlap takes the larger left and top edges and the smaller right and bottom edges;
        /// (0,0,10,10) with (5,5,10,10) gives edges 5,5,10,10, so Recti(5,5,5,5).
        /// </summary>
        public static Recti intersect(this Recti a, Recti b) =>
            Recti.rectWithExtremes(Math.Max(a.left, b.left), Math.Max(a.top, b.top), Math.Min(a.right, b.right), Math.Min(a.bottom, b.bottom));

        
        /// <summary>
        /// Gives the smallest rectangle covering both: (0,0,4,4) and (2,-1,1,1) give edges
        /// 0,-1,4,4, so Recti(0,-1,4,5).
        /// </summary>
        public static Recti union(this Recti a, Recti b) =>
            Recti.rectWithExtremes(Math.Min(a.left, b.left), Math.Min(a.top, b.top), Math.Max(a.right, b.right), Math.Max(a.bottom, b.bottom));

        /// <summary>
        /// does a rectangle contain the co-ordinate 
        /// </summary>
        public static bool contains(this Recti r, double x, double y) =>
            !(x < r.left || x > r.right || y < r.top || y > r.bottom);

        /// <summary>
        /// does a rectangle contain the co-ordinate 
        /// </summary>
        public static bool contains(this Recti r, Pointi p) => contains(r, p.x, p.y);

        /// <summary>
        /// Uses the same inclusive edge test as the coordinate overload, so a point exactly on the
        /// right or bottom edge counts as inside.
        /// </summary>
        public static bool contains(this Recti r, Pointd p) => contains(r, p.x, p.y);

        
    }

    /// <summary>
    /// An integer size
    /// </summary>
    public struct Sizei
    {
        public static readonly Sizei zero = new Sizei(0, 0);
        public int width;
        public int height;
        public Sizei(int w, int h) { width = w; height = h; }
    }

    /// <summary>
    /// An integer rectangle
    /// </summary>
    public struct Recti
    {
        public static readonly Recti zero = new Recti(0, 0, 0, 0);
        public int x;
        public int y;
        public int width;
        public int height;
        public Recti(int x, int y, int w, int h) { this.x = x; this.y = y; this.width = w; this.height = h; }
        public Recti(Sizei s) { x = y = 0; this.width = s.width; this.height = s.height; }
        /// <summary>
        /// px, py, pw and ph are aliases that read and write the same fields as x, y, width and
        /// height.
        /// </summary>
        public int px { get => this.x; set => this.x = value; }
        public int py { get => this.y; set => this.y = value; }
        public int pw { get => this.width; set => this.width = value; }
        public int ph { get => this.height; set => this.height = value; }
        /// <summary>
        /// Setting left moves x but keeps width, so right moves too: with x 2 and width 5, setting
        /// left to 4 makes right 9.
        /// </summary>
        public int left { get => this.x; set => this.x = value; }
        /// <summary>
        /// Setting right changes only width and keeps the left edge: with x 2 and width 5, right is
        /// 7, and setting it to 10 makes width 8. Set left before right, because setting left
        /// afterwards shifts the right edge again.
        /// </summary>
        public int right { get => this.x + this.width; set => this.width = value - this.x; }
        public int top { get => this.y; set => this.y = value; }
        /// <summary>
        /// As with right, setting bottom changes only height and keeps top where it is.
        /// </summary>
        public int bottom { get => this.y + this.height; set => this.height = value - this.y; }
        public Sizei size => new Sizei(this.width, this.height);
        public Pointi topleft => new Pointi(this.x, this.y);
        public Pointi topRight => new Pointi(this.x + this.width, this.y);
        public Pointi bottomleft => new Pointi(this.x, this.y + this.height);
        public Pointi bottomRight => new Pointi(this.x + this.width, this.y + this.height);
        /// <summary>
        /// Integer division rounds the half sizes down: width 5 at x 0 gives a centre x of 2.
        /// </summary>
        public Pointi centroid => new Pointi(this.x + this.width / 2, this.y + this.height / 2);

        /// <summary>
        /// Writes x;y;width;height, the format that tryParse reads back.
        /// </summary>
        public override string ToString() => string.Format("{0};{1};{2};{3}", x, y, width, height);

        /// <summary>
        /// parse a string like x;y;w;h
        /// </summary>
        public static bool tryParse(string s, out Recti r)
        {
            // Needs exactly four semicolon-separated tokens, and each must pass int.TryParse,
            // which uses the current culture and allows surrounding whitespace, so "1; 2; 3; 4"
            // parses. Any failure sets r to zero and returns false. A null s throws on Split.
            var tokens = s.Split(';');
            if (tokens.Length != 4)
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[0], out var _x))
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[1], out var _y))
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[2], out var _w))
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[3], out var _h))
            {
                r = zero;
                return false;
            }
            r = new Recti(_x, _y, _w, _h);
            return true;
        }

        public static Recti parse(string s)
        {
            // The success flag is dropped, so text that fails to parse gives Recti.zero, the same
            // result as "0;0;0;0".
            tryParse(s, out var r);
            return r;
        }

        /// <summary>
        /// Grows each side by dx and dy, so the size grows by twice each amount:
        /// (10,10,4,4).inflate(1,2) gives (9,8,6,8). Negative values shrink the rectangle.
        /// </summary>
        public Recti inflate(int dx, int dy) => new Recti(this.x - dx, this.y - dy, width + dx * 2, height + dy * 2);

        /// <summary>
        /// Converts edges to position and size: edges 2,3,7,9 give Recti(2,3,5,6).
        /// </summary>
        public static Recti rectWithExtremes(int left, int top, int right, int bottom) => new Recti() { x = left, y = top, width = right - left, height = bottom - top };

        public static Recti rectAtPoint(int x, int y, int w, int h, Recti? withinBounds = null)
        {
            // Centres the rectangle on (x, y) using halves rounded down, so an odd width puts the
            // extra unit on the right: w 5 at x 10 spans 8 to 13.
            var hx = w / 2;
            var hy = h / 2;
            var r = new Recti(x - hx, y - hy, w, h);
            // With bounds, the result is clipped to them: rectAtPoint(10,10,6,4) is (7,8,6,4), and
            // within (0,0,9,9) its edges become 7,8,9,9, giving (7,8,2,1).
            if (withinBounds.HasValue)
            {
                var ww = withinBounds.Value;
                return Recti.rectWithExtremes(
                    Math.Max(r.left, ww.left),
                    Math.Max(r.top, ww.top),
                    Math.Min(r.right, ww.right),
                    Math.Min(r.bottom, ww.bottom));
            }
            return r;
        }

        public override bool Equals(object obj)
        {
            // Compares all four fields; the == and != operators below go through this method, so
            // they test field-by-field equality.
            var p = (Recti)obj;
            return x == p.x && y == p.y && width == p.width && height == p.height;
        }
        /// <summary>
        /// The XOR of the fields keeps equal rectangles on equal hashes, but different rectangles
        /// can share a hash, such as (1,2,0,0) and (2,1,0,0).
        /// </summary>
        public override int GetHashCode() => x ^ y ^ width ^ height;

        public static bool operator ==(Recti a, Recti b) => a.Equals(b);
        public static bool operator !=(Recti a, Recti b) => !a.Equals(b);

        public static Recti union(System.Collections.Generic.IEnumerable<Recti> rects)
        {
            // Starts each bound at the opposite extreme so the first rectangle sets every bound.
            // The hit flag detects an empty sequence, which returns Recti.zero.
            var minx = Int32.MaxValue;
            var maxx = Int32.MinValue;
            var miny = Int32.MaxValue;
            var maxy = Int32.MinValue;
            var hit = false;
            foreach (var el in rects)
            {
                hit = true;
                minx = Math.Min(minx, el.left);
                miny = Math.Min(miny, el.top);
                maxx = Math.Max(maxx, el.right);
                maxy = Math.Max(maxy, el.bottom);
            }
            if (!hit)
                return Recti.zero;
            return Recti.rectWithExtremes(minx, miny, maxx, maxy);
        }
    }

    /// <summary>
    /// An int-positioned point
    /// </summary>
    public struct Pointi
    {
        public static readonly Pointi zero = new Pointi(0, 0);

        public int x;
        public int y;
        public Pointi(int x, int y) { this.x = x; this.y = y; }
        /// <summary>
        /// Writes x;y, the format that TryParse reads back.
        /// </summary>
        public override string ToString() => string.Format("{0};{1}", x, y);


        /// <summary>
        /// parse a string like x;y
        /// </summary>
        public static bool TryParse(string s, out Pointi r)
        {
            // Follows the same token rules as Recti.tryParse but with two tokens; any failure sets
            // r to zero.
            var tokens = s.Split(';');
            if (tokens.Length != 2)
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[0], out var _x))
            {
                r = zero;
                return false;
            }
            if (!int.TryParse(tokens[1], out var _y))
            {
                r = zero;
                return false;
            }
            r = new Pointi(_x, _y);
            return true;
        }

        public static Pointi Parse(string s)
        {
            // Text that fails to parse gives Pointi.zero, the same result as "0;0".
            TryParse(s, out var r);
            return r;
        }

        /// <summary>
        /// X can be set but Y is read-only; the y field itself stays writable.
        /// </summary>
        public int X { get => x; set => x = value; }
        public int Y { get => y; }

        public override bool Equals(object obj)
        {
            var p = (Pointi)obj;
            return x == p.x && y == p.y;
        }
        /// <summary>
        /// This XOR hash gives equal points equal hashes, and swapped coordinates such as (1,2) and
        /// (2,1) collide.
        /// </summary>
        public override int GetHashCode() => x ^ y;

        public static bool operator ==(Pointi a, Pointi b) => a.Equals(b);
        public static bool operator !=(Pointi a, Pointi b) => !a.Equals(b);
        /// <summary>
        /// Returns a new point offset by dx and dy and leaves this one unchanged.
        /// </summary>
        public Pointi add(int dx, int dy) => new Pointi() { x = x + dx, y = y + dy };

        public Pointi scale(int scale) => new Pointi(x * scale, y * scale);
        /// <summary>
        /// Math.Round rounds halves to even by default: (3,5).scale(0.5) gives 1.5 and 2.5, which
        /// both round to 2, so the result is (2,2).
        /// </summary>
        public Pointi scale(double scale) => new Pointi((int)Math.Round(x * scale), (int)Math.Round(y * scale));
    }

    /// <summary>
    /// a double-positioned point
    /// </summary>
    public struct Pointd
    {
        public static readonly Pointd zero = new Pointd(0, 0);

        public double x;
        public double y;
        public Pointd(double x, double y) { this.x = x; this.y = y; }
        /// <summary>
        /// Formats with the current culture, which double.TryParse also uses, so the text reads
        /// back under the same culture.
        /// </summary>
        public override string ToString() => string.Format("{0};{1}", x, y);


        /// <summary>
        /// parse a string like x;y
        /// </summary>
        public static bool TryParse(string s, out Pointd r)
        {
            // Follows the same token rules as Pointi.TryParse, but each part goes through
            // double.TryParse.
            var tokens = s.Split(';');
            if (tokens.Length != 2)
            {
                r = zero;
                return false;
            }
            if (!double.TryParse(tokens[0], out var _x))
            {
                r = zero;
                return false;
            }
            if (!double.TryParse(tokens[1], out var _y))
            {
                r = zero;
                return false;
            }
            r = new Pointd(_x, _y);
            return true;
        }

        public static Pointd Parse(string s)
        {
            // Text that fails to parse gives Pointd.zero.
            TryParse(s, out var r);
            return r;
        }

        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }

        public override bool Equals(object obj)
        {
            var p = (Pointd)obj;
            // Compares both coordinates exactly with no tolerance, so a point at 0.1 + 0.2 does
            // not equal one at 0.3.
            return x == p.x && y == p.y;
        }
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();

        public static bool operator ==(Pointd a, Pointd b) => a.Equals(b);
        public static bool operator !=(Pointd a, Pointd b) => !a.Equals(b);
    }

    /// <summary>
    /// An int-positioned line
    /// </summary>
    public struct Linei
    {
        /// <summary>
        /// One end of the line
        /// </summary>
        public Pointi a;
        /// <summary>
        /// Second end of the line
        /// </summary>
        public Pointi b;
        /// <summary>
        /// Stores the two endpoints as given, with no ordering between a and b.
        /// </summary>
        public Linei(Pointi a, Pointi b) { this.a = a; this.b = b; }
    }


}
