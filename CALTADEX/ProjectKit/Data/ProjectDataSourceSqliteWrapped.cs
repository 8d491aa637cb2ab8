using System;
using CALTADEX.Kit;
using System.IO;
using System.Data.Common;
using CALTADEX.ProjectKit.Data.Internal;

namespace CALTADEX.ProjectKit.Data {
	/// <summary>
	/// Works on a working copy made by TLWorkingFileWrapper. Changes reach the real file only
	/// through commit.
	/// </summary>
	public class ProjectDataSourceSqliteWrapped : Project.DataSource, IDisposable {
		private Project.DataSource _ds;
		private TLWorkingFileWrapper _filewrapper;

		public ProjectDataSourceSqliteWrapped(string filename, string tempFolder) {
			_filewrapper = new TLWorkingFileWrapper(filename, tempFolder);
			ProjectDataSourceSqlite sq = new ProjectDataSourceSqlite(_filewrapper.workingFilePath);
			// Opens a connection once, so an unreadable working copy throws here in the
			// constructor.
			sq.test();
			_ds = sq;
			isModified = false;
		}

		~ProjectDataSourceSqliteWrapped() {
			dispose(false);
		}

		/// <summary>
		/// Only Dispose flushes and closes the wrapper: the finalizer runs on the finalizer thread and
		/// touches no managed object.
		/// </summary>
		private void dispose(bool disposing) {
			if (disposing) GC.SuppressFinalize(this);
			if (disposing) close();
		}

		public void Dispose() {
			dispose(true);
		}

		public void flush() {
			if (_ds != null) _ds.flush();
		}

		public TLWorkingFileWrapper file { get { return _filewrapper; } }

		public bool commit() {
			// The buffer is flushed first so the committed file holds every pending write.
			flush();
			isModified = false;
			return _filewrapper.commit();
		}

		/// <summary>
		/// Call when we're changing the basis of the data source.
		/// The usual call will also create and remove local copies of the file
		/// as appropriate.
		/// </summary>
		public void close() {
			flush();//flush writes pending data to the database
			if (_filewrapper != null) _filewrapper.close();
			// Once close has run, the finalizer is suppressed, so cleanup is not repeated.
			GC.SuppressFinalize(this);
		}

		public bool isModified { get; private set; }

		#region DataSource functions

		/// <summary>
		/// Returns the filenames for items that are children of the parent identifier specified
		/// </summary>
		public string[] filenamesForItem(int parentItemID) { return _ds.filenamesForItem(parentItemID); }

		public Stream readStreamForItemFileNamed(int parentItemID, string name) {
			return _ds.readStreamForItemFileNamed(parentItemID, name);
		}

		public Stream writeStreamForItemFileNamed(int parentItemID, string name) {
			// This is flagged when the stream is handed out, before any byte has been written.
			isModified = true;
			return _ds.writeStreamForItemFileNamed(parentItemID, name);
		}

		/// <summary>
		/// Deletes all data stored for the item with the identifier specified
		/// </summary>
		public void deleteItem(int itemid) { isModified = true; _ds.deleteItem(itemid); }



		public bool containsStreamForItemFileNamed(int id, string filename) {
			return _ds.containsStreamForItemFileNamed(id, filename);
		}

		#endregion

	}

	public static class TLEXT_WorkingFileWrapper {

		public static bool isTempProject(this Project project) {
			// Throws if the project's data source is not this wrapped type. The comparison ignores
			// case by upper-casing both paths.
			string fname = ((ProjectDataSourceSqliteWrapped)project.dataSource).file.filePath.ToUpper();
			string tf = Path.GetTempPath().ToUpper();
			return fname.StartsWith(tf);
		}

		public static string filename(this Project project) {
			return ((ProjectDataSourceSqliteWrapped)project.dataSource).file.filePath;
		}

		public static TLWorkingFileWrapper fileWrapper(this Project project) {
			return ((ProjectDataSourceSqliteWrapped)project.dataSource).file;
		}
	}


}
