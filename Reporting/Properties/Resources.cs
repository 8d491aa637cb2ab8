/*
 * Each property returns a fixed English string, and many of them are composite format templates
 * whose numbered placeholders the callers fill with string.Format. Every property is internal and
 * read-only, so changing a text here changes it everywhere it is used.
 */
namespace Reporting.Properties
{
  /// <summary>
  /// The program's strings. Placeholders: ReportNumbering {0} page, {1} pages; ReportDate {0} time,
  /// {1} date, {2} time zone; RectangleFormat {0} Left, {1} Right, {2} Top, {3} Bottom; report titles
  /// {0} the gel or dataset name, {1} the lane, {2} the channel.
  /// </summary>
  internal static class Resources
  {
    internal static string ProgramName { get { return "Reporting"; } }
    internal static string ProgramRunning { get { return "The program is already running. Close it and choose Retry, or choose Cancel."; } }
    internal static string Unapproved { get { return "UNAPPROVED"; } }
    internal static string ReportNumbering { get { return "Page {0} of {1}"; } }
    internal static string ReportDate { get { return "Created {0} {1} ({2})"; } }
    /// <summary>
    /// There are no spaces between the values: Left 10, Right 20, Top 5 and Bottom 40 give
    /// "10,20,5,40".
    /// </summary>
    internal static string RectangleFormat { get { return "{0},{1},{2},{3}"; } }
    internal static string LaneTableTitle { get { return "Lane Table"; } }
    internal static string LaneTableChannelTitle { get { return "Lane Table: Channel {0}"; } }
    internal static string BandTableTitle { get { return "Band Table"; } }
    internal static string GelDataReportTitle { get { return "Gel Report: {0}"; } }
    internal static string GelDataReportTitleForDS { get { return "Gel Report: {0}"; } }
    internal static string LaneDataReportTitle { get { return "Lane Report: {0}, Lane {1}"; } }
    internal static string LaneDataReportTitleForDS { get { return "Lane Report: {0}, Lane {1}"; } }
    internal static string MWCurveDataReportTitle { get { return "MW Report: {0}, Lane {1}"; } }
    /// <summary>
    /// Unlike the single-channel text above, this template also has a {2}, so a caller must pass
    /// three arguments; with only two, string.Format throws a FormatException.
    /// </summary>
    internal static string MWCurveDataReportTitleForDS { get { return "MW Report: {0}, Lane {1}, Channel {2}"; } }
    internal static string QuantCalDataReportTitle { get { return "Quantity Calibration Report: {0}"; } }
    /// <summary>
    /// The text is the same as QuantCalDataReportTitle. QuantCalDataReport picks this one when
    /// there is more than one channel and then fills {0} from BaseName rather than from
    /// GelFileName.
    /// </summary>
    internal static string QuantCalDataReportTitleForDS { get { return "Quantity Calibration Report: {0}"; } }
  }
}
