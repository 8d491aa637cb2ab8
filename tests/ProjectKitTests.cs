/*
 * Tests the SQLite-backed project file. It checks that items, parent-child relations, named data
 * streams and per-item defaults survive commit, close and reopen. It also covers removal, the
 * modified flag, conversion of a version 1 XML index, and a retry after a failed flush. Projects
 * are opened through SqliteProjectFile on a temp file. The data source is cast to
 * ProjectDataSourceSqliteWrapped to commit, flush or close it, and each opened project is closed
 * before its file is deleted. ProjectDataSourceSqlite is used directly where a test must write
 * below the project layer.
 */
using System.IO;
using System.Xml.Linq;
using CALTADEX.Kit;
using CALTADEX.ProjectKit;
using CALTADEX.ProjectKit.Data;
using Mono.Data.Sqlite;
using Xunit;

namespace CALTADEX.Tests
{
    public class ProjectKitTests
    {
        static string Read(ProjectItem item, string name)
        {
            // The helper opens the item's named stream and reads it whole as text.
            using (var r = new StreamReader(item.readStreamNamed(name)))
                return r.ReadToEnd();
        }

        [Fact]
        public void ProjectFileKeepsItemsRelationsFilesAndDefaults()
        {
            var file = SqliteProjectFile.createInTemp();
            var project = SqliteProjectFile.open(file);
            var gel = project.newItem("img");
            gel.name = "gel";
            var lane = project.newItem("lane");
            project.addRelation(gel, lane);
            using (var w = new StreamWriter(lane.writeStreamNamed("bands.csv")))
                w.Write("1,2");
            lane.defaults["rp.lo"] = 0.25;
            // The index is written before the commit, and commit reports success with true.
            project.writeIndex();
            var ds = (ProjectDataSourceSqliteWrapped)project.dataSource;
            Assert.True(ds.commit());
            ds.close();
            // create on a file that already exists returns false and leaves the saved project in
            // place for the reopen below.
            Assert.False(SqliteProjectFile.create(file));

            var back = SqliteProjectFile.open(file);
            var backGel = back.itemWithID(gel.id);
            Assert.Equal("gel", backGel.name);
            // The relation survives reopening: gel's only child is lane.
            Assert.Equal(new[] { lane.id }, System.Array.ConvertAll(backGel.children(), i => i.id));
            Assert.Equal("1,2", Read(back.itemWithID(lane.id), "bands.csv"));
            // datafileNames lists the item's stream names.
            Assert.Equal(new[] { "bands.csv" }, back.itemWithID(lane.id).datafileNames);
            Assert.Equal(0.25, back.itemWithID(lane.id).defaults["rp.lo"]);
            ((ProjectDataSourceSqliteWrapped)back.dataSource).close();
            File.Delete(file);
        }

        [Fact]
        public void StreamClosedTwiceKeepsItsBytes()
        {
            var file = SqliteProjectFile.createInTemp();
            var project = SqliteProjectFile.open(file);
            var item = project.newItem("lane");
            // The stream is disposed twice, once by the StreamWriter and once by the outer using,
            // and the written bytes must survive.
            using (var s = item.writeStreamNamed("notes"))
            using (var w = new StreamWriter(s))
                w.Write("kept");
            Assert.Equal("kept", Read(item, "notes"));
            ((ProjectDataSourceSqliteWrapped)project.dataSource).close();
            File.Delete(file);
        }

        [Fact]
        public void RemovedItemStaysDeletedAndMarksTheProjectModified()
        {
            var file = SqliteProjectFile.createInTemp();
            var project = SqliteProjectFile.open(file);
            var ds = (ProjectDataSourceSqliteWrapped)project.dataSource;
            var kept = project.newItem("lane");
            var gone = project.newItem("lane");
            using (var w = new StreamWriter(kept.writeStreamNamed("data")))
                w.Write("k");
            // Only kept's data is committed; gone's stream is written after this commit.
            ds.commit();
            using (var w = new StreamWriter(gone.writeStreamNamed("data")))
                w.Write("g");
            project.removeItem(gone);
            // gone was removed before the flush, so its pending stream is not stored.
            ds.flush();
            Assert.False(project.containsStreamForItemFileNamed(gone.id, "data"));

            ds.commit();
            project.removeItem(kept);
            // Removing an item that was already committed marks the source modified.
            Assert.True(ds.isModified);
            ds.close();
            File.Delete(file);
        }

