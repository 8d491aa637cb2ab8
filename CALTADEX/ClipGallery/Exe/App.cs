using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Threading;
using CALTADEX.ClipGallery.Serializers;
using CALTADEX.ClipGallery.UI;

namespace CALTADEX.ClipGallery.Exe
{
    public class App : Application
    {
        private void AppStartup(object sender, StartupEventArgs e)
        {
            Start(e.Args);
        }

        private void Start(string[] args)
        {
            if (args.Length == 0)
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter =  "XML Index Files|*.xml";
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog()==true)
                {
                    Open(dlg.FileName);
                }
                else
                {
                    Shutdown();
                }
            }
            else
            {
                if (strCmp( args[0],"add"))
                {
                    if (args.Length < 3)
                    {
                        Console.WriteLine("usage: gallery add ./path/to/gallery.xml ./file/to/add.png 'optional title'");
                        this.Shutdown(1);
                        return;
                    }

                    var galleryFolder = args[1];
                    var infilename = args[2];

                    if (galleryFolder.ToLower().EndsWith("xml"))
                    {
                        galleryFolder = System.IO.Path.GetDirectoryName(galleryFolder);
                    }
                    
                    var g = CALTADEX.ClipGallery.Serializers.FileSystem.ClipGalleryForFolder(galleryFolder);
                    var title = System.IO.Path.GetFileNameWithoutExtension(infilename);

                    if (args.Length >= 4)
                    {
                        title = args[3];
                    }
                    var newClipItem = ClipFromFile(g, infilename);
                    newClipItem.Title = title;

                    var dataStream = File.OpenRead(infilename);
                    var wnd = new EditClipItemView(newClipItem, dataStream);

                    wnd.AddToClipGalleryClicked = delegate()
                    {
                        dataStream.Position = 0;
                        g = CALTADEX.ClipGallery.Serializers.FileSystem.ClipGalleryForFolder(galleryFolder);
                        g.Delegate = CALTADEX.ClipGallery.Serializers.FileSystem.StandardDelegate(galleryFolder);
                        g.Add(newClipItem, dataStream);
                        wnd.Close();
                    };

                    
                    this.MainWindow = wnd;
                    wnd.ShowDialog();
                    dataStream.Dispose();
                }
                else
                {
                    var arg = args[0];
                    if (arg.ToLower().EndsWith(".xml"))
                    {
                        Open(arg);
                    }
                    else 
                    {
                        // maybe argument is a folder path: a gallery's index, or the old one
                        var xmlpath = System.IO.Path.Combine(arg, CALTADEX.ClipGallery.Serializers.FileSystem.XMLFILENAME);
                        if (!System.IO.File.Exists(xmlpath))
                        {
                            xmlpath = System.IO.Path.Combine(arg, "index.xml");
                        }
                        if (System.IO.File.Exists(xmlpath))
                        {
                            Open(xmlpath);
                        }
                        else
                        {
                            MessageBox.Show("Invalid path: " + arg);
                            Shutdown(1);
                        }
                    }
                    
                }
            }


        }

        private ClipItem ClipFromFile(Gallery g, string infilename)
        {
            var fileExtension = System.IO.Path.GetExtension(infilename).ToLower().TrimStart('.');
            var title = System.IO.Path.GetFileNameWithoutExtension(infilename);

            if ((fileExtension == "png")
                ||(fileExtension == "jpg")
                ||(fileExtension == "jpeg")
                ||(fileExtension == "bmp")
                ||(fileExtension == "tif")
                ||(fileExtension == "gif")
                ||(fileExtension == "tiff"))
            {
                return g.MakeClipItem(title, fileExtension, "IMG");
            }
            else if (fileExtension == "csv")
            {
                return g.MakeClipItem(title, fileExtension, "CSV");
            }

            return g.MakeClipItem(title, fileExtension, "DNA");


        }

        private bool strCmp(string p1, string p2)
        {
            return p1.ToLower().CompareTo(p2.ToLower()) == 0;
        }

        private void Open(string filepath)
        {
            var folder = System.IO.Path.GetDirectoryName(filepath);

            var uithread = TaskScheduler.FromCurrentSynchronizationContext();

            Func<Gallery> makeGallery = delegate()
            {
                var gr = CALTADEX.ClipGallery.Serializers.FileSystem.ClipGalleryForFolder(folder);
                gr.Delegate = CALTADEX.ClipGallery.Serializers.FileSystem.StandardDelegate(
                    System.IO.Path.GetDirectoryName(filepath));
                return gr;
            };

            var wnd = new ClippingGalleryView(makeGallery());

            wnd.RefreshData = delegate()
            {
                wnd.ReplaceGallery(makeGallery());
            };

            wnd.ShowDialog();
        }

        private void ReloadGalleryWithRetry(string folder, Gallery.IClipGalleryDelegate del, 
            ClippingGalleryView wnd, int attempt, TaskScheduler uithread)
        {
            try
            {
                var g2 = CALTADEX.ClipGallery.Serializers.FileSystem.ClipGalleryForFolder(folder);
                g2.Delegate = del;
                                     
                wnd.ReplaceGallery(g2);
                Console.WriteLine("Reloaded OK");
            }
            catch (IOException iox)
            {
                Console.WriteLine("Reload failed; file in use, retrying soon...{0}",iox.Message);
                if (attempt < 10)
                {
                    Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(200);
                        })
                        .ContinueWith(delegate(Task t)
                            {
                                ReloadGalleryWithRetry(folder, del, wnd, attempt + 1, uithread);
                            }, 
                            CancellationToken.None, 
                            TaskContinuationOptions.None, 
                            uithread);
                }
            }
            
        }




        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            CALTADEX.ClipGallery.Exe.App app = new CALTADEX.ClipGallery.Exe.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
