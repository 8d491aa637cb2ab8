using System;
using System.Xml;
using System.IO;
using System.Globalization;

namespace Reporting
{
    class GelDataReport : DataReport
    {
        // Grids to allow building of the tables
        Siberix.Report.Grid.IGrid summaryGrid;
        Siberix.Report.Grid.IGrid laneTableGrid1;
        Siberix.Report.Grid.IGrid laneTableGrid2;
        Siberix.Report.Grid.IGrid laneTableGrid3;
        Siberix.Report.Grid.IGrid laneTableGrid4;

        #region Operations for Gel Document

        public GelDataReport(ReportParameters reportParams, string logoFileName) : 
            base (reportParams, logoFileName)
        {
        }

        /// <summary>
        /// Order matters. CheckNumberChannels must run before AddSummary and AddLaneTable, because
        /// both branch on numberChannels. AddLaneTable must run before ReadLaneData, because lane
        /// rows are added to the grids it creates.
        /// </summary>
        public string CreateReport()
        {
            InitialiseReport();
            CheckNumberChannels();

            AddSummary();
            AddImages();
            AddLaneTable();

            ReadLaneData();
            // The report is named after the experiment file and written to the same folder. For
            // example, "C:\Data\Exp1.xml" gives "C:\Data\Exp1_Gel.pdf" before numberedFilename is
            // applied.
            string outputFilename = string.Format(CultureInfo.InvariantCulture, "{0}_Gel.pdf", 
                Path.GetFileNameWithoutExtension(reportParams.ExperimentFileName));
            outputFilename = DataReport.numberedFilename(Path.Combine(
                Path.GetDirectoryName(reportParams.ExperimentFileName), outputFilename));
            report.Publish(outputFilename, Siberix.Report.FileFormat.Pdf);

            return outputFilename;
        }

        private void AddImages()
        {
            // Insert a gap into the section
            AddGap();

            // Insert an image into the section
            Siberix.Graphics.Image generatedBitmap  = new Siberix.Graphics.Image(reportParams.ImageBitmapFileName);

            Siberix.Report.IGroup imageGroup = section.AddGroup();
            imageGroup.Alignment.Horizontal = Siberix.Report.Alignment.Center;

            imageGroup.AddImage(generatedBitmap);
        }
        #endregion

        #region Table Generation

        #region Lane Table

        private void AddLaneTable()
        {
            // Insert a gap into the section
            AddGap();

            Siberix.Report.Text.IText laneTableTitle = section.AddText();
            laneTableTitle.Style = DataReport.subTitleStyle;
            // One channel gets a plain title. Several channels get a numbered title for each
            // table, and tables 2 to 4 exist only up to numberChannels. ReadLane relies on this
            // when it moves rows into those grids.
            if (numberChannels > 1)
            {
                laneTableTitle.AddContent(string.Format(CultureInfo.InvariantCulture, 
                    Reporting.Properties.Resources.LaneTableChannelTitle, 1));
            }
            else
            {
                laneTableTitle.AddContent(Reporting.Properties.Resources.LaneTableTitle);
            }
            AddIndividualLaneTable(out laneTableGrid1);

            // Insert a gap into the section if there are multiple channels
            if (numberChannels > 1)
            {
                AddGap();
                Siberix.Report.Text.IText laneTableTitle2 = section.AddText();
                laneTableTitle2.Style = DataReport.subTitleStyle;
                laneTableTitle2.AddContent(string.Format(CultureInfo.InvariantCulture, 
                    Reporting.Properties.Resources.LaneTableChannelTitle,2));
                AddIndividualLaneTable(out laneTableGrid2);
            }

            if (numberChannels > 2)
            {
                AddGap();
                Siberix.Report.Text.IText laneTableTitle3 = section.AddText();
                laneTableTitle3.Style = DataReport.subTitleStyle;
                laneTableTitle3.AddContent(string.Format(CultureInfo.InvariantCulture, 
                    Reporting.Properties.Resources.LaneTableChannelTitle, 3));
                AddIndividualLaneTable(out laneTableGrid3);
            }

            if (numberChannels > 3)
            {
                AddGap();
                Siberix.Report.Text.IText laneTableTitle4 = section.AddText();
                laneTableTitle4.Style = DataReport.subTitleStyle;
                laneTableTitle4.AddContent(string.Format(CultureInfo.InvariantCulture, 
                    Reporting.Properties.Resources.LaneTableChannelTitle, 4));
                AddIndividualLaneTable(out laneTableGrid4);
            }
        }

        // Creates a new lane table and populate with appropriate data
        private void AddIndividualLaneTable(out Siberix.Report.Grid.IGrid laneTableGrid)
        {
            // Create a new lane table
            laneTableGrid = section.AddGrid();
            laneTableGrid.Header.Repeat = true;    // Header repeats when table is split between pages

            // Add columns
            AddColumn(laneTableGrid, "Lane");
            AddColumn(laneTableGrid, "Bands");
            AddColumn(laneTableGrid, "Band Volume");
            AddColumn(laneTableGrid, "Lane Volume");
        }