        [Fact]
        public void VersionOneFileIsConvertedWithItsItemDefaults()
        {
            var file = SqliteProjectFile.createInTemp();
            // A raw data source on the fresh file lets the old index be stored directly.
            var raw = new ProjectDataSourceSqlite(file);
            var defaults = new TLDict();
            defaults["nextid"] = 4;
            defaults.sub("itemdefaults");
            var old = new XElement("project", new XAttribute("version", "1.0.0.0"),
                new XElement("defaults", defaults.valueDictXML()),
                new XElement("items",
                    new XElement("i", new XAttribute("id", 0), new XAttribute("k", "img"), new XAttribute("pref", 1), new XAttribute("c", "#00ff00"),
                        new XElement("rp", new XAttribute("lo", 10), new XAttribute("hi", 900))),
                    new XElement("i", new XAttribute("id", 1), new XAttribute("k", "bmp"), new XAttribute("w", 64), new XAttribute("h", 32), new XAttribute("t", "gel.tif")),
                    new XElement("i", new XAttribute("id", 2), new XAttribute("k", "img")),
                    new XElement("i", new XAttribute("id", 3), new XAttribute("k", "bmp"))),
                new XElement("relations"));
            using (var s = raw.writeStreamForItemFileNamed(-1, "index.xml"))
                old.Save(s);
            raw.flush();

            var project = SqliteProjectFile.open(file);
            var img = project.itemWithID(0).defaults;
            // The rp element's lo and hi attributes become the defaults "rp.lo" and "rp.hi" as
            // doubles.
            Assert.Equal(10.0, img["rp.lo"]);
            Assert.Equal(900.0, img["rp.hi"]);
            Assert.Equal(1, img["bmpid"]);
            // On the bmp item, w becomes the width default and t becomes the item name.
            Assert.Equal(64, project.itemWithID(1).defaults["width"]);
            Assert.Equal("gel.tif", project.itemWithID(1).name);
            // A bmp item with no w attribute gets width -1.
            Assert.Equal(-1, project.itemWithID(3).defaults["width"]);
            ((ProjectDataSourceSqliteWrapped)project.dataSource).close();
            File.Delete(file);
            // Conversion leaves a .bak file beside the project, which is removed here as well.
            File.Delete(Path.ChangeExtension(file, ".bak"));
        }

        [Fact]
        public void WriteThatFailsAtFlushIsWrittenByTheNextFlush()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".smp");
            // CreateFile makes a bare SQLite file without SqliteProjectFile.create, and the first
            // flush of the pending write throws on it.
            SqliteConnection.CreateFile(file);
            var ds = new ProjectDataSourceSqlite(file);
            using (var w = new StreamWriter(ds.writeStreamForItemFileNamed(0, "data")))
                w.Write("x");
            Assert.ThrowsAny<System.Exception>(() => ds.flush());
            // create then succeeds on that file, and the next flush writes the stream that failed
            // before, which a new data source finds.
            Assert.True(SqliteProjectFile.create(file));
            ds.flush();
            Assert.True(new ProjectDataSourceSqlite(file).containsStreamForItemFileNamed(0, "data"));
            File.Delete(file);
        }

        [Fact]
        public void RemovingAnItemRemovesItsChildrenAndExplicitIdsAreNotReused()
        {
            var file = SqliteProjectFile.createInTemp();
            var project = SqliteProjectFile.open(file);
            var gel = project.newItem("img");
            var lane = project.newItem("lane");
            var other = project.newItem("img");
            project.addRelation(gel, lane);
            // Adding an item with an id that is already used throws.
            Assert.Throws<System.NotSupportedException>(() => project.addItem(new ProjectItem(project, other.id, "img", null)));

            // Removing gel also removes its child lane and their relation, leaving only other.
            project.removeItem(gel);
            Assert.Equal(new[] { other }, project.items);
            Assert.Empty(project.relations);
            ((ProjectDataSourceSqliteWrapped)project.dataSource).close();
            File.Delete(file);
        }
    }
}
