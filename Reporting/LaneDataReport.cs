/*
 * Builds a PDF report for an experiment from its XML data file, using the Siberix report grids
 * reached through the DataReport base. CreateReport either reports one chosen lane, or adds a
 * summary page and then one block per lane. The summary page holds approval rows, the gel image
 * and one lane table per channel. Each lane block holds summary and parameter grids, a profile
 * image and band tables split over up to four grids. Every reading step reopens the file with its
 * own XmlTextReader and skips the Lane that follows a ReferenceLane element. Fields carry state
 * between steps, so AddLaneSummary must run before AddBandTable and ReadBandData for each lane.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

using Siberix.Graphics;
using Siberix.Report;
using Siberix.Report.Grid;
using Siberix.Report.Text;

namespace Reporting
{
    internal class LaneDataReport : DataReport
    {
        /// <summary>
        /// Set by ReadLaneOnly when the chosen lane holds a Band element, and read by AddBandTable
        /// to decide whether band grids are drawn. Nothing in this class sets it back to false, so
        /// once one lane has bands, later lanes in the same report also get band grids.
        /// </summary>
        private bool bands;                     // Turns true if bands are found in LanesDataFile
        /// <summary>
        /// Read in AddLaneSummary and used by ReadBand to turn pixel widths into millimetres. When
        /// it is zero or less, widths stay in pixels. For example, 20000 pixels per metre means 20
        /// pixels per millimetre.
        /// </summary>
        private int tiffPixelsPerMeter;         // From LaneDataFile

        private IGrid summaryGelGrid;                           // Main summary grid
        /// <summary>
        /// One grid per channel, each filled with one row per lane by ReadLaneForGel. Grid n is
        /// created only when numberChannels is at least n.
        /// </summary>
        private IGrid laneTableGrid1;                           // up to 4 grids with the lane summary values
        private IGrid laneTableGrid2;
        private IGrid laneTableGrid3;
        private IGrid laneTableGrid4;

        private IGrid summaryGrid;                              // Summary grid  (lane package)
        private IGrid backgroundGrid;                           // Grid for background parameters
        private IGrid bandDetectGrid;                           // Grid for bands detection parameters
        /// <summary>
        /// Band values are spread over these grids, columnsPerTable columns each. Grid 2, 3 or 4
        /// exists only when LaneTableColumns holds more than one, two or three tables' worth of
        /// titles.
        /// </summary>
        private IGrid bandTableGrid1;                           // up to 4 grids with the band table values
        private IGrid bandTableGrid2;
        private IGrid bandTableGrid3;
        private IGrid bandTableGrid4;

        /// <summary>
        /// Rows of the band currently being written, one per band grid. AddBandRows creates them
        /// and AddTableValue appends the value cells, so a row field is only meaningful for a grid
        /// that exists for this lane.
        /// </summary>
        private IRow row1;                                    // variables to contain the current band table row
        private IRow row2;
        private IRow row3;
        private IRow row4;

        /// <summary>
        /// Reduced by one in CreateReport when there is more than one channel, because each band
        /// grid then carries an extra Channel column. With 7 per table, title positions 0 to 6 go
        /// to grid 1 and 7 to 13 go to grid 2.
        /// </summary>
        private int columnsPerTable = 7;                        // Number of columns to display in each band table

        /// <summary>
        /// Filled by ReadSchemaTitles with each name followed by a colon, and read by position in
        /// ReadAdditionalLaneData. Entries are only ever appended, while the reader indexes from
        /// zero for each lane.
        /// </summary>
        private readonly ArrayList schemaTitles = new ArrayList();             //Will contain all the titles for the additional data schema


        #region Constructors

        public LaneDataReport(ReportParameters reportParams, string logoFileName)
            : base(reportParams, logoFileName)
        {
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Produces the whole PDF and returns its path. Calls run in page order on the shared
        /// section, and numberChannels must be known from CheckNumberChannels before any grid or
        /// column split is decided.
        /// </summary>
        public string CreateReport()
        {
            string reportFileName;

            InitialiseReport();
            CheckNumberChannels();

            if (numberChannels > 1)     // Stop band table getting too wide
            {
                // Done once, before any band grid exists, so headers and rows use the same split.
                // For example, 13 titles at 6 per table give grids of 6, 6 and 1 value columns.
                columnsPerTable = columnsPerTable - 1;
            }

            // Default name for the multi-lane report: an experiment file gel1.xml gives
            // gel1_AllLanes.pdf. The single-lane branch replaces it.
            reportFileName = string.Format(CultureInfo.InvariantCulture,
                                           "{0}_AllLanes.pdf", Path.GetFileNameWithoutExtension(reportParams.ExperimentFileName));

            // Lanes are numbered from 1, so by default every lane from 1 to NumberOfLanes is
            // reported.
            int startLane = 1;
            int endLane = reportParams.NumberOfLanes;

            //If only one lane is selected then just report on that one
            if (reportParams.NumberOfLanes == 1)
            {
                // When NumberOfLanes is 1, only LaneNumber is reported, named for example
                // gel1_Lane3.pdf for lane 3, and no summary page is added.
                reportFileName = string.Format(CultureInfo.InvariantCulture,
                                               "{0}_Lane{1}.pdf", Path.GetFileNameWithoutExtension(reportParams.ExperimentFileName),
                                               reportParams.LaneNumber);
                startLane = reportParams.LaneNumber;
                endLane = reportParams.LaneNumber;
            }

            // Summary page

            else
            {
                // AddLaneTable must run before ReadLaneData, because ReadLaneData adds rows to the
                // lane grids that AddLaneTable creates.
                AddSummary();
                AddImages();
                AddLaneTable();
                ReadLaneData();
                
                // Add a page break to the result before adding the individual lane information
                section.AddPageBreak();
            }

            // laneNumber and bitmapCounter advance together, so BitmapFileNames is indexed from 0
            // in lane order and needs at least endLane - startLane + 1 entries. For lanes 1 to 3,
            // lane 2 uses BitmapFileNames[1]; a single chosen lane always uses BitmapFileNames[0].
            int laneNumber = startLane;
            int bitmapCounter = 0;
            while (laneNumber <= endLane)
            {
                // Breaks go only between lanes; the break before the first lane, when there is
                // one, comes from the summary branch.
                if (laneNumber != startLane)
                {
                    section.AddPageBreak();
                }

                // Reads the lane and sets bands and tiffPixelsPerMeter, which AddBandTable and
                // ReadBand depend on, so it has to come first.
                AddLaneSummary(laneNumber);

                AddLaneProfileImage(reportParams.BitmapFileNames[bitmapCounter]);

                // AddBandTable creates the band grids and their headers; ReadBandData then adds
                // one row per band to them in a separate pass over the file.
                AddBandTable();
                ReadBandData(laneNumber);

                laneNumber++;
                bitmapCounter++;

            }

            // Alter the reportFileName so the reports have the number appended. This will prevent overwritting
            reportFileName = numberedFilename(Path.Combine(Path.GetDirectoryName(reportParams.ExperimentFileName), reportFileName));

            // Publish to pdf
            report.Publish(reportFileName, FileFormat.Pdf);

            // The returned path is the one passed to Publish, after numberedFilename has been
            // applied to it.
            return reportFileName;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Adds a gap and then the gel image from ImageBitmapFileName, placed in its own group and
        /// centred horizontally.
        /// </summary>
        private void AddImages()
        {
            AddGap();
            // Create Images and add them
            Image image = new Image(reportParams.ImageBitmapFileName);
            IGroup group = section.AddGroup();

            // Set alignment
            group.Alignment.Horizontal = Alignment.Center;

            // Add images to the group
            group.AddImage(image);
        }

        /// <summary>
        /// Adds a subtitle and a lane grid for each channel, up to four: grid 1 always, grid 2 when
        /// numberChannels exceeds 1, grid 3 above 2 and grid 4 above 3. With more than one channel,
        /// each title carries its channel number through LaneTableChannelTitle; a single channel
        /// uses the plain LaneTableTitle.
        /// </summary>
        private void AddLaneTable()
        {
            // Add a gap
            AddGap();

            // Create a text component
            IText text = section.AddText();

            // Associate style with text object
            text.Style = subTitleStyle;

            if (numberChannels > 1)
            {
                text.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneTableChannelTitle, 1));
            }
            else
            {
                text.AddContent(Reporting.Properties.Resources.LaneTableTitle);
            }

            // Grid 1 exists for every channel count, and ReadLaneForGel opens each lane's first
            // row there.
            AddIndividualLaneTable(out laneTableGrid1);

            if (numberChannels > 1)
            {
                AddGap();

                // Create a text component
                IText text2 = section.AddText();

                // Associate style with text object
                text2.Style = subTitleStyle;

                text2.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneTableChannelTitle, 2));

                AddIndividualLaneTable(out laneTableGrid2);
            }

            if (numberChannels > 2)
            {
                AddGap();

              // Create a text component
                IText text2 = section.AddText();

              // Associate style with text object
                text2.Style = subTitleStyle;

                text2.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneTableChannelTitle, 3));

                AddIndividualLaneTable(out laneTableGrid3);
            }

            if (numberChannels > 3)
            {
                AddGap();

                // Create a text component
                IText text2 = section.AddText();

                // Associate style with text object
                text2.Style = subTitleStyle;

                text2.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneTableChannelTitle, 4));

                AddIndividualLaneTable(out laneTableGrid4);
            }
        }

        /// <summary>
        /// Creates a lane grid whose header repeats on each page. Its four columns match, in order,
        /// the four values AddLaneRow writes: name, band count, summed band volume and lane volume.
        /// </summary>
        private void AddIndividualLaneTable(out IGrid laneTableGrid)
        {
            // Create a grid for lane information
            laneTableGrid = section.AddGrid();

            // Set repeat for the header
            laneTableGrid.Header.Repeat = true;

            // Add Column headings to results table
            AddColumn(laneTableGrid, "Lane");
            AddColumn(laneTableGrid, "Bands");
            AddColumn(laneTableGrid, "Band Volume");
            AddColumn(laneTableGrid, "Lane Volume");
        }

        /// <summary>
        /// Adds the gel-level title and approval grid, then scans the whole data file once for the
        /// title and notes. The title IText is added to the section before the grid but only filled
        /// during the scan, so it still comes first on the page.
        /// </summary>
        private void AddSummary()
        {
            // Add a gap
            AddGap();

            // Create a text component
            IText text = section.AddText();

            // Associate style with text object
            text.Style = titleStyle;

            string swVersion = reportParams.SoftwareVersion;

            // An empty or missing version is shown as "N/A" on the summary page.
            if (string.IsNullOrEmpty(swVersion))
            {
                swVersion = "N/A";
            }

            // **********************************************
            // Add Gel Summary Header table
            // **********************************************

            //Add grid for the approval information. This will be blank if it is not required
            if (reportParams.ApprovedValue == 2 || reportParams.ApprovedValue == 1)
            {
                // The grid is created only for approval values 1 and 2, and all rows below,
                // including the notes row, are written into it.
                AddResultsGrid(out summaryGelGrid, "Summary");
            }

            // **********************************************
            // Add Gel Summary values to Lanes Report
            // **********************************************
            if (reportParams.ApprovedValue == 2 && reportParams.ApprovedUserName != "dummy")      // Report has been finally approved (and not legacy)
            {

                // Value 2 with any user name other than "dummy", null included, lists all seven
                // approval rows.
                AddGridRow(summaryGelGrid, "Software Version:", swVersion);
                AddGridRow(summaryGelGrid, "Image Data Version:", reportParams.ApprovedVersion);
                AddGridRow(summaryGelGrid, "Approval Status:", "Approved");
                AddGridRow(summaryGelGrid, "Data Creator:", reportParams.CheckInUser);
                AddGridRow(summaryGelGrid, "Date Created:", reportParams.CheckInDate);
                AddGridRow(summaryGelGrid, "Approved By:", reportParams.ApprovedUserName);
                AddGridRow(summaryGelGrid, "Approval Date:", reportParams.ApprovedDate);

            }
            else if (reportParams.ApprovedValue == 2)       // Report has been finally approved by dummy (legacy)
            {
                // Value 2 with the user "dummy" gives a shorter block: the version, the image data
                // version only when it is set, and the status.
                AddGridRow(summaryGelGrid, "Software Version:", swVersion);
                if (reportParams.ApprovedVersion != null)
                {
                    AddGridRow(summaryGelGrid, "Image Data Version:", reportParams.ApprovedVersion);
                }
                AddGridRow(summaryGelGrid, "Approval Status:", "Approved");
            }
            else if (reportParams.ApprovedValue == 1 )     // Gel has been saved as provisional - will list currently worked on by name
            {

                // Value 1 gives the unapproved block; the worked-on-by row needs a user name that
                // is set and is not "dummy".
                AddGridRow(summaryGelGrid, "Software Version:", swVersion);
                if (reportParams.ApprovedVersion != null)
                {
                    AddGridRow(summaryGelGrid, "Image Data Version:", reportParams.ApprovedVersion);
                }
                if (reportParams.ApprovedUserName != null && reportParams.ApprovedUserName != "dummy")
                {
                    AddGridRow(summaryGelGrid, "Currently Worked On By:", reportParams.ApprovedUserName);
                }
                AddGridRow(summaryGelGrid, "Approval Status:", "Unapproved");
               
            }

            //
            // Create text component from LaneDataFile
            //
            try
            {
                // Reads the file from the start in one forward pass, acting only on the title
                // elements and ReportNotes. An XmlException or a missing file ends the scan
                // quietly, and the rows already added stay in the report.
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {

                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    // Only the first ReportNotes element in the file is used. Later ones,
                    // including those inside lanes that ReadLaneOnly reads, are skipped here.
                    bool firstNote = true;             // For interpreting when notes needs displaying on next line

                    while (reader.Read())
                    {
                        // **********************************************
                        // Add experiment title 
                        // **********************************************

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string alignment;

                            switch (reader.Name)
                            {
                                // With more than one channel the title comes from BaseName, and
                                // otherwise from GelFileName. For any channel count, only one of
                                // the two cases adds text.
                                case "BaseName":        // for dot format:s report title has to be the Variant name (i.e. with no extension or number)
                                    if (numberChannels > 1)
                                    {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.GelDataReportTitleForDS, GetElementValue(reader)));
                                    }
                                    break;

                                case "GelFileName":     // for all other formats
                                    if (numberChannels < 2)
                                    {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.GelDataReportTitle, GetElementValue(reader)));
                                    }
                                    break;

                                case "ReportNotes":

                                    alignment = GetElementValue(reader);

                                    // The flag is cleared even when the first value is null, so a
                                    // null first note means no notes row at all.
                                    if (firstNote && alignment != null)
                                    {
                                        AddGridRow(summaryGelGrid, "General Notes:", alignment);
                                    }

                                    firstNote = false;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                // User Canceled Out
            }
            catch (FileNotFoundException)
            {
                // File No Longer Available
            }
        }

        /// <summary>
        /// Adds a gap and the lane's profile bitmap, placed straight into the section rather than
        /// into a centred group as AddImages does.
        /// </summary>
        private void AddLaneProfileImage(string bitmapFileName)
        {
            // Add a gap
            AddGap();

            // Create image and put it on the report
            Image profileImage = new Image(bitmapFileName);
            section.AddImage(profileImage);
        }

        /// <summary>
        /// Builds the band grids for one lane and adds nothing unless a Band element has been seen.
        /// All extra grids are created first, then each title in LaneTableColumns goes to grid
        /// (position / columnsPerTable) + 1, capped at grid 4. For example, 16 titles at 7 per
        /// table give 7, 7 and 2 value columns, each after its grid's own prefix columns.
        /// </summary>
        private void AddBandTable()
        {
            if (!bands)
            {
                return;

            }

            // Add a gap
            AddGap();

            // Create a text component
            IText text = section.AddText();

            // Associate style with text object
            text.Style = subTitleStyle;

            text.AddContent(Reporting.Properties.Resources.BandTableTitle);

            AddIndividualBandTable(out bandTableGrid1);

            // These thresholds must match those in AddBandRows and AddTableValue. Otherwise cells
            // land in grids without matching headers or rows.
            if (reportParams.LaneTableColumns.Length > columnsPerTable)
            {
                // Add a gap
                AddGap();

                AddIndividualBandTable(out bandTableGrid2);
            }

            if (reportParams.LaneTableColumns.Length > columnsPerTable * 2)
            {
                // Add a gap
                AddGap();

                AddIndividualBandTable(out bandTableGrid3);
            }

            if (reportParams.LaneTableColumns.Length > columnsPerTable * 3)
            {
                // Add a gap
                AddGap();

                AddIndividualBandTable(out bandTableGrid4);
            }

            // Work out in which table each column lies
            // Then add the title in the corresponding table
            int columnCount = 0;
            // Titles past 3 × columnsPerTable all go to grid 4, so grid 4 can be wider than the
            // others.
            foreach (string tmp in reportParams.LaneTableColumns)
            {
                if (columnCount < columnsPerTable)
                {
                    AddColumn(bandTableGrid1, tmp);
                }
                else if (columnCount < columnsPerTable * 2)
                {
                    AddColumn(bandTableGrid2, tmp);
                }
                else if (columnCount < columnsPerTable * 3)
                {
                    AddColumn(bandTableGrid3, tmp);
                }
                else
                {
                    AddColumn(bandTableGrid4, tmp);
                }

                columnCount++;
            }
        }

        /// <summary>
        /// Creates one band grid with a repeating header and its prefix columns: Channel when there
        /// is more than one channel, then Band No. AddBandRows writes the matching prefix cells
        /// through AddChannelValue and the band number.
        /// </summary>
        private void AddIndividualBandTable(out IGrid grid)
        {
            // Create a grid for Band information
            grid = section.AddGrid();

            // Set repeat for the header
            grid.Header.Repeat = true;

            if (numberChannels > 1)
            {
                AddColumn(grid, "Channel");
            }

            AddColumn(grid, "Band No");
        }

        /// <summary>
        /// Adds one lane's title and summary grid, plus background and band-detection grids when
        /// AnalysisParameters is set, then scans the file for the lane. The same pass reads
        /// TiffPixelsPerMeter and the schema titles. The LaneDataSchema element has to come before
        /// the lane, so that ReadAdditionalLaneData finds its titles.
        /// </summary>
        private void AddLaneSummary(int laneNumber)
        {
            // Add a gap
            AddGap();

            // Create a text component
            IText text = section.AddText();

            // Associate style with text object
            text.Style = titleStyle;

            //
            // Create a grid for general notes
            //
            AddResultsGrid(out summaryGrid, "Summary");

            if (reportParams.AnalysisParameters)
            {
                AddResultsGrid(out backgroundGrid, "Background");

                AddResultsGrid(out bandDetectGrid, "Band Detection");
            }

            //
            // Create text component from LaneDataFile
            //
            bool skipReferenceLane = false;     
            // skipReferenceLane is set on a ReferenceLane element and used up by the next Lane
            // element, which is then passed over without its number being read.
            try
            {
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {

                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {
                        // **********************************************
                        // Add experiment title for Lane
                        // **********************************************
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                // The same title choice as on the summary page, with the lane
                                // number as a second format argument.
                                case "BaseName":        // for dot format:s report title has to be the Variant name (i.e. with no extension or number)
                                    if (numberChannels > 1)
                                    {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneDataReportTitleForDS, GetElementValue(reader), laneNumber));
                                    }
                                    break;

                                case "GelFileName":     // for all other formats
                                    if (numberChannels < 2)
                                    {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, Reporting.Properties.Resources.LaneDataReportTitle, GetElementValue(reader), laneNumber));
                                    }
                                    break;

                                // Parsed with the invariant culture into the field; if the element
                                // appears more than once, the last value wins.
                                case "TiffPixelsPerMeter":
                                    tiffPixelsPerMeter = Convert.ToInt32(GetElementValue(reader), CultureInfo.InvariantCulture);
                                    break;

                                case "LaneDataSchema":
                                    // Appends to schemaTitles on every lane's pass, since this
                                    // method runs once per lane.
                                    ReadSchemaTitles(reader);
                                    break;

                                case "ReferenceLane":
                                    skipReferenceLane = true;
                                    break;

                                case "Lane":
                                    if (skipReferenceLane)
                                    {
                                        skipReferenceLane = false;
                                        // The next Read continues from inside that Lane element,
                                        // so its Number is never compared with laneNumber.
                                        continue;
                                    }

                                    // FindLaneInXmlFile advances the reader to the lane's Number.
                                    // On a match, ReadLaneOnly continues from there to the lane's
                                    // end, and this loop then goes on through the rest of the
                                    // file.
                                    if (FindLaneInXmlFile(reader) == laneNumber)
                                    {
                                        ReadLaneOnly(reader);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (System.Xml.XmlException)
            {
                // User Canceled Out
            }
            catch (FileNotFoundException)
            {
                // File No Longer Available
            }
        }

        /// <summary>
        /// Collects additional-data titles until a NumberOfGels element. A Name counts only after a
        /// FromDatabase element has been seen in this call, and that flag is never cleared within
        /// the call. Each kept name gets a colon, so "Operator" becomes "Operator:". Read is
        /// evaluated before the end flag, so one more node is read after NumberOfGels before the
        /// method returns.
        /// </summary>
        private void ReadSchemaTitles(XmlTextReader reader)
        {
            bool fromDatabase = false;
            bool end = false;

            while (reader.Read() && !end)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name;

                    switch (reader.Name)
                    {
                        case "FromDatabase":
                            fromDatabase = true;
                            break;

                        case ("Name"):
                            name = GetElementValue(reader);

                            if (name != null && fromDatabase)
                            {
                                schemaTitles.Add(string.Format(CultureInfo.InvariantCulture, "{0}:", name));
                            }
                            break;

                        case "NumberOfGels":       // To tell us we've reached the end of this particular data schema
                            end = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the summary, background and band-detection grids from one lane's elements until
        /// NumberOfRefLaneChanges. State carries from element to element: bgType gates the
        /// background rows, automatic gates the detection rows, and edgeMethod gates the edge
        /// parameter. channelIndex numbers the channel headers, and bands is set when any Band
        /// element appears.
        /// </summary>
        private void ReadLaneOnly(XmlTextReader reader)
        {
            string swVersion = reportParams.SoftwareVersion;

            // An empty or missing version falls back to "13.2" here, unlike the summary page.
            if (string.IsNullOrEmpty(swVersion))
            {
                swVersion = "13.2";
            }

            bool automatic = true;             // Automatic band detection
            string edgeMethod = string.Empty;
            string bgType = string.Empty;
            int channelIndex = 1;
            bool end = false;

            while (reader.Read() && !end)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string alignment;
                    string minSlope;

                    switch (reader.Name)
                    {
                        // The approval block is written right after the lane name, with the same
                        // three cases as AddSummary but into summaryGrid.
                        case "LaneName":

                            AddGridRow(summaryGrid, "Name:", GetElementValue(reader));

                            if (reportParams.ApprovedValue == 2 && reportParams.ApprovedUserName != "dummy")        // Report has been finally approved (and not legacy)
                            {
                                AddGridRow(summaryGrid, "Software Version:", swVersion);
                                AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                AddGridRow(summaryGrid, "Approval Status:", "Approved");
                                AddGridRow(summaryGrid, "Data Creator:", reportParams.CheckInUser);
                                AddGridRow(summaryGrid, "Date Created:", reportParams.CheckInDate);
                                AddGridRow(summaryGrid, "Approved By:", reportParams.ApprovedUserName);
                                AddGridRow(summaryGrid, "Approval Date:", reportParams.ApprovedDate);
                            }
                            else if (reportParams.ApprovedValue == 2)       // Report has been finally approved by dummy (legacy)
                            {
                                AddGridRow(summaryGrid, "Software Version:", swVersion);
                                if (reportParams.ApprovedVersion != null)
                                {
                                    AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                }
                                AddGridRow(summaryGrid, "Approval Status:", "Approved");
                            }
                            else if (reportParams.ApprovedValue == 1)     // Gel has been saved as provisional (unapproved) - will list currently worked on by name
                            {
                                AddGridRow(summaryGrid, "Software Version:", swVersion);
                                if (reportParams.ApprovedVersion != null)
                                {
                                    AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                }
                                if (reportParams.ApprovedUserName != null && reportParams.ApprovedUserName != "dummy")
                                {
                                    AddGridRow(summaryGrid, "Currently Worked On By:", reportParams.ApprovedUserName);
                                }
                                AddGridRow(summaryGrid, "Approval Status:", "Unapproved");
                            }  

                            break;

                        case "ReportNotes":
                            alignment = GetElementValue(reader);
                            if (alignment != null)
                            {
                                AddGridRow(summaryGrid, "General Notes:", alignment);
                            }
                            break;

                        //
                        // Background Parameters
                        //
                        case "Method":

                            // Uses the current index without advancing it; MinimumSlope advances
                            // it. Both grids therefore get the same channel number, provided
                            // Method comes before MinimumSlope within a channel.
                            AddChannelHeader(backgroundGrid, channelIndex);

                            bgType = GetElementValue(reader);

                            // "Rolling Disc" in the file is shown as "Rolling Ball", while bgType
                            // keeps the file's text for the checks below.
                            if (bgType == "Rolling Disc")
                            {
                                AddGridRow(backgroundGrid, "Background Type:", "Rolling Ball");
                            }
                            else
                            {
                                AddGridRow(backgroundGrid, "Background Type:", bgType);
                            }
                            break;

                        case "RollingBallRadius":
                            // Each of these rows is shown only when it applies to the background
                            // type read last, for example a radius only for "Rolling Disc".
                            if (bgType == "Rolling Disc")
                            {
                                AddGridRow(backgroundGrid, "Rolling Ball Radius:", GetElementValue(reader));
                            }
                            break;

                        case "ValleySlope":
                            if (bgType == "Valley to Valley")
                            {
                                AddGridRow(backgroundGrid, "Valley Slope:", GetElementValue(reader));
                            }
                            break;

                        case "BackgroundRectangle":
                            if (bgType == "Image Rectangle" || bgType == "Image Stripe")
                            {
                                AddGridRow(backgroundGrid, "Rectangle:", GetRectangleValues(reader));
                            }
                            break;

                        //
                        // Band Detection Parameters
                        //
                        case "MinimumSlope":
                            // First band-detection element of each channel: it writes the header,
                            // then moves channelIndex on for the next channel's Method and
                            // MinimumSlope.
                            AddChannelHeader(bandDetectGrid, channelIndex);
                            channelIndex++;

                            minSlope = GetElementValue(reader);

                            // A minimum slope of "65535" marks manual detection for this
                            // channel only.
                            automatic = minSlope != "65535";

                            // automatic also gates the NoiseFactor, PercentMaxPeak and
                            // MaxPeakMeasure rows until the next MinimumSlope.
                            if (automatic)
                            {
                                AddGridRow(bandDetectGrid, "Automatic Detection:", "Yes");
                                AddGridRow(bandDetectGrid, "Minimum Band Slope:", minSlope);
                            }
                            else
                            {
                                AddGridRow(bandDetectGrid, "Automatic Detection:", "No");
                            }
                            break;

                        case "NoiseFactor":
                            if (automatic)
                            {
                                AddGridRow(bandDetectGrid, "Band Noise Factor:", GetElementValue(reader));
                            }
                            break;

                        case "PercentMaxPeak":
                            if (automatic)
                            {
                                AddGridRow(bandDetectGrid, "Percentage Maximum Peak:", GetElementValue(reader));
                            }
                            break;

                        case "MaxPeakMeasure":
                            if (automatic)
                            {
                                AddGridRow(bandDetectGrid, "Maximum Peak Measure:", GetElementValue(reader));
                            }
                            break;

                        case "EdgeMethod":
                            edgeMethod = GetElementValue(reader);
                            AddGridRow(bandDetectGrid, "Edge Detection Method:", edgeMethod);
                            break;

                        case "EdgeParameter":
                            // Edge methods other than these two add no parameter row.
                            if (edgeMethod == "Fixed Width")
                            {
                                AddGridRow(bandDetectGrid, "Fixed Width pixels:", GetElementValue(reader));
                            }
                            else if (edgeMethod == "Percentage")
                            {
                                AddGridRow(bandDetectGrid, "Percentage:", GetElementValue(reader));
                            }
                            break;

                        case "BandsEdited":
                            // The comparison is exact, so any text other than "True", including
                            // "true", shows No.
                            if (GetElementValue(reader) == "True")
                            {
                                AddGridRow(bandDetectGrid, "Band Positions Edited:", "Yes");
                            }
                            else
                            {
                                AddGridRow(bandDetectGrid, "Band Positions Edited:", "No");
                            }
                            break;

                        case "AdditionalLaneData":
                            // Consumes elements up to and including the next ChannelLane, so this
                            // loop does not see that element.
                            ReadAdditionalLaneData(reader);
                            break;

                        //
                        // have found a band
                        //
                        case "Band":
                            // Only records that bands exist; band values are read later, in
                            // ReadBandData's own pass.
                            bands = true;
                            break;

                        //
                        // have found end of lane - end processing
                        //
                        case "NumberOfRefLaneChanges":
                            end = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one summaryGrid row per Value element, titled by schemaTitles in order. A Data
        /// element decides whether the following Value's text is shown or left empty. For example,
        /// Data "True" then Value "5" writes "Operator:" with 5, while Data "False" writes
        /// "Operator:" with an empty cell. schemaTitles must hold at least as many entries as there
        /// are Value elements, since indexing past its end throws ArgumentOutOfRangeException.
        /// </summary>
        private void ReadAdditionalLaneData(XmlTextReader reader)
        {
            int valueIndex = 0;
            bool data = false;
            // The flag is tested before Read, so the loop stops on the ChannelLane element itself
            // and reads nothing past it.
            bool local = false;

            // Read all the additional data now - only use ones added in the addition data schema stored on the software.
            // The user may not want all the ones recorded in the data file to be on the report.
            // This could happen in the extreme case that they changed their additional data schema
            while (!local && reader.Read())
            {
                // **********************************************
                // Add Additional Lane Data
                // **********************************************
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string rowValue;

                    switch (reader.Name)
                    {
                        case "Data":
                            data = GetElementValue(reader) == "True";
                            break;

                        case "Value":
                            rowValue = string.Empty;

                            if (data)
                            {
                                rowValue = GetElementValue(reader);
                            }
                            AddGridRow(summaryGrid, schemaTitles[valueIndex].ToString(), rowValue);
                            valueIndex++;
                            break;

                        case "ChannelLane":
                            local = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a "Channel n" label row to a parameter grid for multi-channel data, with a blank
        /// spacer row before every channel after the first.
        /// </summary>
        private void AddChannelHeader(IGrid grid, int channelIndex)
        {
            // Only include for multichannel processed XML
            if (numberChannels == 1)
            {
                return;
            }

            // Add gap for all but first
            if (channelIndex > 1)
            {
                AddGridRow(grid, " ", string.Empty);
            }

            AddChannelGridRow(grid, string.Format(CultureInfo.InvariantCulture, "Channel {0}", channelIndex));
        }

        /// <summary>
        /// Reads forward to the first Number element with a non-empty value and returns it, parsed
        /// with the invariant culture. Callers use it right after a Lane element, so the lane's own
        /// Number must come before any band Number inside that lane.
        /// </summary>
        private static int FindLaneInXmlFile(XmlTextReader reader)
        {
            string laneNumber = string.Empty;
            while (laneNumber.Length == 0 && reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Number":
                            laneNumber = GetElementValue(reader);
                            break;
                    }
                }
            }
            return Convert.ToInt32(laneNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Separate pass over the file for one lane, which finds the lane the same way
        /// AddLaneSummary does and hands it to ReadLane to add band rows. Returns false when the
        /// file is malformed or missing, and true otherwise; rows added before a failure are kept.
        /// </summary>
        public bool ReadBandData(int laneNumber)
        {
            bool skipReferenceLane = false;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {
                        // **********************************************
                        // Add band attributes for Lane
                        // **********************************************
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "ReferenceLane":
                                    skipReferenceLane = true;
                                    break;

                                case "Lane":
                                    if (skipReferenceLane)
                                    {
                                        skipReferenceLane = false;
                                        continue;
                                    }
                                    if (FindLaneInXmlFile(reader) == laneNumber)
                                    {
                                        ReadLane(reader);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // User Canceled Out
                return false;
            }
            catch (FileNotFoundException)
            {
                // File No Longer Available
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks one lane until MatchedRefLaneName, counting ChannelLane elements from 1. Each band
        /// gets its channel number and whether it is the first band in that channel. For example,
        /// two bands in channel 1 and one in channel 2 are labelled "Channel 1", blank, then
        /// "Channel 2".
        /// </summary>
        private void ReadLane(XmlTextReader reader)
        {
            int channelIndex = 0;
            bool firstBand = true;
            bool end = false;

            while (reader.Read() && !end)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ChannelLane":
                            channelIndex++;

                            // Channel 1 already starts with firstBand true from its initial value,
                            // so only later channels need it set again.
                            if (channelIndex > 1)
                            {
                                 firstBand = true;
                            }
                            break;

                        case "Band":
                            ReadBand(reader, channelIndex, firstBand);
                            firstBand = false;
                            break;

                        case "MatchedRefLaneName":      // Used to spot end of lane
                            end = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one band's elements until MatchEdited, then writes one cell per title in
        /// LaneTableColumns. Numbers are parsed with the invariant culture and shown with the
        /// current culture, so 12.5 prints as 12.50 or 12,50 depending on the machine's culture.
        /// Elements missing from the band leave an empty string or zero.
        /// </summary>
        private void ReadBand(XmlTextReader reader, int channelIndex, bool firstBand)
        {
            string number = string.Empty;
            string name = string.Empty;
            string pID = string.Empty;
            string position = string.Empty;
            string positionMM = string.Empty;
            string positionInch = string.Empty;
            string xCoord = string.Empty;
            string yCoord = string.Empty;
            string area = string.Empty;
            string calibrationCurveName = string.Empty;
            string pickID = string.Empty;
            string pickCoord = string.Empty;
            string gaussianVolume = string.Empty;
            string percentage = string.Empty;
            string percentageCalibrated = string.Empty;
            string percentageNormalised = string.Empty;
            string normalisedVolume = string.Empty;
            string calibratedVolume = string.Empty;
            string lanePercentage = string.Empty;
            string molecularSize = string.Empty;
            string rfValue = string.Empty;
            double peakHeight = 0;
            double peakHeightBackground = 0;
            double rawVolume = 0;
            double rawVolumeBackground = 0;
            double widthHalfMax = 0;
            int leftEdge = 0;
            int rightEdge = 0;
            bool end = false;

            while (reader.Read() && !end)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Number":
                            number = GetElementValue(reader);
                            break;

                        case "Name":
                            name = GetElementValue(reader);
                            break;

                        case "PID":
                            pID = GetElementValue(reader);
                            break;

                        case "PixelPosition":
                            position = GetElementValue(reader);
                            break;

                        case "PixelPositionMM":
                            double x = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            // Values of -1 or less show "-": -1 gives "-", and 3.2 gives "3.20".
                            positionMM = x > -1 ? x.ToString("#0.00", CultureInfo.CurrentCulture) : "-";
                            break;

                        case "PixelPositionInch":
                            double y = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            positionInch = y > -1 ? y.ToString("#0.00", CultureInfo.CurrentCulture) : "-";
                            break;

                        case "XCoord":
                            xCoord = GetElementValue(reader);
                            break;

                        case "YCoord":
                            yCoord = GetElementValue(reader);
                            break;

                        case "PeakHeight":
                            peakHeight = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "PeakHeightBackground":
                            peakHeightBackground = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "Area":
                            area = GetElementValue(reader);
                            break;

                        case "RawVolume":
                            rawVolume = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "RawVolumeBackground":
                            rawVolumeBackground = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "GaussianVolume":
                            double gaussian = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            gaussianVolume = gaussian.ToString("#0.00", CultureInfo.CurrentCulture);
                            break;

                        case "CalibratedVolume":
                            double calibratedVol = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            // Uses the same -1 cut-off as the positions.
                            calibratedVolume = calibratedVol > -1 ? calibratedVol.ToString("#0.00", CultureInfo.CurrentCulture) : "-";
                            break;

                        case "NormalisedVolume":
                            double normalisedVol = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            normalisedVolume = normalisedVol.ToString("#0.00", CultureInfo.CurrentCulture);
                            break;

                        case "Rf":
                            double rf = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            rfValue = rf.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;

                        case "MolecularSize":
                            double molecSize = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            // Here the cut-off is zero: any negative size shows "-", while 0 shows
                            // "0.000".
                            molecularSize = molecSize >= 0 ? molecSize.ToString("#0.000", CultureInfo.CurrentCulture) : "-";
                            break;

                        case "BandPer":
                            double bandPer = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            percentage = bandPer.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;

                        case "BandPerCalibrated":
                            double bandPerCalib = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            percentageCalibrated = bandPerCalib.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;

                        case "BandPerNormalised":
                            double bandPerNormd = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            percentageNormalised = bandPerNormd.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;

                        case "LanePer":
                            double lanePer = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            lanePercentage = lanePer.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;

                        case "CalibrationCurve":
                            calibrationCurveName = GetElementValue(reader);
                            // A curve name of "-1" is shown as "-".
                            if (calibrationCurveName == "-1")
                            {
                                calibrationCurveName = "-";
                            }
                            break;

                        case "PickID":
                            pickID = GetElementValue(reader);
                            break;

                        case "PickCoord":
                            pickCoord = GetElementValue(reader);
                            break;

                        case "WidthHalfMax":
                            widthHalfMax = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "LeftEdge":
                            leftEdge = Convert.ToInt32(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "RightEdge":
                            rightEdge = Convert.ToInt32(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        // End of band
                        case "MatchEdited":
                            end = true;
                            break;

                        default:
                            break;
                    }
                }
            }

            //
            // Add row to each band table
            //
            AddBandRows(channelIndex, firstBand, number);
            // columnCount follows each title's position in LaneTableColumns, which lets
            // AddTableValue find the grid AddBandTable gave that header. A title that matches no
            // case below adds no cell, but still advances the count.
            int columnCount = 0;
            foreach (string tmp in reportParams.LaneTableColumns)
            {
                string tmpColumnTitle = tmp;

                // Titles holding "Norm'd Vol(" or "Calib Vol(" both show the calibrated volume.
                // The bare title "Norm'd Vol" does not match here and shows the normalised volume
                // below.
                if (tmp.Contains("Norm'd Vol("))
                {
                    tmpColumnTitle = "Calib Vol";
                }
                else if (tmp.Contains("Calib Vol("))
                {
                    tmpColumnTitle = "Calib Vol";
                }

                // After the mapping above, any title holding "pI" or "Base" shows the molecular
                // size. The match is case-sensitive, so "PID" is not caught and keeps its own
                // case.
                if (tmpColumnTitle.Contains("pI"))
                {
                    tmpColumnTitle = "MW";
                }
                else if (tmpColumnTitle.Contains("Base"))
                {
                    tmpColumnTitle = "MW";
                }

                switch (tmpColumnTitle)
                {
                    case "Volume(IOD)":
                    case "Volume":
                        AddTableValue(columnCount, rawVolume.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "Gaussian Vol(IOD)":
                    case "Gaussian Vol":
                        AddTableValue(columnCount, gaussianVolume);
                        break;

                    case "Position":
                        AddTableValue(columnCount, position);
                        break;

                    case "Position (mm)":
                        AddTableValue(columnCount, positionMM);
                        break;

                    case "Position (Inches)":
                        AddTableValue(columnCount, positionInch);
                        break;

                    case "Area":
                        AddTableValue(columnCount, area);
                        break;

                    case "Band %":
                        AddTableValue(columnCount, percentage);
                        break;

                    case "Band %(Calib)":             // Now obsolete as band % always appears for each set of data that is added so won't get here
                    case "Band %(Norm)":
                        AddTableValue(columnCount, percentageCalibrated);
                        break;

                    // Now obsolete as band % always appears for each set of data that is added so won't get here
                    case "Band %(Norm'd)":
                        AddTableValue(columnCount, percentageNormalised);
                        break;

                    case "X Coord (pels)":
                        AddTableValue(columnCount, xCoord);
                        break;

                    case "Y Coord (pels)":
                        AddTableValue(columnCount, yCoord);
                        break;

                    case "Lane %":
                        AddTableValue(columnCount, lanePercentage);
                        break;

                    case "Peak Height(OD)":
                    case "Peak Height":
                        AddTableValue(columnCount, peakHeight.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "Peak+BkGnd(OD)":
                    case "Peak+BkGnd":
                        // Peak plus its background, summed before formatting: 120.5 and 10.25 give
                        // "130.75".
                        double pkBg = peakHeight + peakHeightBackground;
                        AddTableValue(columnCount, pkBg.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "Rf":
                        AddTableValue(columnCount, rfValue);
                        break;

                    case "Name":
                        AddTableValue(columnCount, name);
                        break;

                    case "PID":
                        AddTableValue(columnCount, pID);
                        break;

                    case "Vol+BkGnd(IOD)":
                    case "Vol+BkGnd":
                        // Raw volume plus its background volume, summed before formatting.
                        double volBg = rawVolume + rawVolumeBackground;
                        AddTableValue(columnCount, volBg.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "BkGnd(IOD)":
                    case "BkGnd":
                        AddTableValue(columnCount, rawVolumeBackground.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "Norm'd Vol":
                        AddTableValue(columnCount, normalisedVolume);
                        break;

                    case "Calib Vol":
                        AddTableValue(columnCount, calibratedVolume);
                        break;

                    case "Calib Curve":
                        AddTableValue(columnCount, calibrationCurveName);
                        break;

                    case "Pick ID":
                        AddTableValue(columnCount, pickID);
                        break;

                    case "Pick Coords":
                        AddTableValue(columnCount, pickCoord);
                        break;

                    case "MW":
                    case "MW (kd)":
                    case "MW (kDa)":
                    case "pI":
                        AddTableValue(columnCount, molecularSize);
                        break;

                    case "FWHM":
                    case "FWHM (mm)":
                        // Converts pixels to millimetres when tiffPixelsPerMeter is set: 8 pixels
                        // at 20000 per metre give 8 × 1000 / 20000 = 0.40.
                        if (tiffPixelsPerMeter > 0)
                        {
                            widthHalfMax = widthHalfMax * 1000 / tiffPixelsPerMeter;            // require mm's
                        }
                        AddTableValue(columnCount, widthHalfMax.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;

                    case "Width":
                    case "Width (mm)":
                        // Edge difference in pixels: a right edge of 130 and a left edge of 120
                        // give 10.
                        double width = rightEdge - leftEdge;            // require pixels
                        if (tiffPixelsPerMeter > 0)
                        {
                            // The 1000d forces double arithmetic, because both edges are int; 10
                            // pixels at 20000 per metre give 0.50, where integer division would
                            // give 0.
                            width = (rightEdge - leftEdge) * 1000d / tiffPixelsPerMeter;         // require mm's
                        }
                        AddTableValue(columnCount, width.ToString("#0.00", CultureInfo.CurrentCulture));
                        break;
                }

                columnCount++;
            }
        }

        /// <summary>
        /// Starts a new row in each band grid that exists, writing the channel cell and band number
        /// first. This lines the value cells from AddTableValue up after the prefix headers.
        /// </summary>
        private void AddBandRows(int channelIndex, bool firstBand, string number)
        {
            row1 = bandTableGrid1.AddRow();
            AddChannelValue(channelIndex, firstBand, row1);
            AddValue(row1, number);

            if (reportParams.LaneTableColumns.Length > columnsPerTable)
            {
                row2 = bandTableGrid2.AddRow();
                AddChannelValue(channelIndex, firstBand, row2);
                AddValue(row2, number);
            }

            if (reportParams.LaneTableColumns.Length > columnsPerTable * 2)
            {
                row3 = bandTableGrid3.AddRow();
                AddChannelValue(channelIndex, firstBand, row3);
                AddValue(row3, number);
            }

            if (reportParams.LaneTableColumns.Length > columnsPerTable * 3)
            {
                row4 = bandTableGrid4.AddRow();
                AddChannelValue(channelIndex, firstBand, row4);
                AddValue(row4, number);
            }
        }

        /// <summary>
        /// Fills the Channel prefix cell of a band row for multi-channel data. The first band of a
        /// channel gets the channel label and the rest get a single space, so every row keeps the
        /// same cell count.
        /// </summary>
        private void AddChannelValue(int channelIndex, bool firstBand, IRow row)
        {
            // Only include for multichannel processed XML
            if (numberChannels == 1)
            {
                return;
            }

            // Add Channel index for first band only
            if (firstBand)
            {
                AddValue(row, string.Format(CultureInfo.InvariantCulture, "Channel {0}", channelIndex));
            }
            else
            {
                AddValue(row, " ");
            }
        }

        /// <summary>
        /// Sends a cell to row1 to row4 using the same thresholds AddBandTable used for the
        /// headers; with 7 per table, title position 9 goes to row2.
        /// </summary>
        private void AddTableValue(int columnCount, string value)
        {
            if (columnCount < columnsPerTable)
            {
                AddValue(row1, value);
            }
            else if (columnCount < columnsPerTable * 2)
            {
                AddValue(row2, value);
            }
            else if (columnCount < columnsPerTable * 3)
            {
                AddValue(row3, value);
            }
            else
            {
                AddValue(row4, value);
            }
        }

        /// <summary>
        /// Summary-page pass: every lane except the one following a ReferenceLane gets one row in
        /// each lane grid through ReadLaneForGel. Returns false on a malformed or missing file,
        /// keeping the rows already added.
        /// </summary>
        public bool ReadLaneData()
        {
            bool skipReferenceLane = false;

            try
            {
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {
                        // **********************************************
                        // Add lane attributes
                        // **********************************************
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "ReferenceLane":
                                    skipReferenceLane = true;
                                    break;

                                case "Lane":
                                    if (skipReferenceLane)
                                    {
                                        skipReferenceLane = false;
                                        continue;
                                    }

                                    ReadLaneForGel(reader);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // User Canceled Out
                return false;
            }
            catch (FileNotFoundException)
            {
                // File No Longer Available
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one lane's rows for the per-channel lane grids. Each ChannelLane after the first
        /// writes the totals gathered so far into the current row, then opens a row in the next
        /// grid. For example, channel 1 with bands of raw volume 10, 20 and 30, then channel 2 with
        /// one band of 5, gives 3 bands and 60.00 in grid 1 and 1 band and 5.00 in grid 2.
        /// </summary>
        private void ReadLaneForGel(XmlTextReader reader)
        {
            double volume = 0;
            string name = string.Empty;
            double laneVolume = 0;
            int channelIndex = 0;           // Counter to increment for each channelLane in the lane
            bool end = false;
            int numberBands = 0;
            IRow row;

            row = laneTableGrid1.AddRow();

            while (reader.Read() && !end)
            {
                // **********************************************
                // Add lane for Gel
                // **********************************************
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ChannelLane":
                            channelIndex++;

                            // Channel 1 needs no action because its row was opened before the
                            // loop. This relies on a lane holding no more ChannelLane elements
                            // than numberChannels, since grid n exists only when numberChannels is
                            // at least n.
                            switch (channelIndex)
                            {
                                case 2:

                                    AddLaneRow(row, name, numberBands, volume, laneVolume);

                                    row = laneTableGrid2.AddRow();
                                    break;

                                case 3:

                                    AddLaneRow(row, name, numberBands, volume, laneVolume);

                                    row = laneTableGrid3.AddRow();
                                    break;

                                case 4:

                                    AddLaneRow(row, name, numberBands, volume, laneVolume);

                                    row = laneTableGrid4.AddRow();
                                    break;
                            }

                            // Band count and volume restart for each channel, while name and lane
                            // volume keep the last value read until replaced.
                            numberBands = 0;
                            volume = 0;
                            break;

                        case "LaneName":
                            name = GetElementValue(reader);
                            break;

                        case "TotalRawLaneVolume":
                            laneVolume = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "Band":
                            // The static ReadBand consumes the band up to MatchEdited and returns
                            // its raw volume, or 0 if it has none.
                            volume += ReadBand(reader);
                            numberBands++;
                            break;

                        case "MatchedRefLaneName":      // Used to spot end of lane
                            end = true;
                            break;
                    }
                }
            }

            // Writes the last channel's row, or the only row for single-channel data.
            AddLaneRow(row, name, numberBands, volume, laneVolume);
        }

        /// <summary>
        /// Writes the four lane cells, the name through AddValueLeft and the numbers formatted with
        /// the current culture; a volume of 60 shows "60.00".
        /// </summary>
        private static void AddLaneRow(IRow row, string name, IConvertible numberBands, IFormattable volume, IFormattable laneVolume)
        {
            AddValueLeft(row, name);
            AddValue(row, numberBands.ToString(CultureInfo.CurrentCulture));
            AddValue(row, volume.ToString("#0.00", CultureInfo.CurrentCulture));
            AddValue(row, laneVolume.ToString("#0.00", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Lighter band reader for the summary page: it keeps only RawVolume, parsed with the
        /// invariant culture, and stops at the same MatchEdited marker as the full ReadBand.
        /// </summary>
        private static double ReadBand(XmlTextReader reader)
        {
            double raw = 0;
            bool end = false;

            while (reader.Read() && !end)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "RawVolume":
                            raw = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            break;

                        case "MatchEdited":
                            end = true;
                            break;
                    }
                }
            }
            return raw;
        }

        #endregion

    }
}
