// Stand-in for the Siberix report library's Siberix.Report namespaces, written from what
// Reporting.exe calls: a report of A4 sections holding text, grids, images, gaps and page breaks,
// with a repeating page header, page numbers and stationery (the watermark). Publish lays the
// report out and writes the PDF through MigraDocCore. Not the vendor's code; see README.
// MigraDoc cannot turn text by any angle, so stationery text is written level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using Siberix.Report.Grid;
using Siberix.Report.Section;
using Siberix.Report.Text;
using SixLabors.ImageSharp.PixelFormats;
using Brush = Siberix.Graphics.Brush;
using Pen = Siberix.Graphics.Pen;
using Style = Siberix.Report.Text.Style;

namespace Siberix.Report
{
    public enum FileFormat { Pdf }

    /// <summary>Horizontal (Left, Center) or vertical (Top, Middle, Bottom) placement.</summary>
    public enum Alignment { Left, Top, Center, Middle, Bottom }

    public enum TextAlignment { Left, Center, Right }

    public enum PageNumberAlignment { Right }

    /// <summary>A page size in points.</summary>
    public struct PageSize
    {
        public PageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    public static class PageSizes
    {
        public static readonly PageSize A4 = new PageSize(595.28, 841.89);
    }

    /// <summary>Space on each side, in points.</summary>
    public class Spacings
    {
        public double Left, Right, Top, Bottom;

        public double All { set { Left = Right = Top = Bottom = value; } }
    }

    public class Alignments
    {
        public Alignment Horizontal = Alignment.Left;
        public Alignment Vertical = Alignment.Top;
    }

    public class Background
    {
        public Brush Brush;
    }

    public class Borders
    {
        public Borders(Pen all) : this(all, all)
        {
        }

        /// <summary>Lines at the left and right of each cell, and at its top and bottom.</summary>
        public Borders(Pen leftRight, Pen topBottom)
        {
            LeftRight = leftRight;
            TopBottom = topBottom;
        }

        public Pen LeftRight { get; private set; }
        public Pen TopBottom { get; private set; }
    }

    public abstract class Width
    {
        internal abstract double Points(double available);
    }

    public class FixedWidth : Width
    {
        readonly double points;
        public FixedWidth(double points) { this.points = points; }
        internal override double Points(double available) { return points; }
    }

    /// <summary>A share, in percent, of the width between the page spacings.</summary>
    public class RelativeWidth : Width
    {
        readonly double percent;
        public RelativeWidth(double percent) { this.percent = percent; }
        internal override double Points(double available) { return available * percent / 100; }
    }

    public abstract class Height
    {
        internal abstract double Points { get; }
    }

    public class FixedHeight : Height
    {
        readonly double points;
        public FixedHeight(double points) { this.points = points; }
        internal override double Points { get { return points; } }
    }

    public class ReportInfo
    {
        public string Title, Author, Copyright;
    }

    /// <summary>
    /// The page number line. Template is text in which {0} stands for the page number and {1} for
    /// the number of pages.
    /// </summary>
    public class PageNumbering
    {
        public Style Style;
        public string Template = "{0}";
        public bool Continue = true;
        public bool SkipFirst;
        public PageNumberAlignment Alignment = PageNumberAlignment.Right;
        public double OffsetX;
    }

    public interface IGroup
    {
        Alignments Alignment { get; }
        void AddImage(Siberix.Graphics.Image image);
    }

    public class Report
    {
        readonly List<ReportSection> sections = new List<ReportSection>();

        static Report()
        {
            ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<Rgba32>();
            GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        public ReportInfo Info { get; } = new ReportInfo();

        public ISection AddSection()
        {
            var s = new ReportSection();
            sections.Add(s);
            return s;
        }

        public void Publish(string fileName, FileFormat format)
        {
            var doc = new Document();
            doc.Info.Title = Info.Title ?? "";
            doc.Info.Author = Info.Author ?? "";
            doc.Info.Comment = Info.Copyright ?? "";
            foreach (var s in sections)
                s.Render(doc);
            var renderer = new PdfDocumentRenderer(true) { Document = doc };
            renderer.RenderDocument();
            renderer.Save(fileName);
        }
    }

