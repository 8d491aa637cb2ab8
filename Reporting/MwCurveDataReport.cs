/*
 * Builds a PDF report of one lane's molecular-weight curve results from an experiment XML file.
 * CreateReport runs its steps in a fixed order. AddLaneSummary streams the file once to fill the
 * title and the summary, background and band-detection grids, and sets the bands flag.
 * AddBandTable reads that flag to decide whether to add the band table, and ReadBandData then
 * streams the file a second time to add one table row per band of the chosen channel. Both passes
 * pick a lane the same way: they skip the Lane that follows a ReferenceLane element and compare
 * each other lane's Number with reportParams.LaneNumber.
 */
namespace Reporting {

    using System;
    using System.Collections;
    using System.Xml;
    using System.IO;
    using System.Globalization;
    using Siberix.Graphics;
    using Siberix.Report;
    using Siberix.Report.Grid;
    using Siberix.Report.Text;

    /// <summary>
    /// MW curve data report
    /// </summary>
    class MwCurveDataReport: DataReport {
        /// <summary>
        /// Both arguments go straight to DataReport; the fields below are filled later, while
        /// CreateReport runs.
        /// </summary>
        public MwCurveDataReport( ReportParameters reportParams, string logoFileName ): base( reportParams, logoFileName ) {
        }

        /// <summary>
        /// Create the report.
        /// </summary>
	    public string CreateReport() {
		    InitialiseReport();

		    CheckNumberChannels();
		    // The order of these calls matters: AddLaneSummary sets bands, which AddBandTable
		    // reads, and AddBandTable creates bandTableGrid, which ReadBandData fills through
		    // ReadBand.
		    AddLaneSummary();
		    AddMwGraphImage();
		    AddBandTable();
		    ReadBandData();

		    // Publish created report to PDF file.
		    string filename = string.Format( CultureInfo.InvariantCulture, "{0}_MW_Lane{1}.pdf",
		    		Path.GetFileNameWithoutExtension(reportParams.ExperimentFileName), reportParams.LaneNumber );
		    // For example, an experiment file gel1.xml with LaneNumber 3 gives gel1_MW_Lane3.pdf
		    // in the experiment file's directory, before numberedFilename is applied.
		    filename = numberedFilename( Path.Combine(Path.GetDirectoryName(reportParams.ExperimentFileName), filename) );
		    report.Publish( filename, FileFormat.Pdf );
		    // The returned path is the one passed to Publish, so the caller can open the published
		    // file.
		    return filename;
	    }

        /// <summary>
        /// Add the Mw Graph image to the report.
        /// </summary>
	    private void AddMwGraphImage()
	    {
		    AddGap();
		    // Only the first entry of BitmapFileNames is used, so it must hold at least one file
		    // name or the indexer throws.
		    Image image = new Image(reportParams.BitmapFileNames[0]);
		    // Display main section image.
		    section.AddImage( image );
	    }

	    /// <summary>
	    /// Set by ReadLaneOnly when any Band element appears in the selected lane, for any channel;
	    /// AddBandTable skips the whole table while it is false.
	    /// </summary>
	    bool bands = false;
        /// <summary>
        /// Created by AddResultsGrid in AddLaneSummary, then filled by ReadLaneOnly and
        /// ReadAdditionalLaneData.
        /// </summary>
        private IGrid summaryGrid;
        /// <summary>
        /// These two grids are created only when reportParams.AnalysisParameters is true.
        /// </summary>
        private IGrid backgroundGrid;
        private IGrid bandDetectGrid;
        /// <summary>
        /// Holds the "Name:" labels from ReadSchemaTitles in file order; ReadAdditionalLaneData
        /// pairs them with Value elements by position.
        /// </summary>
        readonly ArrayList schemaTitles = new ArrayList();

        /// <summary>
        /// Add the table skeleton for the band table.
        /// </summary>
        private void AddBandTable() {

            // With no bands found, neither the page break nor the table is added, and
            // bandTableGrid stays unassigned.
            if( !bands ) {
                return;
            }

            // The band table always starts on a new page.
            section.AddPageBreak();

            IText text = section.AddText();
            text.Style = subTitleStyle;
            text.AddContent( Properties.Resources.BandTableTitle );

            bandTableGrid = section.AddGrid();
            // The header row repeats on each page the table spans.
            bandTableGrid.Header.Repeat = true;

            // The column order must match the order in which ReadBand calls AddValue for each row.
            AddColumn( bandTableGrid, "Band No" );
            AddColumn( bandTableGrid, "Position" );
            AddColumn( bandTableGrid, "Rf" );
            AddColumn( bandTableGrid, "Entered MW" );
            AddColumn( bandTableGrid, "Calculated MW" );
            AddColumn( bandTableGrid, "Difference" );
        }