        #endregion

        #region Summary Table

        // Adds data to the Summary Table
        void AddSummary()
        {
            // Insert a gap into the section
            AddGap();

            // Title
            Siberix.Report.Text.IText titleText = section.AddText();
            titleText.Style = DataReport.titleStyle;

            // summaryGrid is created only when ApprovedValue is 1 or 2. For any other value, no
            // summary rows are built from the approval fields.
            if (reportParams.ApprovedValue == 2
                || reportParams.ApprovedValue == 1)
            {
                // Create a new results table
                AddResultsGrid(out summaryGrid, "Summary");
            }

            // Add approve data
            if (reportParams.ApprovedValue == 2)
            {
                // The full creator and approval details are shown only when the approving user is
                // not "dummy". With "dummy", only the version and status are shown.
                if (reportParams.ApprovedUserName != "dummy")
                {
                    DataReport.AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                    DataReport.AddGridRow(summaryGrid, "Approval Status:", "Approved");
                    DataReport.AddGridRow(summaryGrid, "Data Creator:", reportParams.CheckInUser);
                    DataReport.AddGridRow(summaryGrid, "Date Created:", reportParams.CheckInDate);
                    DataReport.AddGridRow(summaryGrid, "Approved By:", reportParams.ApprovedUserName);
                    DataReport.AddGridRow(summaryGrid, "Approval Date:", reportParams.ApprovedDate);
                }
                else
                {
                    if (reportParams.ApprovedVersion != null)
                    {
                        DataReport.AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                    }
                    DataReport.AddGridRow(summaryGrid, "Approval Status:", "Approved");
                }
            }
            else if (reportParams.ApprovedValue == 1)
            {
                if (reportParams.ApprovedVersion != null)
                {
                    DataReport.AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                }
                if (reportParams.ApprovedUserName != null)
                {
                    DataReport.AddGridRow(summaryGrid, "Currently Worked On By:", reportParams.ApprovedUserName);
                }
                DataReport.AddGridRow(summaryGrid, "Approval Status:", "Unapproved");
            }

            try
            {
                // Create a Text(XML) Reader based on the experiment file
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {
                    // Whitespace nodes are skipped so that only element nodes reach the switch.
                    // With no resolver, external resources referenced by the file are not fetched.
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.XmlResolver = null;
                    bool firstNotePass = true;

                    while (reader.Read())        // Read to the next element node
                    {
                        // If the reader is on an 'Element' then check the element name
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // The title comes from BaseName when there are several channels and
                            // from GelFileName when there is one. Each matching element appends
                            // its own title text.
                            switch (reader.Name)
                            {
                                case "BaseName":    // Extract the filename
                                    if (numberChannels > 1)
                                        titleText.AddContent(string.Format(CultureInfo.InvariantCulture, 
                                            Reporting.Properties.Resources.GelDataReportTitleForDS, GetElementValue(reader)));
                                    break;
                                case "GelFileName":    // Extract the filename
                                    if (numberChannels < 2)
                                        titleText.AddContent(string.Format(CultureInfo.InvariantCulture, 
                                            Reporting.Properties.Resources.GelDataReportTitle, GetElementValue(reader)));
                                    break;
                                case "ReportNotes":    // Extract the Report Notes and put in summary table
                                    string ReportNotesString = GetElementValue(reader);
                                    // Only the first ReportNotes element is considered. If its
                                    // value is null, no notes row is added, and later ReportNotes
                                    // elements are ignored.
                                    if (firstNotePass && ReportNotesString != null)
                                    {
                                        DataReport.AddGridRow(summaryGrid, "General Notes:", ReportNotesString);
                                    }
                                    firstNotePass = false;
                                    break;
                            }
                        }
                    } // End while(Read)
                }
            }
            catch (XmlException)
            {
                // A malformed or missing file ends the summary early. Rows and title text added up
                // to that point stay in the report.
                return;
            }
            catch (FileNotFoundException)
            {
                return;
            }
        }

        #endregion

        #region XML Data Extraction

