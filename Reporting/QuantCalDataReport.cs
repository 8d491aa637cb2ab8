/*
 * Builds the quantity calibration PDF for one experiment. CreateReport uses the base class helpers
 * to set the report up and to count the channels, then loads the experiment XML once and hands it
 * to each step in page order: title and approval grid, calibration graph, then for each channel a
 * grid of the curves used and a table of band volumes. The approval rows come from
 * ReportParameters and the bands from the XML. The file is published beside the experiment file,
 * and its path is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Siberix.Graphics;
using Siberix.Report;
using Siberix.Report.Grid;
using Siberix.Report.Text;

namespace Reporting
{
    /// <summary>
    /// Quantity calibration report: the approval summary, the calibration graph, then for each
    /// channel the calibration curves used and the raw and calibrated volumes of every band.
    /// </summary>
    internal class QuantCalDataReport : DataReport
    {
        /// <summary>
        /// Assigned only when ApprovedValue is 1 or 2; for any other value AddSummary leaves it
        /// unset.
        /// </summary>
        private IGrid summaryGrid;

        public QuantCalDataReport(ReportParameters reportParams, string logoFileName)
            : base(reportParams, logoFileName)
        {
        }

        public string CreateReport()
        {
            InitialiseReport();
            CheckNumberChannels();

            // CheckNumberChannels runs before this point because AddSummary and
            // AddCalibrationTables both read numberChannels. XDocument.Load throws if the file is
            // missing or is not well-formed XML.
            XDocument experiment = XDocument.Load(reportParams.ExperimentFileName);
            AddSummary(experiment);
            AddCalibrationGraph();
            AddCalibrationTables(experiment);

            // For an experiment file C:\data\gel1.xml this gives gel1_QCal.pdf, which is then
            // combined with C:\data and passed through numberedFilename before publishing.
            string filename = string.Format(CultureInfo.InvariantCulture, "{0}_QCal.pdf",
                Path.GetFileNameWithoutExtension(reportParams.ExperimentFileName));
            filename = numberedFilename(Path.Combine(Path.GetDirectoryName(reportParams.ExperimentFileName), filename));
            report.Publish(filename, FileFormat.Pdf);
            return filename;
        }

        /// <summary>
        /// The title, from BaseName when there are several channels and from GelFileName when there
        /// is one, the approval rows as in the gel report, and the first general note.
        /// </summary>
        private void AddSummary(XDocument experiment)
        {
            AddGap();
            IText title = section.AddText();
            title.Style = titleStyle;
            // Descendants searches the whole document at any depth, and only the first match is
            // used; when there is none the title text is added with no content.
            XElement name = experiment.Descendants(numberChannels > 1 ? "BaseName" : "GelFileName").FirstOrDefault();
            if (name != null)
            {
                title.AddContent(string.Format(CultureInfo.InvariantCulture, numberChannels > 1
                    ? Properties.Resources.QuantCalDataReportTitleForDS : Properties.Resources.QuantCalDataReportTitle, name.Value));
            }

            // ApprovedValue 0, or any value other than 1 and 2, adds no summary grid and none of
            // the approval rows below.
            if (reportParams.ApprovedValue == 2 || reportParams.ApprovedValue == 1)
            {
                AddResultsGrid(out summaryGrid, "Summary");
            }
            // An approved record whose user name is "dummy" falls through to the else branch,
            // which shows the version, when there is one, and "Approved", but no creator or
            // approval rows.
            if (reportParams.ApprovedValue == 2 && reportParams.ApprovedUserName != "dummy")
            {
                AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                AddGridRow(summaryGrid, "Approval Status:", "Approved");
                AddGridRow(summaryGrid, "Data Creator:", reportParams.CheckInUser);
                AddGridRow(summaryGrid, "Date Created:", reportParams.CheckInDate);
                AddGridRow(summaryGrid, "Approved By:", reportParams.ApprovedUserName);
                AddGridRow(summaryGrid, "Approval Date:", reportParams.ApprovedDate);
            }
            else if (reportParams.ApprovedValue == 2 || reportParams.ApprovedValue == 1)
            {
                if (reportParams.ApprovedVersion != null)
                {
                    AddGridRow(summaryGrid, "Image Data Version:", reportParams.ApprovedVersion);
                }
                if (reportParams.ApprovedValue == 1 && reportParams.ApprovedUserName != null)
                {
                    AddGridRow(summaryGrid, "Currently Worked On By:", reportParams.ApprovedUserName);
                }
                AddGridRow(summaryGrid, "Approval Status:", reportParams.ApprovedValue == 2 ? "Approved" : "Unapproved");
            }

            // Only the first ReportNotes element is read, and an empty one adds no row.
            XElement notes = experiment.Descendants("ReportNotes").FirstOrDefault();
            if (notes != null && notes.Value.Length > 0)
            {
                AddGridRow(summaryGrid, "General Notes:", notes.Value);
            }
        }

        /// <summary>
        /// The calibration graph is the first bitmap, when one is given.
        /// </summary>
        private void AddCalibrationGraph()
        {
            // ReportParameters never leaves BitmapFileNames null, because it starts as an empty
            // array and is replaced by the parsed list, so the length test alone decides whether
            // there is a graph.
            if (reportParams.BitmapFileNames.Length == 0)
            {
                return;
            }
            AddGap();
            IGroup group = section.AddGroup();
            group.Alignment.Horizontal = Alignment.Center;
            group.AddImage(new Image(reportParams.BitmapFileNames[0]));
        }

        private void AddCalibrationTables(XDocument experiment)
        {
            // The Lane after a ReferenceLane element is the reference lane, which is not reported.
            var lanes = new List<XElement>();
            // Elements are visited in document order, including those nested inside a lane. The
            // flag is cleared only by the next Lane, so for ReferenceLane, Lane A, Lane B, A is
            // skipped and B is kept.
            bool referenceLane = false;
            foreach (XElement e in experiment.Descendants())
            {
                if (e.Name == "ReferenceLane")
                {
                    referenceLane = true;
                }
                else if (e.Name == "Lane")
                {
                    if (!referenceLane)
                    {
                        lanes.Add(e);
                    }
                    referenceLane = false;
                }
            }

            // Math.Max makes one pass even when numberChannels is 0, which gives a single table
            // titled "Calibration".
            for (int channel = 0; channel < Math.Max(1, numberChannels); channel++)
            {
                IGrid curveGrid;
                AddResultsGrid(out curveGrid, numberChannels > 1
                    ? string.Format(CultureInfo.InvariantCulture, "Calibration: Channel {0}", channel + 1) : "Calibration");
                IGrid table = section.AddGrid();
                table.Header.Repeat = true;
                AddColumn(table, "Lane");
                AddColumn(table, "Band No");
                AddColumn(table, "Volume");
                AddColumn(table, "Calib Vol");
                AddColumn(table, "Calib Curve");

                // Holds the distinct curve names of this channel in the order they are first seen;
                // it is rebuilt on each pass, so a curve is listed once per channel that uses it.
                var curves = new List<string>();
                foreach (XElement lane in lanes)
                {
                    // Takes LaneName from any depth but Number only as a direct child; when both
                    // are missing the lane cell gets null.
                    string laneName = (string)lane.Descendants("LaneName").FirstOrDefault() ?? (string)lane.Element("Number");
                    foreach (XElement band in BandsOfChannel(lane, channel))
                    {
                        // As in LaneDataReport, a curve name of "-1" means no curve and is shown as "-".
                        string curve = (string)band.Element("CalibrationCurve");
                        if (curve == "-1")
                        {
                            curve = "-";
                        }
                        IRow row = table.AddRow();
                        AddValueLeft(row, laneName);
                        AddValue(row, (string)band.Element("Number"));
                        AddValue(row, Volume(band, "RawVolume"));
                        AddValue(row, Volume(band, "CalibratedVolume"));
                        AddValueLeft(row, curve);
                        // Rows for "-", null and empty curves still appear in the table; only the
                        // curve grid leaves them out.
                        if (!string.IsNullOrEmpty(curve) && curve != "-" && !curves.Contains(curve))
                        {
                            curves.Add(curve);
                        }
                    }
                }
                foreach (string curve in curves)
                {
                    AddValue(AddGridRowNoValue(curveGrid, "Calibration Curve:"), curve);
                }
            }
        }

        /// <summary>
        /// The bands of one channel of a lane: each ChannelLane element starts the next channel,
        /// as LaneDataReport reads them; bands before the first belong to the first.
        /// </summary>
        private static IEnumerable<XElement> BandsOfChannel(XElement lane, int channel)
        {
            // Counts ChannelLane elements seen so far. For ChannelLane, Band1, ChannelLane, Band2,
            // Band1 is seen at count 1 and goes to channel 0, and Band2 at count 2 goes to channel
            // 1. A Band before any ChannelLane is seen at count 0, and Math.Max maps it to channel
            // 0. The method yields lazily, so each call walks the lane again.
            int channelLanes = 0;
            foreach (XElement e in lane.Descendants())
            {
                if (e.Name == "ChannelLane")
                {
                    channelLanes++;
                }
                else if (e.Name == "Band" && Math.Max(0, channelLanes - 1) == channel)
                {
                    yield return e;
                }
            }
        }

        /// <summary>
        /// A volume as LaneDataReport shows it; a calibrated volume of -1 or less is shown as "-".
        /// </summary>
        private static string Volume(XElement band, string name)
        {
            XElement value = band.Element(name);
            if (value == null)
            {
                return null;
            }
            double volume = Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
            return name == "CalibratedVolume" && volume <= -1 ? "-" : volume.ToString("#0.00", CultureInfo.CurrentCulture);
        }
    }
}
