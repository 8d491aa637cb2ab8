/*
 * Exercises the clip gallery's folder workflow on a scratch directory. Files are copied in as
 * clips, the index is written and reread, and clips are exported and removed. Legacy indexes and
 * table files are converted when a folder is opened. Each test gets its own random folder, which
 * Dispose removes after the test. The Add and Open helpers follow the same order every time: build
 * the gallery for a folder, attach the folder's standard delegate, then act on it. The tests only
 * add, save or remove through a gallery that has a delegate attached.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALTADEX.ClipGallery;
using CALTADEX.ClipGallery.Serializers;
using Xunit;

namespace CALTADEX.Tests
{
    /// <summary>
    /// The gallery jobs through the serializers and the model, as App joins them (the windows are WPF).
    /// </summary>
    public class ClipGalleryTests : IDisposable
    {
        /// <summary>
        /// A random folder name under the temp path keeps runs from sharing files; xUnit builds a
        /// new instance per test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            // The recursive delete also removes the converted, exported and .deprecated files that
            // tests leave behind.
            Directory.Delete(dir, true);
        }

        /// <summary> What "add folder file" does once the edit window's add button is pressed. </summary>
        ClipItem Add(string folder, string file, string kind)
        {
            var g = FileSystem.ClipGalleryForFolder(folder);
            // The title is the file name without its extension, and the extension is passed
            // without its dot: "gel.png" gives "gel" and "png". The file must have an extension,
            // since Substring(1) on the empty result of GetExtension throws.
            var clip = g.MakeClipItem(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).Substring(1), kind);
            using (var data = File.OpenRead(file))
            {
                // The clip made by the first gallery instance is added through a second instance
                // of the same folder, so a clip does not need to come from the gallery it is added
                // to.
                g = FileSystem.ClipGalleryForFolder(folder);
                g.Delegate = FileSystem.StandardDelegate(folder);
                // Add reads from the open source stream, which stays open until Add returns.
                g.Add(clip, data);
            }
            return clip;
        }

        /// <summary> What Open does: the gallery of the index's folder, saved through that folder. </summary>
        static Gallery Open(string folder)
        {
            var g = FileSystem.ClipGalleryForFolder(folder);
            g.Delegate = FileSystem.StandardDelegate(folder);
            return g;
        }

        [Fact]
        public void AddedClipsAreStoredAndReopened()
        {
            var gallery = Directory.CreateDirectory(Path.Combine(dir, "gallery")).FullName;
            File.WriteAllBytes(Path.Combine(dir, "gel.png"), new byte[] { 1, 2, 3 });
            File.WriteAllText(Path.Combine(dir, "bands.csv"), "a,b\n1,2\n");
            var img = Add(gallery, Path.Combine(dir, "gel.png"), "IMG");
            var csv = Add(gallery, Path.Combine(dir, "bands.csv"), "CSV");

            // The stored copy is named by the clip's Id plus its extension, not by the source
            // name, and must hold the exact bytes.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(gallery, img.Id + ".png")));
            Assert.True(File.Exists(Path.Combine(gallery, FileSystem.XMLFILENAME)));
            var back = Open(gallery);
            // Reopening from the index keeps insertion order: gel first, then bands.
            Assert.Equal(new[] { "gel", "bands" }, back.Items.Select(c => c.Title));
            Assert.Equal(new[] { "IMG", "CSV" }, back.Items.Select(c => c.Kind));
            // Items[1] is the CSV clip, and the reader returns its stored text unchanged.
            using (var reader = FileSystem.Clip_GetCSV(back, back.Items[1]))
                Assert.Equal("a,b\n1,2\n", reader.ReadToEnd());

            back.Items[0].Description = "the gel";
            // Reopening proves that Save wrote the edited description to the index rather than
            // only holding it in memory.
            back.Save();
            Assert.Equal("the gel", Open(gallery).Items[0].Description);
        }

        [Fact]
        public void ExportedClipAndDeletedClip()
        {
            var gallery = Directory.CreateDirectory(Path.Combine(dir, "gallery")).FullName;
            var exported = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            File.WriteAllText(Path.Combine(dir, "bands.csv"), "x");
            File.WriteAllText(Path.Combine(dir, "seq.fasta"), "ACGT");
            var csv = Add(gallery, Path.Combine(dir, "bands.csv"), "CSV");
            Add(gallery, Path.Combine(dir, "seq.fasta"), "DNA");

            var g = Open(gallery);
            // The export is named by Id plus extension in the target folder, as in the gallery
            // itself.
            FileSystem.ExportClip(g, g.Items[0], exported);
            Assert.Equal("x", File.ReadAllText(Path.Combine(exported, csv.Id + ".csv")));

            // No Save is called here, yet a fresh Open sees the removal, so Remove updates the
            // stored index itself.
            g.Remove(g.Items[0]);
            Assert.Equal(new[] { "seq" }, Open(gallery).Items.Select(c => c.Title));
        }

        [Fact]
        public void OldIndexAndTablesAreConvertedOnOpen()
        {
            // This is an index in the older layout: an element name per clip type, a storage
            // attribute naming the file, and index.xml as the file name.
            new XElement("Clips",
                new XElement("RasterClipItem", new XAttribute("created", "2010-05-01"), new XAttribute("title", "old gel"), new XAttribute("storage", "img1.bmp"), "desc"),
                new XElement("TableClipItem", new XAttribute("created", "2010-05-02"), new XAttribute("title", "old table"), new XAttribute("storage", "t1.table"))
            ).Save(Path.Combine(dir, "index.xml"));
            File.WriteAllText(Path.Combine(dir, "img1.bmp"), "bmp");
            // This is the older table layout: header titles, then rows of cells that each hold a
            // Value.
            new XElement("Table",
                new XElement("Headers", new XElement("H", new XAttribute("title", "A")), new XElement("H", new XAttribute("title", "B"))),
                new XElement("Rows", new XElement("R", new XElement("C", new XElement("Value", "1")), new XElement("C", new XElement("Value", "2"))))
            ).Save(Path.Combine(dir, "t1.table"));

            // Opening converts the folder in place, and the asserts below check each step.
            var g = Open(dir);

            Assert.Equal(new[] { "old gel", "old table" }, g.Items.Select(c => c.Title));
            // The raster clip keeps its bmp file, while the table clip now points at a csv file.
            Assert.Equal(new[] { "bmp", "csv" }, g.Items.Select(c => c.FileExtension));
            // Cells are tab separated with a tab after the last one: headers A, B give "A\tB\t\n",
            // and the row 1, 2 gives "1\t2\t\n".
            Assert.Equal("A\tB\t\n1\t2\t\n", File.ReadAllText(Path.Combine(dir, "t1.csv")));
            // Converted sources are kept under a .deprecated suffix rather than deleted.
            Assert.True(File.Exists(Path.Combine(dir, "t1.table.deprecated")));
            Assert.True(File.Exists(Path.Combine(dir, "index.xml.deprecated")));
            Assert.True(File.Exists(Path.Combine(dir, FileSystem.XMLFILENAME)));
        }

        [Fact]
        public void IndexEntriesThatDoNotParseAreSkippedAndIdsStayInTheFolder()
        {
            new XElement("Clips",
                new XElement("IMG", new XAttribute("id", "a"), new XAttribute("created", "2020-01-01"), new XAttribute("title", "kept"), new XAttribute("ext", "png")),
                new XElement("IMG", new XAttribute("id", "b"), new XAttribute("title", "no date"), new XAttribute("ext", "png"))
            ).Save(Path.Combine(dir, FileSystem.XMLFILENAME));
            var g = Open(dir);
            // The undated entry is dropped from Items instead of making the open fail.
            Assert.Equal(new[] { "kept" }, g.Items.Select(c => c.Title));

            var outside = g.MakeClipItem("x", "png", "IMG");
            // An Id with a parent-directory segment would resolve to a file beside the gallery
            // folder rather than inside it.
            outside.Id = "../escaped";
            Assert.Throws<UnauthorizedAccessException>(() => g.Add(outside, new MemoryStream(new byte[] { 1 })));
            // The throw must come before any write: nothing may appear in the parent of the
            // gallery folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dir), "escaped.png")));
        }
    }
}
