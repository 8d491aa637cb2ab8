/*
 * A WPF window that edits the shared ConverterConfig settings and previews a chosen image through
 * ConvertImage.exe. The invert and rgb properties read and write ConverterConfig directly, and the
 * option lists supply the values a selector can offer. Choosing a file stores its path and runs
 * updatePreview, and later selection changes run it again. Each preview launches the converter,
 * waits for it, reads the result back and shows it.
 */
using ConvertImage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ConvertImageConfig {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Holds no copy of its own, so every get and set goes straight to ConverterConfig.interp.
        /// </summary>
        public interp_t invert {
            get { return ConverterConfig.interp; }
            set { ConverterConfig.interp = value; }
        }

        public rgb_t rgb {
            get { return ConverterConfig.rgb; }
            set { ConverterConfig.rgb = value; }
        }

        public IEnumerable<interp_t> invertOptions =>
            new[] {
                interp_t.NEVER,
                interp_t.ALWAYS,
                interp_t.AUTO
            };

        public IEnumerable<rgb_t> rgbOptions =>
            new[] {
                rgb_t.NO,
                rgb_t.YES
            };

        public static readonly NameConverter nameConverter = new NameConverter();

        void onChoosePreviewImg(object sender, RoutedEventArgs e) {
            var dlg = new Microsoft.Win32.OpenFileDialog() {
                RestoreDirectory = true,
                Title = "Choose Preview Image"
            };
            // ShowDialog returns bool?, so a null result is treated like a cancel.
            if (dlg.ShowDialog() ?? false) {
                _previewFile = dlg.FileName;
                updatePreview();
            }
        }

        void updatePreview() {
            var converterPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "ConvertImage.exe"
            );
            // The output sits beside the source, for example photo.png becomes
            // photo.png.preview.tif. Any existing file is deleted first so that a stale result
            // cannot pass the check after the run.
            var tempFile = _previewFile + ".preview.tif";
            if (File.Exists(tempFile)) { File.Delete(tempFile); }
            using (var converter = Process.Start(
                new ProcessStartInfo() {
                    FileName = converterPath,
                    Arguments = $"\"{_previewFile}\" \"{tempFile}\" \"-1\""
                }
            )) {
                // Blocks the UI thread until the converter process exits.
                converter.WaitForExit();
                // A run that fails or writes nothing leaves no preview to read: say so instead.
                if (converter.ExitCode != 0 || !File.Exists(tempFile)) {
                    MessageBox.Show("ConvertImage.exe could not convert " + _previewFile);
                    return;
                }
            }
            var im = CALTADEX.ImageKit.ImageIO.read(tempFile);
            var bitmapSrc = CALTADEX.UIKit.ImageMemoryRenderer.bitmapSource(
                im.Width, im.Height,
                new[] {
                    new CALTADEX.ImageKit.imageComponent_t() {
                        colorSpectrum = CALTADEX.ImageKit.colorSpectrum_t.def,
                        imageMemory = im,
                        range = CALTADEX.ImageKit.HistogramAnalysis.autoLevels(im)
                    }
                }
            );
            File.Delete(tempFile);
            _previewImage.Source = bitmapSrc;
        }

        string _previewFile;

        void onSelChange(object sender, SelectionChangedEventArgs e) {
            // Until an image has been chosen there is nothing to preview.
            if (_previewFile != null) { updatePreview(); }
        }

        void onShowLogFile(object sender, RoutedEventArgs e) {
            // Copies the roaming application data folder path and shows it, rather than opening
            // any file.
            var s = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData
            );
            Clipboard.SetText(s);
            MessageBox.Show(s);
        }
    }
}
