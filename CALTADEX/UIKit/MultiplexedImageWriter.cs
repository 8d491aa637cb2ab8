/*
 * Saves channels as a .ds list file at dest plus one TIFF per channel in the same folder, named
 * base_channelname.tif. Every target TIFF is checked first. With overwrite off, any existing one
 * makes the method return false before anything is written; with overwrite on, it is deleted. The
 * .ds lines name the channels UNSEP_CHANNEL1, UNSEP_CHANNEL2 and so on, in the form the loader
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using ImageKit = CALTADEX.ImageKit;

namespace CALTADEX
{
	namespace UIKit
	{
		public static class MultiplexedImageWriter
		{
			public static bool Write(MultiplexedImageComponent[] imageChannels, string dest, bool overwrite)
			{
				var folder = Path.GetDirectoryName(dest);
				var baseFilename = Path.GetFileNameWithoutExtension(dest);
				int i = 1;
				// The counter advances only for channels with a null name: names null, "a", null
				// under base "scan" give scan_1.tif, scan_a.tif and scan_2.tif.
				var jchans = imageChannels.Select(c => new { channel = c, filename = string.Format("{0}_{1}.tif", baseFilename, c.name ?? (i++).ToString()) }).ToArray();

				foreach (var jc in jchans)
					if (File.Exists(Path.Combine(folder, jc.filename)))
					{
						if (overwrite)
							File.Delete(Path.Combine(folder, jc.filename));
						else
							return false;
					}

				//// create custom ds file

				using (var f = new StreamWriter(dest))
				{
					f.WriteLine("[MD_FILE]");
					f.WriteLine("MDDSFILE=1");
					f.WriteLine("[DATASET]");
					f.WriteLine("DSFILETYPE=575");
					f.WriteLine("DS_UNSEP_CHANNEL_COUNT={0}", imageChannels.Length);
					i = 1;
					foreach (var jc in jchans)
						f.WriteLine("UNSEP_CHANNEL{0}={1}", i++, jc.filename);
				}


				/// write channel images

				foreach (var jc in jchans)
				{
					var filename = Path.Combine(folder, jc.filename);

					// The tag is removed from the channel's own image memory, so the removal
					// persists after the write.
					if (jc.channel.imageMemory.Tags.Contains(ImageKit.Internal.CustomTags.ResolutionUnit))
						jc.channel.imageMemory.Tags.Remove(ImageKit.Internal.CustomTags.ResolutionUnit);

					ImageKit.ImageIO.write(jc.channel.imageMemory, filename);
				}

				return true;
			}
		}
	}
}
