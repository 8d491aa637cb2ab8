/*
 * Tests the general toolkit under contention and round trips. It covers defaults dictionaries
 * saved as XML under the data folder, the command line parser, typed value dictionaries, and the
 * working-copy file wrapper. It also covers a collection that re-syncs to new item lists, and a
 * serial action queue fed by racing threads. Tests that change process or disk state, such as
 * XDG_DATA_HOME or temp folders, undo it inside the test.
 */
using System;
using System.IO;
using System.Linq;
using CALTADEX.ImageKit;
using CALTADEX.Kit;
using CALTADEX.Kit.Deprecated;
using Xunit;

namespace CALTADEX.Tests
{
    public class KitTests
    {
        [Fact]
        public void AppDefaultsSaveAndLoadThroughXml()
        {
            // the test's own defaults folder, not the user's
            var userDefaults = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var scratch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", scratch);
            var app = "CALTADEX.Tests";
            var d = new TLDict();
            // The values cover an int, a string containing an XML special character, a colour, and
            // a nested double, so the round trip must keep each type.
            d["interp"] = 2;
            d["name"] = "gel <1>";
            d["colour"] = Coloris.cyan;
            d.sub("itemdefaults").sub("12")["rp.lo"] = 0.25;
            TLDefaultsDict.saveAppDefaults(d, app);
            var back = TLDefaultsDict.loadAppDefaults(app);
            // An app with no saved defaults loads as an empty dictionary rather than failing.
            var empty = TLDefaultsDict.loadAppDefaults(app + ".none");
            // The variable is restored before asserting, so a failing assert cannot leave the
            // process pointed at the scratch folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userDefaults);
            Directory.Delete(scratch, true);

            Assert.Equal(2, (int)back["interp"]);
            Assert.Equal("gel <1>", back["name"]);
            Assert.Equal(Coloris.cyan, back["colour"]);
            Assert.Equal(0.25, back.sub("itemdefaults").sub("12")["rp.lo"]);
            Assert.Equal(0, empty.count);
        }

        [Fact]
        public void CommandLineParser()
        {
            // Both "--" and "/" prefixes are parsed, and "--invert" has no value but still
            // registers as a key. With the program's own name as the first element, bareValue
            // stays null.
            var p = new TLCommandLineParser("app.exe", new[] { "app.exe", "--src=gel.tif", "--invert", "/roi=1,2,3,4", "--n=5" });
            Assert.Equal("gel.tif", p.value("src"));
            Assert.True(p.containsKey("invert"));
            Assert.Equal("1,2,3,4", p.value("roi"));
            Assert.Equal(5, p.intValue("n"));
            Assert.Equal(7, p.intValue("missing", 7));
            Assert.Null(p.bareValue);
            // A lone argument without a prefix becomes bareValue.
            Assert.Equal("gel.tif", new TLCommandLineParser("x.exe", new[] { "gel.tif" }).bareValue);
        }

        [Fact]
        public void ValueDictReadsTypedValuesAndMissingKeysAsNull()
        {
            var d = new TLValueDict();
            d["n"] = TLValue.integer(3);
            d.sub("inner")["x"] = TLValue.real(1.5);
            Assert.Equal(3, d["n"].intValue);
            Assert.Equal(1.5, d["inner"].dictValue["x"].realValue);
            // A missing key reads as a null value rather than throwing, and its text is empty.
            Assert.True(d["missing"].isnull);
            Assert.Equal("", d["missing"].ToString());
            int n;
            Assert.True(d.tryGet("n", out n));
            Assert.Equal(3, n);
            // tryGet returns false for a missing key and sets the out value to the supplied
            // default 9.
            Assert.False(d.tryGet("missing", out n, 9));
            Assert.Equal(9, n);
        }

        [Fact]
        public void WorkingFileCommitsAndReverts()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var f = Path.Combine(dir, "a.txt");
            File.WriteAllText(f, "one");
            // Edits go to workingFilePath. revert brings back the original, commit copies the
            // working file over f, and close removes the working file.
            var w = new TLWorkingFileWrapper(f, null);
            File.WriteAllText(w.workingFilePath, "two");
            w.revert();
            Assert.Equal("one", File.ReadAllText(w.workingFilePath));
            File.WriteAllText(w.workingFilePath, "three");
            Assert.True(w.commit());
            Assert.Equal("three", File.ReadAllText(f));
            w.close();
            Assert.False(File.Exists(w.workingFilePath));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DeltaCollectionSyncReusesItsWrappers()
        {
            var c = new DeltaCollection<int>(new[] { 1, 2, 3 });
            var last = c[2];
            // Syncing from three items to two reuses wrappers: the former c[2] becomes c[1], with
            // its index updated to 1.
            c.sync(new[] { 7, 8 });
            Assert.Equal(new[] { 7, 8 }, c.Select(x => x.item));
            Assert.Same(last, c[1]);
            Assert.Equal(1, c[1].index);
            // A null list empties the collection.
            c.sync(null);
            Assert.Empty(c);
        }

        [Fact]
        public void SerialQueueRunsEveryActionOneAtATime()
        {
            // two threads enqueue at once on an idle queue, many times over
            var overlapped = false;
            var done = 0;
            // 500 trials with two enqueues each give 1000 actions.
            for (var trial = 0; trial < 500; trial++)
            {
                // A new queue per trial makes each race start on an idle queue.
                var q = new TLSerialQueue(new TLThread());
                var running = 0;
                Action work = () =>
                {
                    // A count above 1 means two actions were running at the same time.
                    if (System.Threading.Interlocked.Increment(ref running) > 1) overlapped = true;
                    // The spin keeps each action running long enough for an overlap to show up.
                    System.Threading.Thread.SpinWait(20000);
                    System.Threading.Interlocked.Decrement(ref running);
                    System.Threading.Interlocked.Increment(ref done);
                };
                using (var barrier = new System.Threading.Barrier(2))
                {
                    // The barrier releases both threads together, so their enqueue calls race.
                    var other = System.Threading.Tasks.Task.Run(() => { barrier.SignalAndWait(); q.enqueue(work); });
                    barrier.SignalAndWait();
                    q.enqueue(work);
                    other.Wait();
                }
            }
            // Actions run on the queue's thread, so the test waits up to 5 seconds for all 1000
            // before asserting.
            System.Threading.SpinWait.SpinUntil(() => System.Threading.Volatile.Read(ref done) == 1000, 5000);
            Assert.False(overlapped);
            Assert.Equal(1000, done);
        }
    }
}
