// Stand-in for the Siberix report library's Siberix.Graphics namespace: fonts, brushes, pens and
// images as Reporting.exe uses them. Not the vendor's code; see README.
using System;

namespace Siberix.Graphics
{
    [Flags]
    public enum FontStyle { Regular = 0, Bold = 1, Underline = 4 }

    public class Font
    {
        public Font(string name, float size, FontStyle style = FontStyle.Regular)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; private set; }
        public float Size { get; private set; }
        public FontStyle Style { get; private set; }
    }

    public static class Fonts
    {
        public static readonly Font Arial = new Font("Arial", 9);
    }

    public class Brush
    {
        public Brush(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
    }

    public static class Brushes
    {
        public static readonly Brush Black = new Brush(0, 0, 0);
        public static readonly Brush White = new Brush(255, 255, 255);
        public static readonly Brush SaddleBrown = new Brush(139, 69, 19);
        public static readonly Brush Gainsboro = new Brush(220, 220, 220);
    }

    public class Pen
    {
        public Pen(Brush brush, double width = 0.5)
        {
            Brush = brush;
            Width = width;
        }

        public Brush Brush { get; private set; }
        public double Width { get; private set; }
    }

    public static class Pens
    {
        public static readonly Pen Black = new Pen(Brushes.Black);
        public static readonly Pen White = new Pen(Brushes.White);
    }

    /// <summary>
    /// An image file; Width and Height are in points, the pixels taken at 96 dpi.
    /// </summary>
    public class Image
    {
        public Image(string fileName)
        {
            FileName = fileName;
            var info = SixLabors.ImageSharp.Image.Identify(fileName);
            if (info == null)
                throw new System.IO.InvalidDataException("Not an image: " + fileName);
            Width = info.Width * 0.75;
            Height = info.Height * 0.75;
        }

        public string FileName { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }
}
