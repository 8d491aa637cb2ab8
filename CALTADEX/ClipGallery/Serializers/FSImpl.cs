/*
 * Stores a gallery in one folder as an XML index plus one content file per clip. The gallery calls
 * it after adds, deletes and metadata edits, and each call rewrites the whole index from the
 * gallery's current items. An add first copies the new content into the clip's file. Clip paths
 * are built from Id and extension, and each is checked to lie inside the folder before any file is
 * opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CALTADEX.ClipGallery.Serializers
{
    class FSImpl : Gallery.IClipGalleryDelegate
    {
        private String _folder;

        public FSImpl(string folder)
        {
            _folder = folder;
        }

        public string folder
        {
            get { return _folder; }
        }

        private void SaveIndex(Gallery g)
        {
            var xmlpath = System.IO.Path.Combine(_folder, FileSystem.XMLFILENAME);
            // The root is "Clips" with one child per item, in the gallery's item order; an empty
            // gallery gives an empty root.
            var root = new XElement("Clips", g.Items.Select(c => FileSystem.XMLNodeForClip(c)));

            var memstream = new System.IO.MemoryStream();
            root.Save(memstream);

            memstream.Position = 0;

            var bytes = new byte[memstream.Length];
            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // saved XML, so only Length bytes are copied.
            Array.Copy(memstream.GetBuffer(), bytes, memstream.Length);

            System.IO.File.WriteAllBytes(xmlpath, bytes);
        }

        public void ClipGalleryDidDeleteItem(Gallery g, ClipItem item)
        {
            this.SaveIndex(g);
        }

        public void ClipGalleryDidAddItem(Gallery g, ClipItem newItem, System.IO.Stream img)
        {
            // Throws UnauthorizedAccessException for an Id that escapes the folder, before any
            // content is written.
            var filename = this.filenameForItem(g, newItem);
            
            // write item content
            using (var o = FileSystem.WriteableStreamForItemContent(g, newItem))
            {
                var bufsize = 16 * 1024;
                var buf = new byte[bufsize];
                // Copies in 16 KB chunks from the stream's current position until Read returns 0,
                // so a stream not rewound to its start loses its leading bytes.
                var nbytes = img.Read(buf, 0, bufsize);
                while (nbytes > 0)
                {
                    o.Write(buf, 0, nbytes);
                    nbytes = img.Read(buf, 0, bufsize);
                }
            }

            // write index
            this.SaveIndex(g);
        }

        private string filenameForItem(Gallery g, ClipItem item)
        {
            var ret = item.Id;
            ret = Path.Combine(_folder, ret);
            // Example: folder C:\g, Id abc and extension png give C:\g\abc.png; an Id such as ..\x
            // resolves outside the folder and is rejected.
            ret = ret + "." + item.FileExtension;

            if (!isInsideFolder(ret))
            {
                throw new UnauthorizedAccessException("Clip file path lies outside the gallery folder: " + ret);
            }

            return ret;
        }

        private bool isInsideFolder(string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(_folder) ? "." : _folder);
            // The trailing separator stops a sibling folder such as C:\gallery2 from matching the
            // base C:\gallery.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public void ClipGalleryMetadataDidChange(Gallery g)
        {
            // write index
            this.SaveIndex(g);
        }

        public System.IO.Stream readStream(Gallery g, ClipItem item)
        {
            var fname = filenameForItem(g, item);
            if (File.Exists(fname))
            {
                // Null when no content file exists; the caller owns and disposes the returned
                // stream.
                return File.OpenRead(fname);
            }
            return null;
        }

        public System.IO.Stream writeStream(Gallery g, ClipItem item)
        {
            var fname = filenameForItem(g, item);
            return File.OpenWrite(filenameForItem(g,item));
        }


        public object item { get; set; }
    }
}
