using Siberix.Report;
using Siberix.Report.Section;
using Siberix.Report.Grid;
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Diagnostics;

namespace Reporting
{
  internal class DataReport
  {
      #region internal

    /// <summary>
    /// Return a numbered filename, e.g <c>inputFileName-i.ext</c> with an integer suffix, <c>i</c>, chosen such that the named file does not already exist.
    /// </summary>
    /// <param name="s">Filename to number, e.g. <c>inputFileName.ext</c></param>
    /// <returns>Numbered filename. Can use this as an output filename.</returns>
    public static string numberedFilename(string s)
    {
      // Counting starts at 0 and is pre-incremented, so the first numbered candidate is
      // "name-1.ext". If "a.pdf" and "a-1.pdf" both exist, the result is "a-2.pdf".
      int i = 0;
      string fullName = s;

      // The existence check and the later file creation are separate steps, so the returned name
      // is free only at the moment of the check.
      while (File.Exists(fullName))
      {
        // Every candidate is built from the original s, not from the last candidate, so suffixes
        // never stack up as "a-1-2.pdf".
        fullName = Path.Combine(Path.GetDirectoryName(s),
                                Path.GetFileNameWithoutExtension(s) + "-" + (++i) + Path.GetExtension(s));
      }

      return fullName;
    }



    internal Siberix.Report.Report report;
    internal ISection section;
    internal IHeader header;
    private readonly string logoFileName;
    #endregion

