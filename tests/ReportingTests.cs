/*
 * Builds a small experiment XML and an arguments file in a fresh temp folder, parses the arguments
 * with ReportParameters, runs one report class and checks the PDF's file name and the text
 * pdftotext extracts from it. The Band, Channel and Lane helpers nest into the experiment strings,
 * and each value they derive feeds the numbers the assertions match. Parameters must run before a
 * report is created, since it writes exp.xml and the gel bitmap the report reads. Dispose removes
 * the folder with every file a test wrote.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Reporting;
using Xunit;

namespace CALTADEX.Tests
{
    /// <summary>
    /// Each report made as Program makes it: the arguments file parsed by ReportParameters, the
    /// report class run on a small experiment written here, and the PDF's text read by pdftotext.
    /// </summary>
    public class ReportingTests : IDisposable
    {
        /// <summary>
        /// A new random folder per test class instance; xUnit makes one instance per test, so tests
        /// never share output files.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// The logo is looked up beside the built test assembly, so defaultlogo.bmp must be copied
        /// to the output folder.
        /// </summary>
        static readonly string logo = Path.Combine(Path.GetDirectoryName(typeof(ReportingTests).Assembly.Location), "defaultlogo.bmp");

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Every band value derives from its number and volume: for number 2 and volume 4.5 the
        /// pixel is 20, Rf 0.2, calibrated volume 9 on curveA, size 42 and size from curve 43.5; an
        /// uncalibrated band gets -1 for both calibrated volume and curve.
        /// </summary>
        static string Band(int number, double volume, bool calibrated = true) =>
            $"<Band><Number>{number}</Number><PixelPosition>{number * 10}</PixelPosition><Rf>0.{number}</Rf><RawVolume>{volume}</RawVolume>" +
            $"<CalibratedVolume>{(calibrated ? volume * 2 : -1)}</CalibratedVolume><CalibrationCurve>{(calibrated ? "curveA" : "-1")}</CalibrationCurve><MolecularSize>{40 + number}</MolecularSize>" +
            $"<MolecularSizeFromCurve>{41.5 + number}</MolecularSizeFromCurve><MatchEdited>False</MatchEdited></Band>";

        /// <summary>
        /// Every channel has a total raw lane volume of 20, which the gel report prints as 20.00
        /// beside the summed band volumes.
        /// </summary>
        static string Channel(string slope, params string[] bands) =>
            $"<ChannelLane><TotalRawLaneVolume>20</TotalRawLaneVolume><Method>Rolling Disc</Method><RollingBallRadius>20</RollingBallRadius>" +
            $"<MinimumSlope>{slope}</MinimumSlope><NoiseFactor>3</NoiseFactor>{string.Concat(bands)}</ChannelLane>";

        /// <summary>
        /// The lane name is always "Lane " plus the number, which report titles and table rows
        /// echo.
        /// </summary>
        static string Lane(int number, params string[] channels) =>
            $"<Lane><Number>{number}</Number><LaneName>Lane {number}</LaneName>{string.Concat(channels)}" +
            "<NumberOfRefLaneChanges>0</NumberOfRefLaneChanges><MatchedRefLaneName>ref</MatchedRefLaneName></Lane>";

        /// <summary> Two lanes of one channel, after a reference lane that no report shows. </summary>
        static readonly string oneChannel = "<Experiment><NumberOfChannels>1</NumberOfChannels><GelFileName>gel1.tif</GelFileName>" +
            "<ReportNotes>General note</ReportNotes><ReferenceLane/>" + Lane(9, Channel("3", Band(1, 99))) +
            Lane(1, Channel("3", Band(1, 10.25), Band(2, 4.5))) + Lane(2, Channel("3", Band(1, 7))) + "</Experiment>";

        /// <summary> One lane of two channels; the first channel's bands were marked by hand, its second is uncalibrated. </summary>
        static readonly string twoChannels = "<Experiment><NumberOfChannels>2</NumberOfChannels><BaseName>scan</BaseName>" +
            Lane(1, Channel("65535", Band(1, 5), Band(2, 3, calibrated: false)), Channel("3", Band(1, 6), Band(2, 8))) + "</Experiment>";

        string Bitmap(string name)
        {
            var path = Path.Combine(dir, name);
            // A blank 60 by 20 image; disposing it before returning releases the file so the
            // report can open it.
            using (var b = new Bitmap(60, 20))
                b.Save(path);
            return path;
        }

        ReportParameters Parameters(string experiment, params string[] lines)
        {
            // The experiment file is always exp.xml, so every report name the tests expect starts
            // with exp_.
            File.WriteAllText(Path.Combine(dir, "exp.xml"), experiment);
            var args = Path.Combine(dir, "args.txt");
            // The experiment and image paths come first, then the extra Key=Value lines; a list
            // such as BitmapFileNames is given by repeating its key.
            File.WriteAllLines(args, new[] { "ExperimentFileName=" + Path.Combine(dir, "exp.xml"), "ImageBitmapFileName=" + Bitmap("gel.bmp") }.Concat(lines));
            var p = new ReportParameters(args);
            p.ParseParameters();
            return p;
        }

        static string Text(string pdf)
        {
            // -raw keeps text in content-stream order and the trailing "-" sends it to standard
            // output; pdftotext must be on the PATH.
            var info = new ProcessStartInfo("pdftotext", "-raw \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe buffer cannot stall the
                // process before it exits.
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void GelReportOfAnUnapprovedGel()
        {
            var p = Parameters(oneChannel, "ReportType=Gel Report", "ApprovedValue=1", "ApprovedUserName=alice", "ApprovedVersion=3");
            var pdf = new GelDataReport(p, logo).CreateReport();
            var text = Text(pdf);

            Assert.Equal(Path.Combine(dir, "exp_Gel.pdf"), pdf);
            Assert.Contains("Gel Report: gel1.tif", text);
            // ApprovedValue=1 is expected to print as UNAPPROVED, with the user shown as currently
            // working on the gel.
            Assert.Contains("UNAPPROVED", text);
            Assert.Matches(@"Currently Worked On By:\s+alice", text);
            Assert.Matches(@"General Notes:\s+General note", text);
            // Lane 1 has two bands of 10.25 and 4.5, summed to 14.75, and a total lane volume of
            // 20; reference lane 9 with its 99 volume band must not appear.
            Assert.Matches(@"Lane 1\s+2\s+14.75\s+20.00", text);
            Assert.DoesNotContain("99.00", text);
        }

        [Fact]
        public void LaneReportOfAllLanesHasTheSummaryPageThenOnePagePerLane()
        {
            // Two lanes, with the two lane images listed in lane order, and two lane table
            // columns.
            var p = Parameters(oneChannel, "ReportType=Lane Report", "NumberOfLanes=2", "ApprovedValue=2", "ApprovedUserName=bob",
                "BitmapFileNames=" + Bitmap("l1.bmp"), "BitmapFileNames=" + Bitmap("l2.bmp"), "LaneTableColumns=Volume", "LaneTableColumns=Calib Vol");
            var pdf = new LaneDataReport(p, logo).CreateReport();
            var text = Text(pdf);

            Assert.Equal(Path.Combine(dir, "exp_AllLanes.pdf"), pdf);
            Assert.Matches(@"General Notes:\s+General note", text);
            Assert.Matches(@"Approved By:\s+bob", text);
            Assert.DoesNotContain("UNAPPROVED", text);
            Assert.Contains("Lane Report: gel1.tif, Lane 1", text);
            Assert.Contains("Lane Report: gel1.tif, Lane 2", text);
            // Band 2 of lane 1: volume 4.5 and calibrated volume 4.5 × 2 = 9.
            Assert.Matches(@"2\s+4.50\s+9.00", text);
        }

        [Fact]
        public void LaneReportOfOneLaneOfTwoChannels()
        {
            var p = Parameters(twoChannels, "ReportType=Lane Report", "NumberOfLanes=1", "LaneNumber=1", "AnalysisParameters=True",
                "BitmapFileNames=" + Bitmap("l1.bmp"), "LaneTableColumns=Volume");
            var pdf = new LaneDataReport(p, logo).CreateReport();
            var text = Text(pdf);

            Assert.Equal(Path.Combine(dir, "exp_Lane1.pdf"), pdf);
            // A single-lane report with AnalysisParameters set is expected to carry no Lane Table
            // heading.
            Assert.DoesNotContain("Lane Table", text);
            Assert.Contains("Lane Report: scan, Lane 1", text);
            // manual detection in channel 1 only
            Assert.Matches(@"Channel 1\s+Automatic Detection:\s+No\s+Channel 2\s+Automatic Detection:\s+Yes", text);
        }

        /// <summary>
        /// Replace removes 42.5, the curve size of every band numbered 1, from all three lanes,
        /// while band 2 keeps both sizes.
        /// </summary>
        [Fact]
        public void MwReportComparesEnteredAndCalculatedWeights()
        {
            // band 1 has an entered weight and none from the curve
            var p = Parameters(oneChannel.Replace("<MolecularSizeFromCurve>42.5</MolecularSizeFromCurve>", ""), "ReportType=MW Report", "LaneNumber=1", "Channel=0", "ApprovedValue=1", "ApprovedUserName=alice",
                "BitmapFileNames=" + Bitmap("mw.bmp"));
            var pdf = new MwCurveDataReport(p, logo).CreateReport();
            var text = Text(pdf);

            // The lane number follows MW in the name, here exp_MW_Lane1.pdf.
            Assert.Equal(Path.Combine(dir, "exp_MW_Lane1.pdf"), pdf);
            Assert.Contains("MW Report: gel1.tif, Lane 1", text);
            Assert.Matches(@"Currently Worked On By:\s+alice", text);
            // Band 2: pixel 20, Rf 0.2, entered size 40 + 2 = 42, curve size 41.5 + 2 = 43.5,
            // difference 43.5 − 42 = 1.5.
            Assert.Matches(@"2\s+20\s+0.200\s+42.000\s+43.500\s+1.500", text);
            // Band 1 keeps its entered size 41 but has no curve size, so the curve column shows -
            // and the difference N/A.
            Assert.Matches(@"1\s+10\s+0.100\s+41.000\s+-\s+N/A", text);
        }

        [Fact]
        public void QCalReportListsCalibratedVolumesPerChannel()
        {
            var p = Parameters(twoChannels, "ReportType=QCal Report", "ApprovedValue=2", "ApprovedUserName=dummy", "BitmapFileNames=" + Bitmap("cal.bmp"));
            var pdf = new QuantCalDataReport(p, logo).CreateReport();
            var text = Text(pdf);

            Assert.Equal(Path.Combine(dir, "exp_QCal.pdf"), pdf);
            Assert.Contains("Quantity Calibration Report: scan", text);
            Assert.Matches(@"Approval Status:\s+Approved", text);
            // With ApprovedValue=2 the status reads Approved, yet unlike the lane report no
            // Approved By line is expected.
            Assert.DoesNotContain("Approved By:", text);
            // Channel 1 band 1: volume 5, calibrated 10 on curveA; band 2 has calibrated volume
            // and curve of -1, each expected as -.
            Assert.Matches(@"Calibration: Channel 1[\s\S]*Lane 1\s+1\s+5.00\s+10.00\s+curveA\s+Lane 1\s+2\s+3.00\s+-\s+-\s", text);
            // Channel 2 band 2: volume 8 calibrated to 16.
            Assert.Matches(@"Calibration: Channel 2[\s\S]*Lane 1\s+2\s+8.00\s+16.00\s+curveA", text);
            Assert.Matches(@"Calibration Curve:\s+curveA", text);
            // The -1 curve of the uncalibrated band must not be listed as a calibration curve.
            Assert.DoesNotMatch(@"Calibration Curve:\s+-", text);
        }

        [Fact]
        public void ReportNameTakenGetsTheNextNumber()
        {
            var p = Parameters(oneChannel, "ReportType=Gel Report");
            File.WriteAllText(Path.Combine(dir, "exp_Gel.pdf"), "");
            File.WriteAllText(Path.Combine(dir, "exp_Gel-1.pdf"), "");
            // Empty files already hold exp_Gel.pdf and exp_Gel-1.pdf, so the report takes the
            // first free suffix, -2.
            Assert.Equal(Path.Combine(dir, "exp_Gel-2.pdf"), new GelDataReport(p, logo).CreateReport());
        }

        [Fact]
        public void ArgumentsFileWithoutListsOrImageGivesEmptyListsAndNoImage()
        {
            var args = Path.Combine(dir, "args.txt");
            // A comment line, an unknown key and no list or image keys; parsing is expected to
            // skip the first two and leave the lists empty rather than null.
            File.WriteAllLines(args, new[] { "# comment", "ReportType=MW Report", "Unknown=1", "LaneNumber=3" });
            var p = new ReportParameters(args);
            p.ParseParameters();
            Assert.Equal("MW Report", p.ReportType);
            Assert.Equal(3, p.LaneNumber);
            Assert.Empty(p.BitmapFileNames);
            Assert.Empty(p.LaneTableColumns);
            Assert.Null(p.ImageBitmapFileName);
        }
    }
}
