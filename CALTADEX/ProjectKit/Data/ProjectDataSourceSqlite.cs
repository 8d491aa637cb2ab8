using System;
using System.Linq;
using System.Data.Common;
using Mono.Data.Sqlite;
using System.IO;
using CALTADEX.Kit;
using System.Reflection;

namespace CALTADEX.ProjectKit.Data {
	/// <summary>
	/// Project Datasource for Ado2 Sqlite
	/// </summary>
	public class ProjectDataSourceSqlite : ProjectDataSourceADO {
		
		/// <summary>
		/// Deprecated, use ProjectDataSourceSqliteWrapped
		/// </summary>
		public ProjectDataSourceSqlite(string filename) : base(filename, connectionForFile) {
			this.filename = filename;
		}

		public string filename { get; private set; }

		public static DbConnection connectionForFile(string filename) {
			// Each call opens a new connection. The caller owns it and must dispose it.
			var cnx = new SqliteConnection("Data Source=" + filename);
			cnx.Open();
			return cnx;
		}
		
		/// <summary>
		/// Puts the sqlite3.dll file within the same directory as the assembly file, on
		/// platforms where this is necessary (windows)
		/// </summary>
		/// <param name="ass">The assembly to locate the dll. If null or unspecified, uses the
		/// executing assembly.</param>
		public static void unpackSqliteDLL(Assembly ass = null) {
			if(ass==null) ass = Assembly.GetExecutingAssembly();
			
			string exeFolder = Path.GetDirectoryName(ass.Location);
			exeFolder = Path.Combine(exeFolder, "sqlite3.dll");
			// The DLL is unpacked only when sqlite3.dll is missing from the assembly folder. An
			// existing file is never replaced.
			if (!File.Exists(exeFolder)) {
				string dll = OS.is64bit ? "sqlite3x64.dll" : "sqlite3x32.dll";
				//load the dll from embedded resource, save it to the appropriate folder
				var resnames = ass.GetManifestResourceNames();
				// Matched as a case-insensitive substring of the manifest resource names, and the
				// first match is used.
				string resname = resnames.first_obj(n => n.ToLower().Contains(dll));
				if (resname == null) throw new NotSupportedException("Couldn't find " + dll + " to unpack");
				using (Stream s = ass.GetManifestResourceStream(resname)) {
					File.WriteAllBytes(exeFolder, s.readAll());
				}
			}
		}
	}
}
