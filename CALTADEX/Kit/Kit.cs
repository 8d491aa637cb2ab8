/*
 * Copies typed dictionary values into plain dictionaries, keeps an editable temporary copy of a
 * file beside or apart from the real one, and reads typed values from XML attributes and elements
 * with defaults. The file wrapper copies the real file into a working file on construction, and
 * later copies it back, discards it or deletes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows.Media;
using System.Collections.Concurrent;

namespace CALTADEX.Kit {
	public static class TLValueExtensions {
		/// <summary>
		/// Builds a new dictionary from each entry's inner value; a null source yields an empty
		/// dictionary rather than null.
		/// </summary>
		public static Dictionary<string, object> csdict(this TLValueDict v) {
			var o = new Dictionary<string, object>();
			if (v != null) {
				foreach (var i in v.dictValues) {
					o[i.Key] = i.Value.value;
				}
			}
			return o;
		}
		/// <summary>
		/// Same copy as csdict but into a TLDict; a null source gives an empty TLDict.
		/// </summary>
		public static TLDict tldict(this TLValueDict v) {
			var o = new TLDict();
			if (v != null) {
				foreach (var i in v.dictValues) {
					o[i.Key] = i.Value.value;
				}
			}
			return o;
		}
	}

	public sealed class TLWorkingFileWrapper {

		string _actualFilename;
		string _workingFilename;

		public TLWorkingFileWrapper(string filename, string tempFolder) {
			_actualFilename = filename;

			// With no temp folder given, the working copy sits in the same directory as the real
			// file.
			if (tempFolder == null) {
				tempFolder = System.IO.Path.GetDirectoryName(filename);
			}
			// Example: "C:\p\proj.xyz" gives "~proj" plus the current tick count plus ".tmp", and
			// the tick count keeps repeated wrappers from picking the same name.
			_workingFilename = string.Format("~{0}{1}.tmp", System.IO.Path.GetFileNameWithoutExtension(filename), System.DateTime.Now.Ticks);
			_workingFilename = System.IO.Path.Combine(tempFolder, _workingFilename);

			// Creates the working copy at once, so the real file must already exist or
			// construction throws.
			revert();
			isModified = false;
		}

		public bool isModified { get; private set; }

		public bool commit() {
			// Returns false without copying when the real file's directory no longer exists;
			// otherwise the working copy overwrites the real file.
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(_actualFilename))) {
				return false;
			}
			System.IO.File.Copy(_workingFilename, _actualFilename, true);
			return true;
		}

		public void revert() {
			// The existing working copy is deleted first because File.Copy without the overwrite
			// flag throws when the target exists.
			if (System.IO.File.Exists(_workingFilename)) {
				System.IO.File.Delete(_workingFilename);
			}
			System.IO.File.Copy(_actualFilename, _workingFilename);
		}

		public void close() {
			System.IO.File.Delete(_workingFilename);
		}

		public string filePath { get { return _actualFilename; } }

		public string workingFilePath { get { return _workingFilename; } }

		public static bool fileIsInsideTempFolder(string p) {
			var tempPath = System.IO.Path.GetTempPath();
			// Lower-casing both sides makes the prefix test case-insensitive.
			return p.ToLower().StartsWith(tempPath.ToLower());
		}

	public void backup() {
		// Example: "C:\p\proj.xyz" is backed up to "C:\p\proj.bak", replacing any earlier backup.
		string backupName = System.IO.Path.GetFileNameWithoutExtension(this._actualFilename) + ".bak";
		backupName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this._actualFilename), backupName);

		var overwriteExisting = true;
		System.IO.File.Copy(this._actualFilename, backupName, overwriteExisting);
		}

	} // TLWorkingFileWrapper

	/// <summary>
	/// Reads typed values out of XML attributes and elements - date formats are not supported!
	/// </summary>
	public static class XMLParsing {

	// integers

	public static int getInt(this XAttribute a, int defaultVal = 0) {  return getInt(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static int getInt(XElement  a, int defaultVal = 0) {  return getInt(estr(a, defaultVal.ToString()), defaultVal);  }
	/// <summary>
	/// A missing attribute sets x to int.MinValue and returns false; otherwise the result is
	/// int.TryParse's.
	/// </summary>
	public static bool tryGetInt(XAttribute a, out int x) {
		if (a == null) { x = int.MinValue; return false; }
		return int.TryParse(a.Value, out x);
		}
	/// <summary>
	/// Missing nodes reach here as the default's own text, which parses back to the default;
	/// unparsable text also falls back to it.
	/// </summary>
	private static int getInt(string s, int def) {  int x; if (int.TryParse(s, out x)) return x; return def;  }

	// doubles

	public static double getDouble(this XAttribute a, double defaultVal = 0) {  return getDouble(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static double getDouble(XElement  a, double defaultVal = 0) {  return getDouble(estr(a, defaultVal.ToString()), defaultVal);  }
	/// <summary>
	/// double.TryParse uses the current culture, as does defaultVal.ToString(), so the default
	/// round-trips even where the decimal separator is a comma.
	/// </summary>
	private static double getDouble(string s, double def) {  double x; if (double.TryParse(s, out x)) return x; return def;  }

	// bools

	public static bool getBool(XAttribute a, bool defaultVal = false) {  return getBool(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static bool getBool(XElement  a, bool defaultVal = false) {  return getBool(estr(a, defaultVal.ToString()), defaultVal);  }
	/// <summary>
	/// bool.TryParse accepts only "true" or "false" in any letter case, so text such as "1" or
	/// "yes" returns the default.
	/// </summary>
	private static bool getBool(string s, bool def) {  bool x; if (bool.TryParse(s, out x)) return x; return def;  }

	// longs

	public static long getLong(XAttribute a, long defaultVal = 0) {  return getLong(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static long getLong(XElement  a, long defaultVal = 0) {  return getLong(estr(a, defaultVal.ToString()), defaultVal);  }
	private static long getLong(string s, long def) {  long x; if (long.TryParse(s, out x)) return x; return def;  }

	// strings

	public static string getString(this XAttribute a, string defaultVal = "") {  return attrstr(a, defaultVal);  }
	public static string getString(this XElement e, string defaultVal = "") {  return estr(e, defaultVal);  }

	// colors

	public static CALTADEX.ImageKit.Colori getColor(this XAttribute a, string fallback = "#ffffff") {  return colorFromString(attrstr(a, fallback));  }
	public static CALTADEX.ImageKit.Colori getColor(this XElement a, string fallback = "#ffffff") {  return colorFromString(estr(a, fallback));  }
	/// <summary>
	/// The fallback is a colour string, not a colour, so it goes through the same conversion as the
	/// XML text.
	/// </summary>
	public static CALTADEX.ImageKit.Colori colorFromString(string s) {  return CALTADEX.ImageKit.Colori.fromHTML(s);  }

	// internal conversion

	static string attrstr(XAttribute a, string def) {  return a == null ? def : a.Value;  }
	/// <summary>
	/// XElement.Value joins the text of all descendant nodes, not only the element's direct text.
	/// </summary>
	static string estr(XElement e, string def) {  return e == null ? def : e.Value;  }

	}
}