    /// <summary>Every font is drawn with DejaVu Sans (Debian's fonts-dejavu-core).</summary>
    class DejaVuFontResolver : IFontResolver
    {
        const string Folder = "/usr/share/fonts/truetype/dejavu";

        public string DefaultFontName { get { return "DejaVuSans"; } }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
        }
    }

    static class Draw
    {
        internal static Color Colour(Brush b)
        {
            return new Color(b.R, b.G, b.B);
        }

        internal static void Apply(Style style, Font font)
        {
            if (style == null)
                return;
            font.Name = style.Font.Name;
            font.Size = style.Font.Size;
            font.Bold = (style.Font.Style & Siberix.Graphics.FontStyle.Bold) != 0;
            font.Underline = (style.Font.Style & Siberix.Graphics.FontStyle.Underline) != 0 ? Underline.Single : Underline.None;
            font.Color = Colour(style.Brush);
        }

        internal static Image AddImage(Paragraph p, Siberix.Graphics.Image image, double maxWidth)
        {
            var img = p.AddImage(ImageSource.FromFile(image.FileName));
            img.LockAspectRatio = true;
            img.Width = Unit.FromPoint(Math.Min(image.Width, maxWidth));
            return img;
        }

        internal static void Border(Border border, Pen pen)
        {
            border.Color = Colour(pen.Brush);
            border.Width = Unit.FromPoint(pen.Width);
        }
    }

    /// <summary>Something laid out in the body of a section, in order.</summary>
    interface IBlock
    {
        void Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth);
    }

    class ReportSection : ISection
    {
        readonly List<IBlock> blocks = new List<IBlock>();
        readonly List<PageHeader> headers = new List<PageHeader>();
        readonly List<Stationery> stationeries = new List<Stationery>();

        public PageSize PageSize { get; set; } = PageSizes.A4;
        public Spacings PageSpacings { get; } = new Spacings();
        public PageNumbering PageNumbering { get; set; }

        double ContentWidth { get { return PageSize.Width - PageSpacings.Left - PageSpacings.Right; } }

        T Add<T>(T block) where T : IBlock
        {
            blocks.Add(block);
            return block;
        }

        public IStationery AddStationery() { var s = new Stationery(); stationeries.Add(s); return s; }
        public IHeader AddHeader() { var h = new PageHeader(); headers.Add(h); return h; }
        public Gap AddGap() { return Add(new Gap()); }
        public IText AddText() { return Add(new TextBlock()); }
        public IGrid AddGrid() { return Add(new GridBlock()); }
        public IGroup AddGroup() { return Add(new GroupBlock()); }
        public void AddImage(Siberix.Graphics.Image image) { Add(new GroupBlock()).AddImage(image); }
        public void AddPageBreak() { Add(new PageBreak()); }

        internal void Render(Document doc)
        {
            var s = doc.AddSection();
            var setup = s.PageSetup;
            setup.PageWidth = Unit.FromPoint(PageSize.Width);
            setup.PageHeight = Unit.FromPoint(PageSize.Height);
            setup.LeftMargin = Unit.FromPoint(PageSpacings.Left);
            setup.RightMargin = Unit.FromPoint(PageSpacings.Right);
            setup.TopMargin = Unit.FromPoint(PageSpacings.Top + headers.Sum(h => h.Height));
            setup.BottomMargin = Unit.FromPoint(PageSpacings.Bottom + 15);
            setup.HeaderDistance = Unit.FromPoint(PageSpacings.Top);
            setup.FooterDistance = Unit.FromPoint(PageSpacings.Bottom);

            // What repeats is drawn on every page; the rest on the first page only.
            var firstPageOnly = headers.Any(h => !h.Repeat) || stationeries.Any(t => !t.Repeat);
            setup.DifferentFirstPageHeaderFooter = firstPageOnly;
            var y = PageSpacings.Top;
            foreach (var h in headers)
            {
                h.Render(s.Headers.FirstPage, y, ContentWidth);
                if (h.Repeat)
                    h.Render(s.Headers.Primary, y, ContentWidth);
                y += h.Height;
            }
            foreach (var t in stationeries)
            {
                t.Render(s.Headers.FirstPage, PageSize, PageSpacings.Left);
                if (t.Repeat)
                    t.Render(s.Headers.Primary, PageSize, PageSpacings.Left);
            }
            if (PageNumbering != null)
            {
                RenderPageNumbers(s.Footers.Primary);
                if (!PageNumbering.SkipFirst)
                    RenderPageNumbers(s.Footers.FirstPage);
            }
            foreach (var b in blocks)
                b.Render(s, ContentWidth);
        }

