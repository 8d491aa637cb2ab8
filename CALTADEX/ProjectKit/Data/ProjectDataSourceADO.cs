using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data;
using CALTADEX.Kit;
using System.IO;

namespace CALTADEX.ProjectKit.Data {
	public class ProjectDataSourceADO : Project.DataSource {

		/// <summary>
		/// The name of the table that will be created and used by an ADO 2 compliant Project.Data.Sqlite.DataSource
		/// </summary>
		public static readonly string tablename = "datablob";
		/// <summary>
		/// The name of the column holding the item names in that table
		/// </summary>
		public static readonly string col_name = "name";
		/// <summary>
		/// The name of the column holding the item contents in that table
		/// </summary>
		public static readonly string col_content = "content";

		private string _filename;
		private Func<string, DbConnection> _connectFunc;

		/// <summary>
		/// Keyed by "&lt;itemid&gt;.&lt;filename&gt;". An entry marked needsWrite holds bytes that
		/// are not yet in the database.
		/// </summary>
		private Dictionary<string, BufferItem> _buffer; //buffer of buffers for more efficient IO

		private class BufferItem {
			public byte[] bytes;
			public bool needsWrite;
			public int hits;
		}

		public ProjectDataSourceADO(string filename, Func<string, DbConnection> connectionOpener) {
			_filename = filename;
			_connectFunc = connectionOpener;
			_buffer = new Dictionary<string, BufferItem>();

		}

		private DbConnection connect() {
			return _connectFunc(_filename);
		}

		public void test() {
			using (this.connect());
		}

		public void flush() {
			// This is a lazy query. It is enumerated inside the connection block below.
			var all = _buffer.Where(x => x.Value.needsWrite); ;
			using (DbConnection conn = connect()) {
				foreach (var filedata in all) {
					string itemName = filedata.Key;
					byte[] bytes = filedata.Value.bytes;
					//see if the data already exists
					bool dataAlreadyExists = false;
					using (var selectCommand = conn.CreateCommand()) {
						selectCommand.CommandText = string.Format("SELECT {0} FROM {1} WHERE {0} = @itemName;", col_name,
							 tablename, itemName);
						supplyParameter(selectCommand, "@itemName", System.Data.DbType.String, itemName);
						using (var reader = selectCommand.ExecuteReader()) {
							dataAlreadyExists = reader.Read();
						}
					}
					//if already exists use UPDATE else use INSERT
					if (dataAlreadyExists) {
						using (var updateCommand = conn.CreateCommand()) {
							updateCommand.CommandText = string.Format("UPDATE {0} SET {1} = @blob WHERE {2} = @itemName;", tablename, col_content, col_name);
							supplyParameter(updateCommand, "@blob", DbType.Binary, bytes);
							supplyParameter(updateCommand, "@itemName", DbType.String, itemName);
							updateCommand.ExecuteNonQuery();
						}
					} else {
						using (var insertCommand = conn.CreateCommand()) {
							insertCommand.CommandText = string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@itemName, @blob);", tablename, col_name, col_content);
							supplyParameter(insertCommand, "@blob", DbType.Binary, bytes);
							supplyParameter(insertCommand, "@itemName", DbType.String, itemName);
							insertCommand.ExecuteNonQuery();
						}
					}
					// Marked clean only once written, so an entry whose write throws is written by
					// the next flush.
					filedata.Value.needsWrite = false;
				}
			}
			// After a flush the whole cache is dropped, clean entries included, so later reads go
			// back to the database.
			_buffer = new Dictionary<string, BufferItem>(); //remove all bufferitem objects
		}

		public Stream readStreamForItemFileNamed(int parentItemID, string name) {
			string itemName = this.itemName(parentItemID, name);
			if (_buffer.ContainsKey(itemName)) { //this item is in our buffer, return it
				BufferItem biitem = _buffer[itemName];
				biitem.hits++;
				// Every stream returned for the same entry shares the same buffered array.
				return new MemoryStream(biitem.bytes);
			} else {
				byte[] rBytes = null;
				using (DbConnection conn = connect()) {
					using (DbCommand command = conn.CreateCommand()) {
						// Reads every row and compares names in memory, stopping at the first
						// match.
						command.CommandText = string.Format("SELECT {0}, {1} FROM {2};", col_name, col_content, tablename);
						using (DbDataReader stream = command.ExecuteReader()) {
							while (stream.Read()) {
								if (stream.GetString(0) == itemName) {
									rBytes = (byte[])stream[1];
									//store the buffer- not needing to write it back out
									_buffer[itemName] = new BufferItem() { bytes = rBytes, needsWrite = false };
									return new MemoryStream(rBytes);
								}
							}
						}
					}
				}
			}
			// Returns null when no row has this name.
			return null;
		}

