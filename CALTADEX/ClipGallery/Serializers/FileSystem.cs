/*
 * Ties a gallery to a folder: it loads clips from the folder's XML index, supplies the file-backed
 * delegate, and reads, exports and serialises clip content and metadata. Every content read or
 * write goes through the gallery's Delegate. ClipGalleryForFolder assigns none, so callers set
 * one, as App does with StandardDelegate, before clips are opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace CALTADEX.ClipGallery.Serializers
{
    public static class FileSystem
    {
		public static readonly string XMLFILENAME = ".clips.xml";


        public static Gallery.IClipGalleryDelegate StandardDelegate(string clipfolder)
        {
            return new FSImpl(clipfolder);
        }


        // init the gallery from the index file in the folder
        public static Gallery ClipGalleryForFolder(string folder)
        {
            var ret = new Gallery();

            var xmlpath = Path.Combine(folder, XMLFILENAME);

            // if we don't have the new format.. check if we have the old...
            if (!File.Exists(xmlpath) && File.Exists(Path.Combine(folder,"index.xml")))
            {
                // The existence check below runs after this call, so an index that exists
                // afterwards is loaded.
                LegacyFileSystem.Convert(folder);
            }
           
            if (File.Exists(xmlpath))
            {
                var rootxml = File.ReadAllBytes(xmlpath);

                var doc = XElement.Load(new MemoryStream(rootxml));

                // Each child element is one clip; one that throws, such as on a missing attribute
                // or an unparsable date, is skipped so the rest still load.
                foreach (var e in doc.Elements())
                {
                    // load clip item; skip it if not successful
                    try 
                    {
                        var clip = ClipFromXMLNode(e);
                        if (clip != null)
                        {
                            ret.Add(clip, null);
                        }
                    }
                    catch 
                    {
                    }

                }

            }

            // With no index at all the returned gallery is empty.
            return ret;

        }


        public static System.Windows.Media.Imaging.BitmapSource Clip_GetImage(Gallery g, ClipItem imgclip)
        {
            return Clip_GetImage(g, imgclip, 0);
        }

        public static System.Windows.Media.Imaging.BitmapSource Clip_GetImage(Gallery g, ClipItem imgclip,int decodeWidth)
        {
            using (var stream = g.Delegate.readStream(g, imgclip))
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream; Freeze then lets other threads use it.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                // A width of 0 keeps the full decoded size; a positive width scales the height in
                // proportion.
                if (decodeWidth > 0)
                {
                    bi.DecodePixelWidth = decodeWidth;
                }
                bi.StreamSource = stream;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
        }


        public static System.IO.TextReader Clip_GetCSV(Gallery g, ClipItem csvclip)
        {
            var stream = g.Delegate.readStream(g, csvclip);
            if (stream != null)
            {
                // The caller owns the reader, and disposing it also closes the content stream.
                return new System.IO.StreamReader(stream);
            }
            return null;

        }

        public static System.IO.Stream WriteableStreamForItemContent(Gallery g, ClipItem newItem)
        {
            return g.Delegate.writeStream(g, newItem);
        }


		public static void ExportClip(Gallery g, ClipItem clip,string destinationFolder)
		{
			ExportClip(g, clip, destinationFolder, null);
		}

		public static void ExportClip(Gallery g, ClipItem clip, string destinationFolder,string destinationFilename)
		{
			using (var stream = g.Delegate.readStream(g, clip))
			{
                if (destinationFilename == null)
                {
                    destinationFilename = clip.Id + "." + clip.FileExtension;
                }

                // The extension is added only when the name does not already end with it,
                // case-insensitively: "report" and "reportcsv" get ".csv", "report.CSV" is kept.
                if (!destinationFilename.ToLower().EndsWith("." + clip.FileExtension.ToLower()))
                {
                    destinationFilename = destinationFilename + "." + clip.FileExtension;
                }

                // Cleaning runs after the extension is added, so a name over 250 characters loses
                // its end, extension included.
                destinationFilename = cleanFilename(destinationFilename);


				// File.Create replaces any existing file of that name in the destination folder.
				using (var outstream = System.IO.File.Create(System.IO.Path.Combine(destinationFolder, destinationFilename)))
				{
					stream.CopyTo(outstream);

				}
			}
		}


        // strip potentially offensive/unsupported characters, cap length to something sane.
        public static String cleanFilename(string filename)
        {
            string ret = filename;

            // strip chars not supported on linux or windows
            ret = string.Concat(ret.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));

            // NTFS supports up to 255 chars
            // OS X supports 255 chars
            // Linux supports 255 chars
            // let's go with 250 and call it a day

            if (ret.Length > 250)
            {
                ret = ret.Substring(0, 250);
            }

            return ret;
        }

        public static System.IO.Stream Clip_GetContentStream(Gallery g, ClipItem clip)
        {
            return g.Delegate.readStream(g, clip);
        }


        public static XElement XMLNodeForClip(ClipItem c)
        {
            // The element name is the clip's Kind, such as IMG, CSV or DNA from App; the
            // description goes in as CDATA, so its text needs no escaping.
            var node = new XElement(c.Kind);
            node.Add(new XAttribute("id", c.Id));
            node.Add(new XAttribute("created", c.Created));
            node.Add(new XAttribute("title", c.Title));
            node.Add(new XAttribute("ext", c.FileExtension));
            node.Add(new XCData(c.Description));

            return node;
        }


        public static ClipItem ClipFromXMLNode(XElement clipItemNode)
        {
            // Kind is upper-cased, so an element named img loads as IMG. Description takes the
            // element's joined text, which is the CDATA. A missing attribute throws here, and
            // ClipGalleryForFolder drops that clip.
            var ret = new ClipItem(clipItemNode.Name.LocalName.ToUpper())
            {
                Title = clipItemNode.Attribute("title").Value
            ,
                Id = clipItemNode.Attribute("id").Value
            ,
                Created = DateTime.Parse(clipItemNode.Attribute("created").Value)
            ,
                FileExtension = clipItemNode.Attribute("ext").Value
            ,
                Description = clipItemNode.Value
            };

            return ret;
        }
    }
}