        void RenderPageNumbers(HeaderFooter footer)
        {
            var p = footer.AddParagraph();
            Draw.Apply(PageNumbering.Style, p.Format.Font);
            p.Format.Alignment = ParagraphAlignment.Right;
            p.Format.RightIndent = Unit.FromPoint(-PageNumbering.OffsetX);
            var parts = PageNumbering.Template.Split(new[] { "{0}" }, StringSplitOptions.None);
            for (var i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    p.AddPageField();
                var rest = parts[i].Split(new[] { "{1}" }, StringSplitOptions.None);
                for (var j = 0; j < rest.Length; j++)
                {
                    if (j > 0)
                        p.AddNumPagesField();
                    p.AddText(rest[j]);
                }
            }
        }
    }

    /// <summary>
    /// Text placed at a point rather than in the flow of the page: left from the left page spacing
    /// (MigraDoc places shapes across the page only from the margin), top from the top of the page.
    /// </summary>
    class PlacedText
    {
        internal double X, Y;
        internal TextBlock Text = new TextBlock();

        internal void Render(HeaderFooter area, double left, double top, double width)
        {
            var frame = area.AddTextFrame();
            frame.RelativeHorizontal = RelativeHorizontal.Margin;
            frame.RelativeVertical = RelativeVertical.Page;
            frame.Left = Unit.FromPoint(left);
            frame.Top = Unit.FromPoint(top);
            frame.Width = Unit.FromPoint(width);
            frame.WrapFormat.Style = WrapStyle.Through;
            Text.Fill(frame.AddParagraph());
        }
    }

    class PageHeader : IHeader
    {
        readonly List<Tuple<Siberix.Graphics.Image, double, double>> images = new List<Tuple<Siberix.Graphics.Image, double, double>>();
        readonly List<PlacedText> texts = new List<PlacedText>();

        public double Height { get; set; }
        public bool Repeat { get; set; }

        public void AddImage(Siberix.Graphics.Image image, double x, double y)
        {
            images.Add(Tuple.Create(image, x, y));
        }

        public IText AddText(double x, double y)
        {
            var t = new PlacedText { X = x, Y = y };
            texts.Add(t);
            return t.Text;
        }

        internal void Render(HeaderFooter area, double top, double width)
        {
            foreach (var i in images)
            {
                var img = area.AddImage(ImageSource.FromFile(i.Item1.FileName));
                img.LockAspectRatio = true;
                img.Width = Unit.FromPoint(i.Item1.Width);
                img.RelativeHorizontal = RelativeHorizontal.Margin;
                img.RelativeVertical = RelativeVertical.Page;
                img.Left = Unit.FromPoint(i.Item2);
                img.Top = Unit.FromPoint(top + i.Item3);
                img.WrapFormat.Style = WrapStyle.Through;
            }
            foreach (var t in texts)
                t.Render(area, t.X, top + t.Y, width - t.X);
        }
    }

    /// <summary>Text drawn on every page behind the content, at x, y from the bottom left of the page.</summary>
    class Stationery : IStationery
    {
        readonly List<PlacedText> texts = new List<PlacedText>();