		/// <summary>
		/// Writes to the item.  If the item does not exist, it creates it.
		/// </summary>
		public Stream writeStreamForItemFileNamed(int parentItemID, string name) {
			string itemname = this.itemName(parentItemID, name);
			//uses TLBufferingWriteStream:
			//a new TLBufferingWriteStream is created that captures the write
			//operation data and stores the information in the datasource under
			//the item name that has been prepared.
			return new TLBufferingWriteStream((bytes) => {
				//store the buffer
				_buffer[itemname] = new BufferItem() { bytes = bytes, needsWrite = true };
				//if there are too many bytes written, (or too many objects in the buffer)
				//then flush the writes out to disk.
				int bwattwritecap = 50 * 1024 * 1024; //50 MB
				// When pending writes go over 50 MB in total, they are flushed. The flush also
				// clears the whole buffer.
				if (_buffer.Where(x => x.Value.needsWrite).Sum(x => x.Value.bytes.Length) > bwattwritecap) {
					flush();
				}
				const int cache_memory_size_limit = 256 * 1024 * 1024; //cache up to 256MB of IO
				if (_buffer.Sum(x => x.Value.bytes.Length) > cache_memory_size_limit) {
					//drop the least used cached items that need no write
					var bloat = _buffer.Where(x => !x.Value.needsWrite).OrderByDescending(i => i.Value.hits).ToArray();
					int max = bloat.Length;
					int total = _buffer.Sum(x => x.Value.bytes.Length);
					while (max > 0 && total > cache_memory_size_limit) {
						max--;
						total -= bloat[max].Value.bytes.Length;
					}
					for (int i = max; i < bloat.Length; i++) {
						_buffer.Remove(bloat[i].Key);
					}
				}
			});
		}

		public void deleteItem(int itemid) {
			// Builds the pattern "<id>.%", which matches every file of the item. Buffered entries of
			// the item are dropped too, so a pending write does not come back at flush.
			string itemName = this.itemName(itemid, "%");
			foreach (var key in _buffer.Keys.Where(k => k.StartsWith(this.itemName(itemid, ""))).ToArray())
				_buffer.Remove(key);
			using (DbConnection conn = connect()) {
				using (DbCommand command = conn.CreateCommand()) {
					command.CommandText = string.Format("DELETE FROM {0} WHERE {1} LIKE @itemName;", tablename, col_name);
					supplyParameter(command, "@itemName", DbType.String, itemName);
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Lists only what is stored in the database. Writes still sitting in the buffer are not
		/// included.
		/// </summary>
		public string[] filenamesForItem(int parentItemID) {
			List<string> items = new List<string>();
			using (DbConnection cnx = connect()) {
				using (DbCommand com = cnx.CreateCommand()) {
					com.CommandText = string.Format("SELECT {0} FROM {1};", col_name, tablename);
					using (DbDataReader stream = com.ExecuteReader()) {
						while (stream.Read()) {
							string itemName = (string)(stream[0]);
							// A name whose part before the first dot is not an integer maps to -1,
							// so it is listed under the project-level id -1.
							int itemID = this.itemIDForItemNameColumn(itemName);
							if (itemID == parentItemID) {
								itemName = itemNameForItemNameColumn(itemName);
								items.Add(itemName);
							}
						}
					}
				}
			}
			return items.ToArray();
		}

		private static void supplyParameter(DbCommand command, string paramName, DbType type, object value) {
			DbParameter param = command.CreateParameter();
			param.ParameterName = paramName;
			param.DbType = type;
			param.Value = value;
			command.Parameters.Add(param);
		}

		private string itemName(int parentItemID, string name) {
			return string.Format("{0}.{1}", parentItemID, name);
		}

		private int itemIDForItemNameColumn(string name) {
			string[] parts = name.Split('.');
			int id;
			if (int.TryParse((parts.count() > 0 ? parts[0] : ""), out id)) return id;
			else return -1;
		}

		private string itemNameForItemNameColumn(string name) {
			int periodIndex = name.IndexOf('.');

			// Keeps everything after the first dot, so "3.a.b" gives "a.b".
			return name.Substring(periodIndex + 1);
		}

		public bool containsStreamForItemFileNamed(int parentItemID, string name) {
			string itemName = this.itemName(parentItemID, name);
			// A buffered entry counts as present even when it has not been flushed yet.
			if (_buffer.ContainsKey(itemName)) { return true; } else {
				using (DbConnection conn = connect()) {
					using (DbCommand command = conn.CreateCommand()) {
						command.CommandText = string.Format("SELECT {0}, {1} FROM {2};", col_name, col_content, tablename);
						using (DbDataReader stream = command.ExecuteReader()) {
							while (stream.Read()) {
								if (stream.GetString(0) == itemName) {
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

	}
}