        public bool ReadLaneData() // Read through .xml file
        {
            bool refLane = false;

            try
            {
                // Create a Text(XML) Reader based on the experiment file
                using (XmlTextReader reader = new XmlTextReader(reportParams.ExperimentFileName))
                {
                    reader.WhitespaceHandling = WhitespaceHandling.None;
                    reader.XmlResolver = null;

                    while (reader.Read())        // Read to the next element node
                    {
                        // If the reader is on an 'Element' then check the element name
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                // ReferenceLane marks the next Lane element to be skipped. The
                                // flag is cleared on that Lane, so the Lane after it is read
                                // normally.
                                case "ReferenceLane":    // Set flag so that elements from reference lane are rejected
                                    refLane = true;
                                    break;
                                case "Lane":            // This element contains the lane data
                                    if (refLane)
                                    {
                                        refLane = false;
                                    }
                                    else
                                    {
                                        // ReadLane consumes the nodes of this lane from the same
                                        // reader. The outer loop resumes after the point where
                                        // ReadLane stopped.
                                        ReadLane(reader);
                                    }
                                    break;
                            } // End switch(reader.Name)
                        } // End if (reader.NodeType == XmlNodeType.Element)
                    } // End while(Read)
                } // End using XmlTextReader
            } // End try

            // Catch exceptions thrown if .xml is missing or corrupted
            // ie if experiment file cannot be opened because it is not an .xml file
            catch (XmlException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            return true;
        }

        // NOTE: THIS IS A CORE DATA PROCESSING FUNCTION - LARGE CHANGES MAY AFFECT REPORT ACCURACY
        void ReadLane(XmlTextReader reader)
        {
            double laneVolume = 0;
            string laneName = String.Empty;
            double totalRawLaneVolume = 0;
            // This is a local count of ChannelLane elements within one lane, separate from the
            // class-level numberChannels.
            int numberChannels = 0;
            bool exitLoop = false;
            int numberBands = 0;

            // Create a new lane data row
            Siberix.Report.Grid.IRow laneDataRow = laneTableGrid1.AddRow();

            // Start reading text
            while (reader.Read() && (exitLoop == false))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ChannelLane":
                            numberChannels++;
                            // A fifth or later ChannelLane has no case here, so no row is written.
                            // Because the counters are still reset, the fourth table's row ends up
                            // showing only the last channel's totals.
                            switch (numberChannels)
                            {
                                case 2:
                                    AddLaneRow(laneDataRow, laneName, numberBands, laneVolume, totalRawLaneVolume);
                                    laneDataRow = laneTableGrid2.AddRow();
                                    break;
                                case 3:
                                    AddLaneRow(laneDataRow, laneName, numberBands, laneVolume, totalRawLaneVolume);
                                    laneDataRow = laneTableGrid3.AddRow();
                                    break;
                                case 4:
                                    AddLaneRow(laneDataRow, laneName, numberBands, laneVolume, totalRawLaneVolume);
                                    laneDataRow = laneTableGrid4.AddRow();
                                    break;
                            }
                            // Band count and volume restart for each channel. laneName and
                            // totalRawLaneVolume are not reset, so a channel that lacks those
                            // elements shows the previous channel's values.
                            numberBands = 0;
                            laneVolume = 0;
                            break;
                        case "LaneName":
                            laneName = GetElementValue(reader);
                            break;
                        case "TotalRawLaneVolume":
                            // The file stores numbers in invariant culture, for example "1234.5",
                            // whatever the machine's locale.
                            totalRawLaneVolume = Convert.ToDouble(GetElementValue(reader),
                                CultureInfo.InvariantCulture);
                            break;
                        case "Band":
                            // The lane volume is the sum of the raw volumes of its bands. For
                            // example, bands of 10.25 and 4.5 give 14.75.
                            laneVolume += ReadBand(reader);
                            numberBands += 1;
                            break;

                            // we have got to the reference lane record.
                        case "MatchedRefLaneName":
                            exitLoop = true;
                            break;
                    }
                }
            }
            // At some point have to attach the last data row
            AddLaneRow(laneDataRow, laneName, numberBands, laneVolume, totalRawLaneVolume);
        }

        // Add a row to the laneTable
        static void AddLaneRow(Siberix.Report.Grid.IRow row, string name, IConvertible numberBands,
            IFormattable volume, IFormattable laneVolume)
        {
            AddValueLeft(row, name);
            // Output uses the current culture, while input was parsed as invariant. A volume of
            // 1234.5 is shown as "1234.50", or as "1234,50" under a comma-decimal culture.
            AddValue(row, numberBands.ToString(CultureInfo.CurrentCulture));
            AddValue(row, volume.ToString("#0.00", CultureInfo.CurrentCulture));
            AddValue(row, laneVolume.ToString("#0.00", CultureInfo.CurrentCulture));
        }

        // Extract the raw band volume from the XML file and add it to the lane volume
        // Before while loop reader is at <Band> element
        static double ReadBand(XmlTextReader reader)
        {
            double rawVolume = 0;
            bool exitLoop = false;

            // As in ReadLane, one node beyond MatchEdited is consumed before the loop ends.
            while (reader.Read() && (exitLoop == false))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // If several RawVolume elements appear before MatchEdited, the last one
                        // wins. If there is none, the band contributes 0.
                        case "RawVolume":
                            rawVolume = Convert.ToDouble(GetElementValue(reader),
                                CultureInfo.InvariantCulture);
                            break;
                        case "MatchEdited":  // Only get one match per band
                            exitLoop = true;   // At end of band element
                            break;
                        }
                    }
                }
            return rawVolume;
            }
            #endregion
        #endregion
    }
}