        public bool Repeat { get; set; }

        /// <summary>
        /// The angle argument is not used in this stub, so the text stays level, whereas the
        /// Siberix library turns stationery text by that angle.
        /// </summary>
        public IText AddText(double x, double y, double angle)
        {
            var t = new PlacedText { X = x, Y = y };
            texts.Add(t);
            return t.Text;
        }

        internal void Render(HeaderFooter area, PageSize page, double spacingLeft)
        {
            foreach (var t in texts)
                t.Render(area, t.X - spacingLeft, page.Height - t.Y, page.Width - t.X);
        }
    }

    public class Gap : IBlock
    {
        public Height Height = new FixedHeight(10);

        void IBlock.Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth)
        {
            var p = section.AddParagraph();
            p.Format.LineSpacingRule = LineSpacingRule.Exactly;
            p.Format.LineSpacing = Unit.FromPoint(Height.Points);
        }
    }

    class PageBreak : IBlock
    {
        public void Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth)
        {
            section.AddPageBreak();
        }
    }

    class GroupBlock : IGroup, IBlock
    {
        readonly List<Siberix.Graphics.Image> images = new List<Siberix.Graphics.Image>();

        public Alignments Alignment { get; } = new Alignments();

        public void AddImage(Siberix.Graphics.Image image)
        {
            images.Add(image);
        }

        public void Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth)
        {
            var p = section.AddParagraph();
            p.Format.Alignment = Alignment.Horizontal == global::Siberix.Report.Alignment.Center ? ParagraphAlignment.Center : ParagraphAlignment.Left;
            foreach (var i in images)
                global::Siberix.Report.Draw.AddImage(p, i, contentWidth);
        }
    }
}

namespace Siberix.Report.Section
{
    public interface ISection
    {
        PageSize PageSize { get; set; }
        Spacings PageSpacings { get; }
        PageNumbering PageNumbering { get; set; }
        IStationery AddStationery();
        IHeader AddHeader();
        Gap AddGap();
        IText AddText();
        IGrid AddGrid();
        IGroup AddGroup();
        void AddImage(Siberix.Graphics.Image image);
        void AddPageBreak();
    }

    public interface IStationery
    {
        bool Repeat { get; set; }
        IText AddText(double x, double y, double angle);
    }

    public interface IHeader
    {
        double Height { get; set; }
        bool Repeat { get; set; }
        void AddImage(Siberix.Graphics.Image image, double x, double y);
        IText AddText(double x, double y);
    }
}

namespace Siberix.Report.Text
{
    public class Style
    {
        public Style(Siberix.Graphics.Font font, Brush brush)
        {
            Font = font;
            Brush = brush;
        }

        public Siberix.Graphics.Font Font { get; private set; }
        public Brush Brush { get; private set; }
    }

    public interface IText
    {
        Style Style { get; set; }
        TextAlignment Alignment { get; set; }
        void AddContent(string content);
    }

    class TextBlock : IText, IBlock
    {
        readonly List<string> content = new List<string>();

        public Style Style { get; set; }
        public TextAlignment Alignment { get; set; }

        public void AddContent(string text)
        {
            content.Add(text);
        }

        internal void Fill(Paragraph p)
        {
            global::Siberix.Report.Draw.Apply(Style, p.Format.Font);
            p.Format.Alignment = Alignment == TextAlignment.Center ? ParagraphAlignment.Center
                : Alignment == TextAlignment.Right ? ParagraphAlignment.Right : ParagraphAlignment.Left;
            p.AddText(string.Concat(content));
        }

        public void Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth)
        {
            Fill(section.AddParagraph());
        }
    }
}

namespace Siberix.Report.Grid
{
    public interface IGrid
    {
        Borders Borders { get; set; }
        GridColumn AddColumn();
        GridHeader Header { get; }
        IRow AddRow();
    }

    public interface IRow
    {
        ICell AddCell();
    }

