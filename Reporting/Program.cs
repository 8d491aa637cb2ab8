/*
 * Entry point of the report tool: it reads the arguments file named by the first argument, builds
 * the report type it asks for, and opens the resulting PDF. The temporary bitmaps and the
 * arguments file are deleted only after that succeeds. Any exception during creation, launch or
 * cleanup is shown in an error message box instead.
 */
namespace Reporting {
    using System;
    using Siberix.Report;

    static class Program {
        [STAThread]
        static void Main( string[] args ) {
            
            // args[0] must name the arguments file; it is parsed here and deleted at the end of a
            // successful run.
            ReportParameters reportParams = new ReportParameters( args [0]);
            reportParams.ParseParameters();

            // Create the report and open it
            try
            {
                string filename = string.Empty;
		        // If ReportType matches none of these strings, filename stays empty and no report
		        // is built.
		        switch (reportParams.ReportType)
                {
                    case "Gel Report":
			            GelDataReport gelReport = new GelDataReport( reportParams, @"defaultlogo.bmp" );
			            filename = gelReport.CreateReport();
                        break;
                    case "Lane Report":
			            LaneDataReport laneReport = new LaneDataReport( reportParams, @"defaultlogo.bmp" );
			            filename = laneReport.CreateReport();
                        break;
                    case "QCal Report":
			            QuantCalDataReport quantCalReport = new QuantCalDataReport( reportParams, @"defaultlogo.bmp" );
			            filename = quantCalReport.CreateReport();
                        break;
                    case "MW Report":
                        MwCurveDataReport mwReport = new MwCurveDataReport(reportParams, @"defaultlogo.bmp");
                        filename = mwReport.CreateReport();
                        break;
                }

                // The launch comes before the deletions, so a failure here leaves the bitmaps and
                // arguments file in place.
                ExeLauncher.LaunchRelativePath(filename, string.Empty);

                // Delete bitmaps and args file.
                foreach (string bitmap in reportParams.BitmapFileNames)
                {
                    // This runs after CreateReport has published the PDF, so the bitmaps are no
                    // longer needed.
                    System.IO.File.Delete(bitmap);
                }
                if (reportParams.ImageBitmapFileName != null)
                {
                    System.IO.File.Delete(reportParams.ImageBitmapFileName);
                }

                // Delete the arguments file.
                System.IO.File.Delete(args [0]);
            }
            catch (Exception ex)
            {
                // Any exception lands here, and the deletions still to come in the try block are
                // skipped.
                System.Windows.Forms.MessageBox.Show(ex.Message, Properties.Resources.ProgramName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
