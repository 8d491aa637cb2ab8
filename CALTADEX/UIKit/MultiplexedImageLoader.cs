/*
 * Builds a MultiplexedImage from a file. A .ds file is read as a list of channel images: each line
 * starting with unsep_channel names one file, resolved against the .ds file's folder. Each of
 * those images becomes a channel colored red, green and cyan in turn. Any other file is read as a
 * single channel with the default spectrum. Every channel gets levels from histogram analysis and
 * starts active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using ImageKit = CALTADEX.ImageKit;
using CALTADEX;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace CALTADEX
{
	namespace UIKit
	{
		public static class DSFileReader
		{
			public static string[] imageFiles(string dsFile)
			{
				var bytes = File.ReadAllBytes(dsFile);
				var folder = Path.GetDirectoryName(dsFile);
				var reader = new StreamReader(new MemoryStream(bytes));
				var res = new List<String>();
				while (!reader.EndOfStream)
				{
					// The key matches in any letter case because the whole line is lower-cased,
					// which also lower-cases the file name taken from the text after the last '='.
					var line = reader.ReadLine().ToLower();
					if (line == null)
						continue;
					if(line.StartsWith("unsep_channel"))
					{
						var splits = line.Split(new char[] { '=' });
						var filename = splits.LastOrDefault();
						if (dsFile != null)
							res.Add(Path.Combine(folder, filename));
					}
				}
				return res.ToArray();
			}
		}

		public static class MultiplexedImageLoader
		{
			/// <summary>
			/// Colors are chosen by channel index modulo 3, so the fourth channel is red again.
			/// </summary>
			public static readonly ImageKit.Colori[] defCols = new ImageKit.Colori[] { ImageKit.Coloris.red, ImageKit.Coloris.green, ImageKit.Coloris.cyan };

			public static MultiplexedImage loadDS(string filename) 
			{
				var files = DSFileReader.imageFiles(filename);
				// A .ds file with no channel lines gives an empty image whose width and height are
				// -1.
				if(files.Length == 0)
					return new MultiplexedImage();
				return multiplexImageWithFiles(files);
			}

			public static MultiplexedImage load(string filename)
			{
				if (Path.GetExtension(filename).ToLower() == ".ds")
					return loadDS(filename);

				var img = ImageKit.ImageIO.read(filename);

				var mimg = new MultiplexedImage();
				mimg.components = new MultiplexedImageComponent[] { new MultiplexedImageComponent { imageComponent = new ImageKit.imageComponent_t { imageMemory = img, colorSpectrum = ImageKit.colorSpectrum_t.def, range = ImageKit.HistogramAnalysis.autoLevels(img), name = Path.GetFileNameWithoutExtension(filename) }, active = true } };
				return mimg;
			}

			public static MultiplexedImage multiplexImageWithFiles(IEnumerable<string> filenames)
			{
				var mimg = new MultiplexedImage { components = filenames.Select(f => new { img = ImageKit.ImageIO.read(f), name = Path.GetFileNameWithoutExtension(f) }).Select((mem, i) => new MultiplexedImageComponent { imageComponent = new ImageKit.imageComponent_t { imageMemory = mem.img, colorSpectrum = ImageKit.colorSpectrum_t.simple(defCols[i % defCols.Length]), range = ImageKit.HistogramAnalysis.autoLevels(mem.img), name = mem.name }, active = true }).ToArray() };
				return mimg;
			}

			public static string FilenameFilterForSupportedImageTypes() { return ImageKit.ImageIO.filenameFilterForSupportedImageTypes + ";*.ds"; }
		}
	}
}