    public interface ICell
    {
        Borders Borders { get; set; }
        Spacings Paddings { get; }
        Background Background { get; }
        Alignments Alignment { get; }
        IText AddText();
    }

    public class GridColumn
    {
        public Width Width = new RelativeWidth(100);
    }

    /// <summary>The heading row of a grid; with Repeat it is drawn again at the top of each page.</summary>
    public class GridHeader : GridRow
    {
        public bool Repeat { get; set; }
    }

    class GridCell : ICell
    {
        internal readonly List<TextBlock> Texts = new List<TextBlock>();

        public Borders Borders { get; set; }
        public Spacings Paddings { get; } = new Spacings();
        public Background Background { get; } = new Background();
        public Alignments Alignment { get; } = new Alignments();

        public IText AddText()
        {
            var t = new TextBlock();
            Texts.Add(t);
            return t;
        }

        internal void Render(Cell cell, Column column, Borders gridBorders)
        {
            var b = Borders ?? gridBorders;
            if (b != null)
            {
                global::Siberix.Report.Draw.Border(cell.Borders.Left, b.LeftRight);
                global::Siberix.Report.Draw.Border(cell.Borders.Right, b.LeftRight);
                global::Siberix.Report.Draw.Border(cell.Borders.Top, b.TopBottom);
                global::Siberix.Report.Draw.Border(cell.Borders.Bottom, b.TopBottom);
            }
            if (Background.Brush != null)
                cell.Shading.Color = global::Siberix.Report.Draw.Colour(Background.Brush);
            cell.VerticalAlignment = Alignment.Vertical == global::Siberix.Report.Alignment.Middle ? VerticalAlignment.Center
                : Alignment.Vertical == global::Siberix.Report.Alignment.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            // MigraDoc pads by column: the widest padding asked for in the column wins.
            column.LeftPadding = Unit.FromPoint(Math.Max(column.LeftPadding.Point, Paddings.Left));
            column.RightPadding = Unit.FromPoint(Math.Max(column.RightPadding.Point, Paddings.Right));
            cell.Row.TopPadding = Unit.FromPoint(Math.Max(cell.Row.TopPadding.Point, Paddings.Top));
            cell.Row.BottomPadding = Unit.FromPoint(Math.Max(cell.Row.BottomPadding.Point, Paddings.Bottom));
            foreach (var t in Texts)
                t.Fill(cell.AddParagraph());
        }
    }

    public class GridRow : IRow
    {
        internal readonly List<GridCell> Cells = new List<GridCell>();

        public ICell AddCell()
        {
            var c = new GridCell();
            Cells.Add(c);
            return c;
        }
    }

    class GridBlock : IGrid, IBlock
    {
        readonly List<GridColumn> columns = new List<GridColumn>();
        readonly List<GridRow> rows = new List<GridRow>();

        public Borders Borders { get; set; }
        public GridHeader Header { get; } = new GridHeader();

        public GridColumn AddColumn()
        {
            var c = new GridColumn();
            columns.Add(c);
            return c;
        }

        public IRow AddRow()
        {
            var r = new GridRow();
            rows.Add(r);
            return r;
        }

        public void Render(MigraDocCore.DocumentObjectModel.Section section, double contentWidth)
        {
            if (columns.Count == 0)
                return;
            var table = section.AddTable();
            foreach (var c in columns)
            {
                var column = table.AddColumn(Unit.FromPoint(c.Width.Points(contentWidth)));
                column.LeftPadding = column.RightPadding = 0;
            }
            if (Header.Cells.Count > 0)
                RenderRow(table, Header.Cells).HeadingFormat = Header.Repeat;
            foreach (var r in rows)
                RenderRow(table, r.Cells);
        }

        Row RenderRow(Table table, List<GridCell> cells)
        {
            var row = table.AddRow();
            row.TopPadding = row.BottomPadding = 0;
            for (var i = 0; i < cells.Count && i < table.Columns.Count; i++)
                cells[i].Render(row.Cells[i], table.Columns[i], Borders);
            return row;
        }
    }
}
