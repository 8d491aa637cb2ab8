using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Reporting
{
  /// <summary>
  /// What one report is made from, read from the arguments file: one <c>Name=Value</c> line per
  /// member, named as the member; BitmapFileNames and LaneTableColumns take one line per item, in
  /// order. Lines without '=' and unknown names are skipped.
  /// </summary>
  internal class ReportParameters
  {
    private readonly string argumentsFile;

    public ReportParameters(string argumentsFile)
    {
      this.argumentsFile = argumentsFile;
    }

    public string ReportType { get; private set; }
    public string ExperimentFileName { get; private set; }
    /// <summary>The whole gel image; null when the file names none.</summary>
    public string ImageBitmapFileName { get; private set; }
    public string ApprovedUserName { get; private set; }
    public string ApprovedVersion { get; private set; }
    public string ApprovedDate { get; private set; }
    public string CheckInUser { get; private set; }
    public string CheckInDate { get; private set; }
    public string SoftwareVersion { get; private set; }
    /// <summary>Lane profiles, one per reported lane, or the MW or calibration graph.</summary>
    public string[] BitmapFileNames { get; private set; } = new string[0];
    /// <summary>The band table's column titles, in order.</summary>
    public string[] LaneTableColumns { get; private set; } = new string[0];
    /// <summary>0 none, 1 unapproved (watermarked), 2 approved.</summary>
    public int ApprovedValue { get; private set; }
    public int LaneNumber { get; private set; }
    public int NumberOfLanes { get; private set; }
    /// <summary>Zero-based channel of the MW report.</summary>
    public int Channel { get; private set; }
    public bool AnalysisParameters { get; private set; }

    public void ParseParameters()
    {
      var bitmaps = new List<string>();
      var columns = new List<string>();
      foreach (string line in File.ReadAllLines(argumentsFile))
      {
        int eq = line.IndexOf('=');
        if (eq < 0) continue;
        string value = line.Substring(eq + 1);
        switch (line.Substring(0, eq).Trim())
        {
          case "ReportType": ReportType = value; break;
          case "ExperimentFileName": ExperimentFileName = value; break;
          case "ImageBitmapFileName": ImageBitmapFileName = value; break;
          case "ApprovedUserName": ApprovedUserName = value; break;
          case "ApprovedVersion": ApprovedVersion = value; break;
          case "ApprovedDate": ApprovedDate = value; break;
          case "CheckInUser": CheckInUser = value; break;
          case "CheckInDate": CheckInDate = value; break;
          case "SoftwareVersion": SoftwareVersion = value; break;
          case "BitmapFileNames": bitmaps.Add(value); break;
          case "LaneTableColumns": columns.Add(value); break;
          case "ApprovedValue": ApprovedValue = int.Parse(value, CultureInfo.InvariantCulture); break;
          case "LaneNumber": LaneNumber = int.Parse(value, CultureInfo.InvariantCulture); break;
          case "NumberOfLanes": NumberOfLanes = int.Parse(value, CultureInfo.InvariantCulture); break;
          case "Channel": Channel = int.Parse(value, CultureInfo.InvariantCulture); break;
          case "AnalysisParameters": AnalysisParameters = bool.Parse(value); break;
        }
      }
      BitmapFileNames = bitmaps.ToArray();
      LaneTableColumns = columns.ToArray();
    }
  }
}