        /// <summary>
        /// Assigned only by AddBandTable; ReadBand appends one row to it per band.
        /// </summary>
        IGrid bandTableGrid;

        /// <summary>
        /// Sequentially read the experiment file looking for the reference lane or the specified lane.
        /// Note that this is a little awkward given that the XML data is stored in a vertical (on disk) fashion.
        /// </summary>
        private void AddLaneSummary() {
            AddGap();

            IText text = section.AddText();
            // The text starts empty; its content is added later, when the BaseName or GelFileName
            // element is reached.
            text.Style = titleStyle;

            // Each AddResultsGrid call assigns the grid through its out parameter, so the fields
            // are set before the file is read.
            AddResultsGrid(out summaryGrid, "Summary");
            if (reportParams.AnalysisParameters) {
                AddResultsGrid(out backgroundGrid, "Background");
                AddResultsGrid(out bandDetectGrid, "Band Detection");
            }

            // Marks that a ReferenceLane element was seen, so that the next Lane element (the
            // reference lane) is skipped.
            bool refLane = false;
            // Only XmlException and FileNotFoundException are caught; on either one, the summary
            // keeps the rows added so far and CreateReport goes on to the next step.
            try {
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName)) {
                    // With WhitespaceHandling.None, whitespace-only nodes between elements are not
                    // returned by Read.
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element) {
                            switch (reader.Name) {

                                case "BaseName":
                                    // The numberChannels > 1 and < 2 tests are complementary, so
                                    // only one of BaseName and GelFileName supplies the title. The
                                    // channel is shown one-based: Channel 0 is printed as 1.
                                    if (numberChannels > 1) {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, global::Reporting.Properties.Resources.MWCurveDataReportTitleForDS,
                                            GetElementValue(reader),
                                            reportParams.LaneNumber, reportParams.Channel + 1));
                                    }
                                    break;

                                case "GelFileName":
                                    if (numberChannels < 2) {
                                        text.AddContent(string.Format(CultureInfo.InvariantCulture, global::Reporting.Properties.Resources.MWCurveDataReportTitle,
                                            GetElementValue(reader), reportParams.LaneNumber));
                                    }
                                    break;

                                case "LaneDataSchema":
                                    ReadSchemaTitles(reader);
                                    break;

                                case "ReferenceLane":
                                    refLane = true;
                                    break;

                                case "Lane":
                                    // The flag is cleared here, so only the first Lane after a
                                    // ReferenceLane is skipped and later lanes are checked.
                                    if (refLane) {
                                        // Don't look at the ref lane.
                                        refLane = false;
                                        break;
                                    }
                                    // FindLaneInXmlFile moves the reader forward to the lane's
                                    // Number element, and ReadLaneOnly carries on from that
                                    // position inside the same lane.
                                    if (FindLaneInXmlFile(reader) == reportParams.LaneNumber) {
                                        ReadLaneOnly(reader);
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (XmlException) {
                
            } catch (FileNotFoundException) {

            }
            
        }

