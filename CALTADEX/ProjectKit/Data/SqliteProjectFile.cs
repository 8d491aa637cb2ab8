using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using CALTADEX.ImageKit;
using CALTADEX.Kit;
using CALTADEX.ProjectKit.Data.Internal;

namespace CALTADEX.ProjectKit.Data {
	/// <summary>
	/// SqliteProjectFile creates and opens project files stored in Sqlite.
	/// It requires Mono.Data.Sqlite to be set up.
	/// </summary>
	public static class SqliteProjectFile {

		/// <summary>
		/// Returns false if the table, the index or the flush fails, and deletes the file only when
		/// this call made it. An existing file is kept and reused; one that already holds a project
		/// fails at CREATE TABLE and stays as it was.
		/// </summary>
		public static bool create(string filename) {
			bool existed = File.Exists(filename);
			//confirm that the file doesn't exist
			if (!existed) {
				SqliteConnection.CreateFile(filename);
			}

			//create a table in the database
			try {
				using (DbConnection connection = ProjectDataSourceSqlite.connectionForFile(filename)) {
					using (var statement = connection.CreateCommand()) {
						statement.CommandText = string.Format("CREATE TABLE {0}( {1} TEXT NOT NULL, {2} BLOB NOT NULL ); ",
																	 ProjectDataSourceADO.tablename, ProjectDataSourceADO.col_name, ProjectDataSourceADO.col_content);
						statement.ExecuteNonQuery();
					}
				}
				//make an index
				var proj = new Project(new ProjectDataSourceSqlite(filename));
				// The index has to be written through the data source and flushed. Until the flush
				// it sits only in the memory buffer.
				proj.writeIndex();
				proj.dataSource.flush();
			} catch {
				if (!existed) File.Delete(filename); //get rid of a failed file.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Creates a Project within the current user's temporary directory, and
		/// returns the file so that it can be used immediately
		/// </summary>
		public static string createInTemp() {
			string filename = Path.GetTempPath();
			filename = Path.Combine(filename, "spotmap");
			if (!Directory.Exists(filename)) Directory.CreateDirectory(filename);
			// Ticks keep each name distinct, for example "ssproj.638000000000000000.smp", so
			// repeated calls do not collide.
			filename = Path.Combine(filename, string.Format("ssproj.{0}.smp", DateTime.Now.Ticks));
			if (create(filename)) return filename;
			else return null;
		}

		public static Project open(string file) {
			var datasource = new ProjectDataSourceSqliteWrapped(file, Path.GetTempPath());
			//check if datasource is out of date. if so then convert and save.
			if (readVersion(datasource) == "1.0.0.0") {
				// The backup is taken before convert rewrites the index, and the result is
				// committed only when convert returns true.
				datasource.file.backup();
				if (convert(datasource)) {
					datasource.commit();
				}
			}
			//now we can read it
			var proj = ProjectXMLReader.readProjectXML(datasource);
			proj.name = Path.GetFileNameWithoutExtension(file);
			return proj;
		}

		/// <summary>
		/// Opens the file directly, without creating a local temp copy for writing.
		/// Use open() instead for normal usage. open_direct is for debugging.
		/// </summary>
		public static Project open_direct(string file) {
			var proj = ProjectXMLReader.readProjectXML(new ProjectDataSourceSqlite(file));
			proj.name = Path.GetFileNameWithoutExtension(file);
			return proj;
		}

		private static XElement indexXMLWithDataSource(Project.DataSource ds) {
			XElement xml = null;
			// Item id -1 holds project-level files such as "index.xml" and "defaults". A missing
			// index gives a null stream, and XElement.Load then throws.
			using (Stream indexStream = ds.readStreamForItemFileNamed(-1, "index.xml")) {
				xml = XElement.Load(indexStream);
			}
			return xml;
		}

		private static string readVersion(Project.DataSource ds) {
			return indexXMLWithDataSource(ds).Attribute("version").getString("");
		}

		/// <summary>
		/// Converts from a datasource's version of format 1.0.0.0 to format 1.1.0.0
		/// basically merges all default values back into the individual itemdefaults.
		/// </summary>
		private static bool convert(Project.DataSource dataSource) {
			XElement xml = indexXMLWithDataSource(dataSource);

			XElement defaultsNode = xml.Descendants("defaults").First();
			TLDict defaultsdict = defaultsNode.parseDict();

			dynamic itemDefaults = defaultsdict["itemdefaults"];


			// A local function that captures itemDefaults, so it sees the replacement TLDict
			// assigned below. When an id has no entry, a new dict is stored under it.
			TLDict itemDefaultsNodeForItemID(int itemid) {
				string ch = itemid.ToString();
				return ((TLDict)itemDefaults).sub(ch);
			}

			//quick fix for blanking out itemdefaults (a previous version had a bug)
			if (itemDefaults == null) {
				itemDefaults = new TLDict();
				defaultsdict["itemdefaults"] = itemDefaults;
			}

			// A missing nextid becomes -1 and is still written as the items node's "next"
			// attribute.
			int nextid = (int)(defaultsdict["nextid"] ?? -1);
			defaultsdict.remove("nextid");

			//move nextid from the defaults to the items node
			xml.Descendants("items").First().Add(new XAttribute("next", nextid));

			//convert renderprefs to itemdefaults
			foreach (XElement rpel in xml.Descendants("rp").ToArray()) { // ToArray so that we can remove items safely
				int id = rpel.Parent.Attribute("id").getInt(0);
				double lo = rpel.Attribute("lo").getDouble(0);
				// If the attributes are missing, lo defaults to 0 and hi to 1.
				double hi = rpel.Attribute("hi").getDouble(1);
				TLDict it = itemDefaultsNodeForItemID(id);
				it["rp.lo"] = lo;
				it["rp.hi"] = hi;
				rpel.Remove();
			}

			//convert idefs to itemdefaults
			foreach (XElement ide in xml.Descendants("i").Where(x => x.Attribute("k").getString("") == "img")) {
				TLDict it = itemDefaultsNodeForItemID(ide.Attribute("id").getInt(0));
				var prefatt = ide.Attribute("pref");
				var catt = ide.Attribute("c");
				int picid = prefatt.getInt(-1);
				Colori color = catt.getColor("#ffffff");
				// The bitmap id and color are stored only when "pref" held a non-negative id. The
				// attributes are removed either way.
				if (picid >= 0) {
					it["bmpid"] = picid;
					it["color"] = color;
				}
				prefatt?.Remove();
				catt?.Remove();
			}

			//convert bdefs to itemdefaults
			foreach (XElement bde in xml.Descendants("i").Where(x => x.Attribute("k").getString("") == "bmp")) {
				TLDict it = itemDefaultsNodeForItemID(bde.Attribute("id").getInt(0));
				var watt = bde.Attribute("w");
				var hatt = bde.Attribute("h");
				var tatt = bde.Attribute("t");
				int w = watt.getInt(-1);
				int h = hatt.getInt(-1);
				string t = tatt.getString("");
				watt?.Remove();
				hatt?.Remove();
				tatt?.Remove();
				// The old "t" text moves to the "n" attribute. A missing "t" gives an empty name.
				bde.Add(new XAttribute("n", t));
				it["width"] = w;
				it["height"] = h;
			}

			// The defaults are written out as their own file before the node is removed from the
			// index, so the index no longer carries them.
			using (Stream s = dataSource.writeStreamForItemFileNamed(-1, "defaults")) {
				XElement defaultsXML = new XElement("defaults", defaultsdict.valueDictXML());
				defaultsXML.Save(s);
			}

			defaultsNode.Remove();

			//update xml version
			XAttribute xatt = xml.Attribute("version");
			if (xatt == null) {
				xatt = new XAttribute("version", Project.containerVersion);
				xml.Add(xatt);
			}

			// This runs even when the attribute was just created, so the version always ends up as
			// the current containerVersion.
			xatt.Value = Project.containerVersion;


			//write xml
			using (Stream s = dataSource.writeStreamForItemFileNamed(-1, "index.xml")) {
				xml.Save(s);
			}

			//voila
			return true;
		}

	}

}
