/*
 * Acts as a launcher window: its buttons start separate programs that sit beside the entry
 * assembly, and the window can also be dragged or closed. The constructor sets the icon from
 * app.ico beside the executing assembly. It stores AppVer.read() under "buildNumber" in _dc, which
 * it binds as the DataContext. Once the window has loaded, an optional Branding.xaml is merged
 * into its resources and may supply the title. Read-only properties pass through saved application
 * settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using CALTADEX.Kit;

namespace NewControlCentre
{
    public partial class MainWindow : Window
    {

        public MainWindow()
        {


            // Always set the main CLIQS icon (first priority)
            string icoFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "app.ico");
            // The icon is replaced only when app.ico exists; otherwise the window keeps its
            // default icon.
            if (File.Exists(icoFile))
            {
                this.Icon = BitmapFrame.Create(new Uri(icoFile));
            }

            // Store build number
            _dc["buildNumber"] = AppVer.read();

            // Let's initialize
            this.DataContext = _dc;
            InitializeComponent();

            // now apply custom branding
            this.Loaded += (_, __) =>
            {
                // Branding is optional: with no Branding.xaml the window stays as the markup
                // defines it.
                string xamlFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Branding.xaml");
                if (File.Exists(xamlFile))
                {
                    using (var fs = File.OpenRead(xamlFile))
                    {
                        XamlReader xr = new XamlReader();
                        // The as-cast yields null when the file's root is not a
                        // ResourceDictionary, which skips both the merge and the title change.
                        var rd = xr.LoadAsync(fs) as ResourceDictionary;
                        if (rd != null)
                        {
                            Resources.MergedDictionaries.Add(rd);

                            // Optional: set title from XAML too
                            if (rd["branding_productName"] is string title)
                            {
                                this.Title = title;
                            }
                        }
                    }
                }
               
            };

        }

        readonly TLDict _dc = new TLDict();

        void OnEditImage(object sender, RoutedEventArgs e)
        {
            RunExe("ImageEditor.exe");
        }
        void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        void Run1D(object sender, RoutedEventArgs e)
        {
            RunExe("1D.exe");

        }
        /// <summary>
        /// Paths resolve against the entry assembly, while the icon and branding use the executing
        /// assembly. A missing file and a start failure each show a message instead of throwing.
        /// Disposing the Process only releases this side's handle; the started program keeps
        /// running.
        /// </summary>
        static void RunExe(string exe)
        {

            // Use the main program entry assembly as a base dir
            string exefile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), exe);
            try
            {
                if (File.Exists(exefile))
                {
                    using (var p = new Process() { StartInfo = new ProcessStartInfo(exefile) }) p.Start();
                    
                }
                else
                {
                    MessageBox.Show($"{exefile} not found");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{exefile} could not be executed\r\n\n{ex.Message}");
            }

        }
        void RunArray(object sender, RoutedEventArgs e)
        {
            RunExe("Array.exe");
        }

        void RunColony(object sender, RoutedEventArgs e)
        {
            RunExe("Colony.exe");
        }

        void RunToolbox(object sender, RoutedEventArgs e)
        {
            RunExe("Toolbox.exe");
        }


        /// <summary>
        /// Each getter reads the saved setting directly on every access.
        /// </summary>
        public bool ToolboxOn { get => Properties.Settings.Default.ToolboxOn; }
        public bool ArrayOn { get => Properties.Settings.Default.ArrayOn; }
        public bool ColonyOn { get => Properties.Settings.Default.ColonyOn; }
        public string ProductName { get => Properties.Settings.Default.ProductName; }

        /// <summary>
        /// DragMove works only while the left mouse button is down, so this handler must be wired
        /// to a left-button press.
        /// </summary>
        void onDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// This handler starts TLImageEditor.exe, which is a different file from the
        /// ImageEditor.exe that OnEditImage starts.
        /// </summary>
        void onImageEditor(object sender, RoutedEventArgs e)
        {
            RunExe("TLImageEditor.exe");
        }
        void onCalGen(object sender, RoutedEventArgs e)
        {
            RunExe("CALTADEX.Calibration.Generate.exe");
        }
        void onCalApply(object sender, RoutedEventArgs e)
        {
            RunExe("CALTADEX.Calibration.Apply.exe");
        }
    }
}