        /// <summary>
        /// Read the additional lane data schema.
        /// </summary>
        /// <param name="reader">The XML file stream.</param>
        private void ReadSchemaTitles( XmlTextReader reader ) {
            // Once a FromDatabase element has been seen, every later Name element becomes a title;
            // Name elements before it are ignored.
            bool fromDatabase = false;
            bool done = false;
            // Reading stops at the NumberOfGels element, which ends the schema section for this
            // method.
            while( reader.Read() && !done ) {
                if( reader.NodeType == XmlNodeType.Element ) {
                    switch( reader.Name ) {
                        case "FromDatabase":
                            fromDatabase = true;
                            break;

                        case "Name":
                            string name = GetElementValue( reader );
                            if( name != null && fromDatabase ) {
                                // For example, a Name of "Batch" is stored as "Batch:" for use as
                                // a summary row label.
                                schemaTitles.Add( string.Format( CultureInfo.InvariantCulture, "{0}:", name ));
                            }
                            break;

                        case "NumberOfGels":
                            done = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Read the specified lane to populate the report.
        /// </summary>
        /// <param name="reader">The XML file stream.</param>
        private void ReadLaneOnly( XmlTextReader reader ) {

            // Once a MinimumSlope of 65535 clears this flag, it stays false for the rest of the
            // lane, and the noise, percentage and peak rows are left out.
            bool bandsEditable = true;
            string method = String.Empty;
            string edgeDetect = string.Empty;
            string value = string.Empty;
            // Counts channels within the lane. It is incremented after each BandsEdited element,
            // so with Channel 1 only the settings between the first and second BandsEdited are
            // reported.
            int channelNumber = 0;
            bool done = false;

            while( reader.Read() && !done ) {
                if( reader.NodeType == XmlNodeType.Element ) {
                    switch( reader.Name ) {
                        case "LaneName":
                            AddGridRow(summaryGrid, "Name:", GetElementValue(reader));
                            // ApprovedValue 2 with any user name other than "dummy" adds the full
                            // approval rows. Value 2 otherwise adds only the version and status,
                            // and value 1 reports Unapproved with the current worker. Any other
                            // value adds only the Name row.
                            if (reportParams.ApprovedValue == 2 && reportParams.ApprovedUserName != "dummy")
                            {
                                AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                AddGridRow(summaryGrid, "Approval Status:", "Approved");
                                AddGridRow(summaryGrid, "Data Creator:", reportParams.CheckInUser);
                                AddGridRow(summaryGrid, "Date Created:", reportParams.CheckInDate);
                                AddGridRow(summaryGrid, "Approved By:", reportParams.ApprovedUserName);
                                AddGridRow(summaryGrid, "Approval Date:", reportParams.ApprovedDate);
                            }
                            else if (reportParams.ApprovedValue == 2)
                            {
                                if (reportParams.ApprovedVersion != null)
                                {
                                    AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                }
                                AddGridRow(summaryGrid, "Approval Status:", "Approved");
                            }
                            else if (reportParams.ApprovedValue == 1)
                            {
                                if (reportParams.ApprovedVersion != null)
                                {
                                    AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                                }
                                if (reportParams.ApprovedUserName != null)
                                {
                                    AddGridRow(summaryGrid, "Currently Worked On By:", reportParams.ApprovedUserName);
                                }
                                AddGridRow(summaryGrid, "Approval Status:", "Unapproved");
                            }
                            break;
                        case "ReportNotes":
                            value = GetElementValue(reader);
                            if (value != null)
                            {
                                AddGridRow(summaryGrid, "General Notes:", value);
                            }
                            break;
                        case "Method":
                            if (channelNumber == reportParams.Channel)
                            {
                                method = GetElementValue(reader);
                                // The stored method name "Rolling Disc" is shown as "Rolling
                                // Ball". method is kept for the RollingBallRadius, ValleySlope and
                                // BackgroundRectangle cases below.
                                if (method == "Rolling Disc")
                                {
                                    AddGridRow(backgroundGrid, "Background Type:", "Rolling Ball");
                                }
                                else
                                {
                                    AddGridRow(backgroundGrid, "Background Type:", method);
                                }
                            }
                            break;
                        case "RollingBallRadius":
                            // A parameter row appears only if the Method element read earlier for
                            // this channel names the matching method.
                            if (channelNumber == reportParams.Channel && method == "Rolling Disc")
                            {
                                AddGridRow(backgroundGrid, "Rolling Ball Radius:", GetElementValue(reader));
                            }
                            break;
                        case "ValleySlope":
                            if (channelNumber == reportParams.Channel && method == "Valley to Valley")
                            {
                                AddGridRow(backgroundGrid, "Valley Slope:", GetElementValue(reader));
                            }
                            break;
                        case "BackgroundRectangle":
                            if (channelNumber == reportParams.Channel && (method == "Image Rectangle" || method == "Image Stripe"))
                            {
                                AddGridRow(backgroundGrid, "Rectangle:", GetRectangleValues(reader));
                            }
                            break;
                        case "MinimumSlope":
                            if (channelNumber == reportParams.Channel)
                            {
                                value = GetElementValue(reader);
                                // A value of exactly "65535" reports Automatic Detection as No and
                                // hides the minimum slope value.
                                if (value == "65535")
                                {
                                    bandsEditable = false;
                                }
                                if (bandsEditable)
                                {
                                    AddGridRow(bandDetectGrid, "Automatic Detection:", "Yes");
                                    AddGridRow(bandDetectGrid, "Minimum Band Slope:", value);
                                }
                                else
                                {
                                    AddGridRow(bandDetectGrid, "Automatic Detection:", "No");
                                }
                            }
                            break;
                        case "NoiseFactor":
                            if (channelNumber == reportParams.Channel && bandsEditable)
                            {
                                AddGridRow(bandDetectGrid, "Band Noise Factor:", GetElementValue(reader));
                            }
                            break;
                        case "PercentMaxPeak":
                            if (channelNumber == reportParams.Channel && bandsEditable)
                            {
                                AddGridRow(bandDetectGrid, "Percentage Maximum Peak:", GetElementValue(reader));
                            }
                            break;
                        case "MaxPeakMeasure":
                            if (channelNumber == reportParams.Channel && bandsEditable)
                            {
                                AddGridRow(bandDetectGrid, "Maximum Peak Measure:", GetElementValue(reader));
                            }
                            break;
                        case "EdgeMethod":
                            if (channelNumber == reportParams.Channel)
                            {
                                edgeDetect = GetElementValue(reader);
                                AddGridRow(bandDetectGrid, "Edge Detection Method:", edgeDetect);
                            }
                            break;
                        case "EdgeParameter":
                            if (channelNumber == reportParams.Channel)
                            {
                                // The label depends on the EdgeMethod read earlier for this
                                // channel; any other method adds no parameter row.
                                if (edgeDetect == "Fixed Width")
                                {
                                    AddGridRow(bandDetectGrid, "Fixed Width pixels:", GetElementValue(reader));
                                }
                                else if (edgeDetect == "Percentage")
                                {
                                    AddGridRow(bandDetectGrid, "Percentage:", GetElementValue(reader));
                                }
                            }
                            break;
                        case "BandsEdited":
                            if (channelNumber == reportParams.Channel)
                            {
                                if (GetElementValue(reader) == "True")
                                {
                                    AddGridRow(bandDetectGrid, "Band Positions Edited:", "Yes");
                                }
                                else
                                {
                                    AddGridRow(bandDetectGrid, "Band Positions Edited:", "No");
                                }
                            }
                                // The counter advances for every channel's BandsEdited element,
                                // not only for the selected channel, so later channels are told
                                // apart.
                                channelNumber++;
                            break;
                        case "AdditionalLaneData":
                                    // Reads the Data/Value pairs up to the next ChannelLane
                                    // element, adding them to the summary grid.
                                    ReadAdditionalLaneData(reader);
                            break;
                        case "Band":
                            // Only sets the flag; the band values themselves are read in the
                            // second pass, by ReadBand.
                            bands = true;
                            break;
                        case "NumberOfRefLaneChanges":
                            // NumberOfRefLaneChanges ends the lane section that this method
                            // handles.
                            done = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one summary row per Value element, labelled with the next entry in schemaTitles,
        /// until a ChannelLane element is reached.
        /// </summary>
        private void ReadAdditionalLaneData(XmlTextReader reader)
        {
            // schemaTitles must hold at least as many entries as there are Value elements, or the
            // ArrayList indexer throws.
            int schemaNumber = 0;
            bool valueExists = false;
            string data = "";
            bool done = false;

            while (!done && reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Data":
                            // The Data flag decides whether the next Value is shown. With titles
                            // "Batch:" and "Donor:", Data True/Value "A7" and then Data
                            // False/Value give the rows "Batch: A7" and "Donor: " with an empty
                            // value.
                            if (GetElementValue(reader) == "True")
                            {
                                valueExists = true;
                            }
                            else
                            {
                                valueExists = false;
                            }
                            break;

                        case "Value":
                            data = "";
                            if (valueExists)
                            {
                                data = GetElementValue(reader);
                            }
                            AddGridRow(summaryGrid, schemaTitles[schemaNumber].ToString(), data);
                            schemaNumber++;
                            break;

                        case "ChannelLane":
                            // The done test comes before Read, so the loop leaves the reader on
                            // the ChannelLane element.
                            done = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads forward to the first Number element with a non-empty value and returns it as an
        /// integer, leaving the reader inside that lane for the caller.
        /// </summary>
        private static int FindLaneInXmlFile(XmlTextReader reader)
        {
            string laneNumber = string.Empty;
            while (laneNumber.Length == 0 && reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Number")
                    {
                        laneNumber = GetElementValue(reader);
                    }
                }
            }
            // Parsed with the invariant culture, so "12" gives 12 whatever the system locale.
            return Convert.ToInt32(laneNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sequentially read the experiment file looking for the reference lane or the specified lane.
        /// Note that this is a little awkward given the XML data is stored in a vertical (on disk) fashion.
        /// </summary>
        public bool ReadBandData()
        {
            // This is the second pass over the file; it uses the same reference-lane skip and lane
            // match as AddLaneSummary, but only collects bands.
            bool refLane = false;

            try
            {
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "ReferenceLane":
                                    refLane = true;
                                    break;

                                case "Lane":
                                    if (refLane)
                                    {
                                        // Don't look at the ref lane.
                                        refLane = false;
                                        break;
                                    }
                                    if (FindLaneInXmlFile(reader) == reportParams.LaneNumber)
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
                // Returns false on malformed XML or a missing file, after any rows already added
                // to the band table.
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }

            // Returns true when the whole file was read, whether or not the lane was found.
            return true;
        }

        private void ReadLane(XmlTextReader reader)
        {
            // Starts at -1 so that the first ChannelLane element makes it 0; Band elements before
            // any ChannelLane are never read.
            int channelNumber = -1;
            bool done = false;

            while (reader.Read() && !done)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ChannelLane":
                            channelNumber++;
                            break;

                        case "Band":
                            if (channelNumber == reportParams.Channel)
                                ReadBand(reader);
                            break;

                        case "MatchedRefLaneName":
                            // MatchedRefLaneName ends the lane section that this method reads.
                            done = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Read the band data and add to the reports band table.
        /// </summary>
        /// <param name="reader">The XML file stream.</param>
        private void ReadBand(XmlTextReader reader)
        {
            // Stays 0 when the entered size is missing or negative, and 0 makes the difference
            // column show "N/A".
            double enteredMolSize = 0;
            double molSizeFromCurve = 0;
            string bandNumber = string.Empty;
            string position = string.Empty;
            string molSize = string.Empty;
            string rf = string.Empty;
            string mwFromCurve = string.Empty;
            bool done = false;
            IRow currentRow;

            // Fields are collected until the band's MatchEdited element, and the row is added only
            // after that.
            while (reader.Read() && !done)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Number":
                            bandNumber = GetElementValue(reader);
                            break;
                        case "PixelPosition":
                            position = GetElementValue(reader);
                            break;
                        case "Rf":
                            // Values are parsed with the invariant culture but shown in the
                            // current culture: "0.4567" becomes "0.457", or "0,457" where a comma
                            // is the decimal separator.
                            double rfNumber = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            rf = rfNumber.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;
                        case "MolecularSize":
                            enteredMolSize = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            if (enteredMolSize >= 0)
                            {
                                molSize = enteredMolSize.ToString("#0.000", CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                // A negative stored size means no weight was entered. It is shown
                                // as "-", and enteredMolSize is reset to 0 so the difference column shows
                                // "N/A".
                                molSize = "-";
                                enteredMolSize = 0;
                            }
                            break;
                        case "MolecularSizeFromCurve":
                            molSizeFromCurve = Convert.ToDouble(GetElementValue(reader), CultureInfo.InvariantCulture);
                            // Without this element mwFromCurve stays empty, which selects the
                            // first branch below.
                            mwFromCurve = molSizeFromCurve.ToString("#0.000", CultureInfo.CurrentCulture);
                            break;
                        case "MatchEdited":
                            done = true;
                            break;
                    }
                }
            }

            // Six values are added in the column order set by AddBandTable: number, position, Rf,
            // entered, calculated, difference.
            currentRow = bandTableGrid.AddRow();
            AddValue(currentRow, bandNumber);
            AddValue(currentRow, position);
            AddValue(currentRow, rf);
            // When the band has no MolecularSizeFromCurve element, the calculated column shows "-"
            // and the difference is "N/A".
            if (mwFromCurve.Length == 0)
            {
                AddValue(currentRow, molSize);
                AddValue(currentRow, "-");
                AddValue(currentRow, "N/A");
            }
            else
            {
                AddValue(currentRow, molSize);
                AddValue(currentRow, mwFromCurve);
                // An entered size of exactly 0 is treated like a missing one.
                if (enteredMolSize == 0)
                {
                    AddValue(currentRow, "N/A");
                }
                else
                {
                    // For example, 52.5 from the curve and 50 entered give "2.500"; the difference
                    // is positive when the curve value is larger.
                    double difference = molSizeFromCurve - enteredMolSize;
                    AddValue(currentRow, difference.ToString("#0.000", CultureInfo.CurrentCulture));
                }
            }

        }

    }
}