    /// <summary>
    /// Construct a DataReport object
    /// </summary>
    /// <param name="reportParams">Object containing information to include in report</param>
    /// <param name="logoFileName">Filename of .png file to include as banner logo</param>
    public DataReport(ReportParameters reportParams, String logoFileName)
    {
      this.reportParams = reportParams;
      // Path.Combine returns the second argument unchanged when it is rooted, so an absolute logo
      // path overrides the entry assembly's directory.
      this.logoFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), logoFileName); // can be relative to GelAnalysis directory, or elsewhere absolute
    }

    protected ReportParameters reportParams;
    protected int numberChannels;

    /// <summary>
    /// Create a PDF report instance. Configure it, but don't do anything to it, or save it anywhere.
    /// </summary>
    protected void InitialiseReport()
    {
      report = new Siberix.Report.Report();
      Assembly executingAssembly = Assembly.GetExecutingAssembly();

      // The metadata below is set only when the assembly location can be read; the section and
      // header are still built either way.
      if (executingAssembly != null && executingAssembly.Location != null)
      {
        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);

        report.Info.Title = "Analysis Report";
        report.Info.Author = fileVersionInfo.CompanyName;
        report.Info.Copyright = fileVersionInfo.LegalCopyright;
      }
      // The section must exist before the header, because InitialiseHeader adds to section and
      // reads its page size and spacings.
      InitialiseSection();
      InitialiseHeader();
    }

    /// <summary>
    /// Called by <c>InitialiseReport()</c>. Configure the section, which is instantiated here.
    /// </summary>
    private void InitialiseSection()
    {
      section = report.AddSection();
      section.PageSize = Siberix.Report.PageSizes.A4;
      section.PageSpacings.All = 35;
      section.PageNumbering = new PageNumbering();
      section.PageNumbering.Style = new Siberix.Report.Text.Style(Siberix.Graphics.Fonts.Arial, Siberix.Graphics.Brushes.Black);
      section.PageNumbering.Template = Properties.Resources.ReportNumbering;
      // Continue is true and SkipFirst is false, so the first page carries a page number as well.
      section.PageNumbering.Continue = true;
      section.PageNumbering.SkipFirst = false;
      section.PageNumbering.Alignment = PageNumberAlignment.Right;
      // The negative offset moves the right-aligned page number slightly inward from the right
      // margin.
      section.PageNumbering.OffsetX = -10;
      // Only an ApprovedValue of exactly 1 adds the watermark; every other value leaves the pages
      // plain.
      if (reportParams.ApprovedValue == 1)
      {
        Siberix.Report.Section.IStationery stationery = section.AddStationery();
        // Repeat puts the stationery on every page, so every page of an unapproved report carries
        // the watermark.
        stationery.Repeat = true;

        // The two copies share the same x and the same -30 rotation, at y 650 and 250, so the text
        // appears in both the upper and lower half of an A4 page.
        Siberix.Report.Text.IText watermarkText1 = stationery.AddText(70, 650, -30);
        watermarkText1.Style = watermarkStyle;
        watermarkText1.AddContent(Properties.Resources.Unapproved);

        Siberix.Report.Text.IText watermarkText2 = stationery.AddText(70, 250, -30);
        watermarkText2.Style = watermarkStyle;
        watermarkText2.AddContent(Properties.Resources.Unapproved);
      }
    }

    /// <summary>
    /// Called by <c>InitialiseReport()</c>. Configure the header, which is instantiated here.
    /// </summary>
    private void InitialiseHeader()
    {
      header = section.AddHeader();
      header.Height = 50;
      header.Repeat = true;
      Siberix.Graphics.Image image = new Siberix.Graphics.Image(logoFileName);
      // The logo is right-aligned. Its x position is the page width minus the right spacing minus
      // the image width, so a wider image starts further left.
      header.AddImage(image, section.PageSize.Width - section.PageSpacings.Right - image.Width, 0);
      Assembly executingAssembly = Assembly.GetExecutingAssembly();

      if (executingAssembly != null && executingAssembly.Location != null)
      {
        Siberix.Report.Text.IText versionText = header.AddText(0, 0);
        versionText.Style = headerStyle;

        versionText.AddContent("Version " + CALTADEX.Kit.AppVer.read());

                // A y of 12 puts the date line directly under the 8-point version line at y 0.
                Siberix.Report.Text.IText dateText = header.AddText(0, 12);
        dateText.Style = headerStyle;
        string zone = TimeZone.CurrentTimeZone.StandardName;
        // Only the zone name is switched by daylight saving time; the time itself is the current
        // local clock time.
        if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now))
        {
          zone = TimeZone.CurrentTimeZone.DaylightName;
        }
        // The time and date strings are built with the current culture, while the surrounding
        // resource template is formatted invariantly.
        dateText.AddContent(string.Format(CultureInfo.InvariantCulture, Properties.Resources.ReportDate, DateTime.Now.ToLocalTime().ToString("HH:mm"), DateTime.Now.ToLocalTime().ToShortDateString(), zone));
      }
    }

    /// <summary>
    /// To be called before creating new genotype table, which requires the number of channels in the calibration.
    /// </summary>
    protected void CheckNumberChannels()
    {
      try
      {
        using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
        {
          // A null resolver stops external entities and DTDs from being fetched while the
          // experiment file is read.
          reader.XmlResolver = null;
          reader.WhitespaceHandling = WhitespaceHandling.None;
          bool foundNumberOfChannels = false;
          // The loop stops at the first NumberOfChannels element; any later occurrence is ignored.
          while (reader.Read() && !foundNumberOfChannels)
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              // Parse elements individually
              switch (reader.Name)
              {
                case "NumberOfChannels":
                  // GetElementValue moves the reader past the element. If the element is empty it
                  // returns null, and Convert.ToInt32 turns null into 0. Text that is not an
                  // integer throws FormatException, which neither catch block handles.
                  numberChannels = Convert.ToInt32(GetElementValue(reader), CultureInfo.InvariantCulture);
                  foundNumberOfChannels = true;
                  break;

                default:
                  break;
              }
            }
          }
        }
      }
      catch (XmlException) {
        // unreadable XML file
      }
      catch (FileNotFoundException) {
        // no xml file
      }
    }

    /// <summary>
    /// Add a gap between sections of the report
    /// </summary>
    protected void AddGap()
    {
      var gap = section.AddGap();
      gap.Height = new FixedHeight(10);
    }

    /// <summary>
    /// Add a table of calibration results to the report
    /// </summary>
    /// <param name="grid">The values table</param>
    /// <param name="name">Title of the table</param>
    protected void AddResultsGrid(out IGrid grid, string name)
    {
      // Each table is preceded by a 10-unit gap and a bold subtitle.
      AddGap();
      Siberix.Report.Text.IText gelDataTitle = section.AddText();
      gelDataTitle.Style = subTitleStyle;
      gelDataTitle.AddContent(name);
      grid = section.AddGrid();
      grid.Borders = new Borders(Siberix.Graphics.Pens.White, Siberix.Graphics.Pens.Black);
      // With relative widths, the row names take 30% of the table width and the values 70%.
      grid.AddColumn().Width = new RelativeWidth(30);
      grid.AddColumn().Width = new RelativeWidth(70);
    }

    /// <summary>
    /// Add a row of table of calibration results to the report
    /// </summary>
    /// <param name="grid">The values table</param>
    /// <param name="rowName">Name of this row</param>
    /// <param name="rowValue">Value of this row, as a string</param>
    protected static void AddGridRow(IGrid grid, string rowName, string rowValue)
    {
      // A null grid is skipped without any error, so callers may pass a table that was never
      // created.
      if (grid == null) return;
      Siberix.Report.Grid.IRow gridRow = grid.AddRow();
      AddRowCell(gridRow, typeStyle, rowName);
      AddRowCell(gridRow, valueStyle, rowValue);
    }

    /// <summary>
    /// Add an empty row to a results table
    /// </summary>
    /// <param name="grid">The values table</param>
    /// <param name="rowName">Name of this row</param>
    /// <returns>The new grid row</returns>
    protected static IRow AddGridRowNoValue(IGrid grid, string rowName)
    {
      // Returns null for a null grid, so callers must check the row before adding cells to it.
      if (grid == null) return null;
      Siberix.Report.Grid.IRow gridRow = grid.AddRow();
      AddRowCell(gridRow, typeStyle, rowName);
      return gridRow;
    }

    /// <summary>
    /// Add a channel's name as a title of a channel row
    /// </summary>
    /// <param name="grid">The values table</param>
    /// <param name="rowName">The title of this row</param>
    protected static void AddChannelGridRow(IGrid grid, string rowName)
    {
      if (grid == null) return;
      Siberix.Report.Grid.IRow gridRow = grid.AddRow();
      AddRowCell(gridRow, channelStyle, rowName);
    }

    /// <summary>
    /// Add a cell to a results row
    /// </summary>
    /// <param name="row">The grid row to add a cell to</param>
    /// <param name="style">Format style of the cell</param>
    /// <param name="content">Content to add as the cell's text. Should be a single string for one cell, or a whole row if all the cells have the same style</param>
    protected static void AddRowCell(Siberix.Report.Grid.IRow row, Siberix.Report.Text.Style style, string content)
    {
      ICell cell = row.AddCell();
      cell.Paddings.All = 1;
      cell.Alignment.Vertical = Siberix.Report.Alignment.Middle;
      Siberix.Report.Text.IText text = cell.AddText();
      text.Style = style;
      text.AddContent(content);
    }

    /// <summary>
    /// Add a column to the calibration/genotyping data results table
    /// </summary>
    /// <param name="table">Table of calibration/genotyping results</param>
    /// <param name="title">Column header's title</param>
    protected static void AddColumn(Siberix.Report.Grid.IGrid table, string title)
    {
      // Every data column is a fixed 60 units wide, so many columns can overflow the page width.
      table.AddColumn().Width = new FixedWidth(60);
      Siberix.Report.Grid.ICell cell = table.Header.AddCell();
      cell.Borders = new Borders(Siberix.Graphics.Pens.Black);
      cell.Paddings.All = 3;
      cell.Background.Brush = tableHeaderBrush;
      cell.Alignment.Vertical = Siberix.Report.Alignment.Bottom;
      Siberix.Report.Text.IText text = cell.AddText();
      text.Style = tableTitleStyle;
      text.AddContent(title);
      text.Alignment = Siberix.Report.TextAlignment.Center;
    }

    /// <summary>
    /// Add a value to the calibration/genotyping results table
    /// </summary>
    /// <param name="row">Cell to add value to</param>
    /// <param name="value">Value as string</param>
    protected static void AddValue(Siberix.Report.Grid.IRow row, string value)
    {
      // When the value is null, the cell is still added with its border, so the columns stay
      // aligned; only the alignment step is skipped.
      Siberix.Report.Text.IText val = AddAnyValue(row, value);
      if (val != null) val.Alignment = Siberix.Report.TextAlignment.Right;
    }

    /// <summary>
    /// Add a string-valued value to the calibration/genotyping results table
    /// </summary>
    /// <param name="row">Cell to add value to</param>
    /// <param name="value">Value as string</param>
        protected static void AddValueLeft(Siberix.Report.Grid.IRow row, string value)
    {
      Siberix.Report.Text.IText val = AddAnyValue(row, value);
      if (val != null) val.Alignment = Siberix.Report.TextAlignment.Left;
    }

    /// <summary>
    /// Add a value of any kind to the calibration/genotyping data results table
    /// </summary>
    /// <param name="row">The row in the table this cell is to be added to</param>
    /// <param name="value">Value to be displayed, as a string</param>
    /// <returns>Text describing the results entry</returns>
    protected static Siberix.Report.Text.IText AddAnyValue(Siberix.Report.Grid.IRow row, string value)
    {
      Siberix.Report.Grid.ICell cell = row.AddCell();
      cell.Borders = new Borders(Siberix.Graphics.Pens.Black);
      cell.Paddings.All = 1;
      cell.Alignment.Vertical = Siberix.Report.Alignment.Bottom;
      // A null value produces an empty bordered cell and a null return, which AddValue and
      // AddValueLeft check for.
      if (value != null)
      {
        Siberix.Report.Text.IText text = cell.AddText();
        text.Style = tableValueStyle;
        text.AddContent(value);
        return text;
      }
      return null;
    }

    /// <summary>
    /// Text format styles in report
    /// </summary>
    protected static Siberix.Report.Text.Style headerStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 8), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style titleStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 16, Siberix.Graphics.FontStyle.Bold), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style subTitleStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 10, Siberix.Graphics.FontStyle.Bold), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style valueStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 8), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style typeStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 8, Siberix.Graphics.FontStyle.Bold), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style channelStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 8, Siberix.Graphics.FontStyle.Underline), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style tableTitleStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 7, Siberix.Graphics.FontStyle.Bold), Siberix.Graphics.Brushes.White);
    protected static Siberix.Graphics.Brush tableHeaderBrush = Siberix.Graphics.Brushes.SaddleBrown;
    protected static Siberix.Report.Text.Style tableValueStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 7), Siberix.Graphics.Brushes.Black);
    protected static Siberix.Report.Text.Style watermarkStyle = new Siberix.Report.Text.Style(new Siberix.Graphics.Font("Arial", 60), Siberix.Graphics.Brushes.Gainsboro);

    #region Xml reading: maybe should not be here...

    /// <summary>
    /// Extract the values set for an element that has the attributes <c>Left</c>, <c>Right</c>, <c>Top</c>, <c>Bottom</c>.
    /// To be used whilst reading from a .gelsizes.xml file.
    /// </summary>
    /// <param name="reader">XML file reader, which is currently sat at an element with the attributes specified above</param>
    /// <returns>String version of attribute, formatted nicely: <c>"<Left>,<Right>,<Top>,<Bottom>"</c></returns>
    protected static string GetRectangleValues(XmlTextReader reader)
    {
      string left = reader.GetAttribute("Left"), right = reader.GetAttribute("Right"), top = reader.GetAttribute("Top"), bottom = reader.GetAttribute("Bottom");
      return string.Format(CultureInfo.InvariantCulture, Properties.Resources.RectangleFormat, left, right, top, bottom);
    }

    /// <summary>
    /// Extract the values of an attributes that has the attributes <c>LaneNumber</c> and <c>BandNumber</c>.
    /// To be used whilst reading from a .gelsizes.xml file.
    /// </summary>
    /// <param name="reader">XML file reader, which is currently sat at an element with the attributes specified above</param>
    /// <returns><c><LaneNumber> + <BandNumber>/10000</c></returns>
    protected static double GetBandValues(XmlTextReader reader)
    {
      // A missing attribute converts to 0 rather than throwing, but non-numeric text throws
      // FormatException.
      double lane = Convert.ToDouble(reader.GetAttribute("LaneNumber"), CultureInfo.InvariantCulture);
      // band number is added to the lane number as a fraction
      double band = Convert.ToDouble(reader.GetAttribute("BandNumber"), CultureInfo.InvariantCulture) / 10000.0;
      return lane + band;
    }

    /// <summary>
    /// Extract text from a single text element
    /// </summary>
    /// <param name="reader">XML file reader, which is currently sat at a text element</param>
    /// <returns>The text contained in the text element;
    ///          returns <c>null</c> by default, which can mean the text element was empty,
    ///           or could not be read because you were sat at the wrong place, possibly having failed to read an attribute in advance</returns>
    protected static string GetElementValue(XmlTextReader reader)
    {
      // The first Read moves past the start element, so the reader must be positioned on the
      // element itself when this is called.
      while (reader.Read()) // reads to the next node
      {
        if (reader.NodeType == XmlNodeType.Text)
        {
          // end up here if the node is a text node
          string result = reader.Value;
          // read past node
          reader.Skip();
          return result;
        }
        else if (reader.NodeType == XmlNodeType.EndElement)
        {
          // no text found before the node ends
          return null;
        }
      }
      // no more nodes available
      return null;
    }


    #endregion
  }
}
