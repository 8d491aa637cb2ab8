/*
 * Starts a WPF viewer that shows an image as a 3D view. Command-line options set the window's
 * title, size, intensity inversion and control visibility. The image source comes from the "src"
 * option, or from a file dialog if that option is absent. A background task downloads or reads the
 * bitmap. A continuation on the UI thread then shows the window with a region of interest. Any
 * failure goes through Die, which reports the message and shuts the application down with an exit
 * code.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Diagnostics;
using Microsoft.Win32;


namespace CALTADEX {
	public partial class TL3DApp: Application {
		/// <summary>
		/// Returns Recti.zero unless the string has exactly four comma-separated integers. For
		/// example, "10,20,64,48" gives x=10, y=20, width=64, height=48.
		/// </summary>
		public static CALTADEX.Kit.Recti RectiFromString(string s) {
			var parts = s.Split(new char[]{','});
			if(parts.Length != 4) {
				return CALTADEX.Kit.Recti.zero;
			}
			int x, y, width, height;
			if(!int.TryParse(parts[0], out x) ||
				!int.TryParse(parts[1], out y)||
				!int.TryParse(parts[2], out width) ||
				!int.TryParse(parts[3], out height)) {
				return CALTADEX.Kit.Recti.zero;
			}
			return new CALTADEX.Kit.Recti(x, y, width, height);
		}

		private void OnStartup(Object sender, StartupEventArgs evargs) {
			CALTADEX.Kit.TLCommandLineParser args = new CALTADEX.Kit.TLCommandLineParser(Assembly.GetExecutingAssembly().Location, evargs.Args);

			// The window is created before the options are read, so its current title and size act
			// as the defaults.
			TL3DDefaultWindow wnd = OpenImagewindow();
			bool invertIntensities = true;

			wnd.Title = args.value("window-title", wnd.Title);
			wnd.Width = args.doubleValue("window-width", wnd.Width);
			wnd.Height = args.doubleValue("window-height", wnd.Height);
			invertIntensities = args.boolValue("invert", invertIntensities);
			wnd.ShowControls(args.boolValue("show-controls", true));

			// A null result means the option was absent, which triggers the dialog fallback below.
			string srclocation = args.value("src", null);

			if(srclocation == null) {
				var openFileDialog = new OpenFileDialog();
				openFileDialog.Title = "Select Image";
				openFileDialog.Filter = FilterStringForSupportedImageFormats();
				openFileDialog.DefaultExt = ".png";

				if(openFileDialog.ShowDialog() == true) {
					srclocation = openFileDialog.FileName;
				}
			}

			// Reached when the dialog was cancelled.
			if(srclocation == null) {
				Die("no image selected", 8);
				return;
			}

			// Captured here, on the UI thread, so the continuation below can create and show the
			// window on that thread.
			var sched = TaskScheduler.FromCurrentSynchronizationContext();

			System.Action<BitmapSource> PresentWindow = (img) => {
				// The default region is centred and capped at 256 pixels a side. A 1000x600 image
				// gives a 256x256 region at (372,172); an 80x100 image gives 80x100 at (0,0).
				Size roiSize = new Size(Math.Min(img.PixelWidth, 256), Math.Min(img.PixelHeight, 256));
				CALTADEX.Kit.Recti roi = new CALTADEX.Kit.Recti(
					(int)(img.PixelWidth/2.0 - roiSize.Width/2.0),
					(int)(img.PixelHeight/2.0 - roiSize.Height/2.0),
					(int)roiSize.Width,
					(int)roiSize.Height
				);

				if(args.containsKey("roi")) {
					CALTADEX.Kit.Recti parsedRoi = TL3DApp.RectiFromString(args.value("roi", null));
					// A malformed "roi" parses to zero width and height and is ignored, leaving
					// the centred default.
					if(parsedRoi.width > 0 && parsedRoi.height > 0) {
						roi = parsedRoi;
					}
				}

				MainWindow = wnd;
				wnd.Show();
				wnd.SetImage(img, roi, invertIntensities);
			};
			
			Task.Factory
				.StartNew(() => {
					try {
						// Any source starting with "http" is downloaded whole into memory.
						// CacheOption OnLoad makes EndInit read the stream immediately, and Freeze
						// lets the bitmap pass to the UI thread.
						if(srclocation.StartsWith("http")) {
							var wc = new WebClient();
							var dat = wc.DownloadData(new Uri(srclocation));

							BitmapImage bmp = new BitmapImage();
							bmp.BeginInit();
							bmp.CacheOption = BitmapCacheOption.OnLoad;
							bmp.StreamSource = new MemoryStream(dat);
							bmp.EndInit();
							bmp.Freeze();
							return bmp;
						}else if(File.Exists(srclocation)) {
							BitmapImage bmp = new BitmapImage(new Uri(Path.GetFullPath(srclocation)));
							bmp.Freeze();
							return bmp;
						}else {
							return null;
						}
					} catch(Exception) {
						return null;
					}
				}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
				.ContinueWith((r) => {
					if(r.Result == null) {
						Die("Failed to load image from: " + srclocation, 2);
						return;
					}
					PresentWindow(r.Result);
				}, CancellationToken.None, TaskContinuationOptions.None, sched);
		}

		/// <summary>
		/// Builds one description|pattern pair per installed GDI+ encoder. Each description drops
		/// the codec name's first eight characters and replaces "Codec" with "Files". The string
		/// ends with an "All Files (*.*)|*.*" entry.
		/// </summary>
		private string FilterStringForSupportedImageFormats() {
			var supportedFormats = ImageCodecInfo.GetImageEncoders();

			// Empty for the first entry, so the filter never starts with a bar.
			string sep = string.Empty;
			string filterstr = "";
			foreach(var format in supportedFormats)
			{
				string codecname = format.CodecName.Substring(8).Replace("Codec", "Files").Trim();
				filterstr = string.Format("{0}{1}{2} ({3})|{3}", filterstr, sep, codecname, format.FilenameExtension);
				sep = "|";
			}
			filterstr = string.Format("{0}{1}{2} ({3})|{3}", filterstr, sep, "All Files", "*.*");
			return filterstr;
		}

		/// <summary>
		/// Callers return immediately after this, since Shutdown does not stop the current method.
		/// </summary>
		private void Die(string message, int exitcode) {
			Trace.WriteLine(message);
			MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

			Shutdown(exitcode);
		}

		public static TL3DDefaultWindow OpenImagewindow(int winwidth=800, int winheight=520) {
			var wnd = new TL3DDefaultWindow();
			wnd.MinWidth = 500.0;
			wnd.MinHeight = 300.0;
			wnd.Width = winwidth;
			wnd.Height = winheight;

			return wnd;
		}
	}
}
