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
		/// A null dictionary yields an empty result rather than throwing; only the inner value of
		/// each entry is copied, not the entry wrapper.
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

			if (tempFolder == null) {
				tempFolder = System.IO.Path.GetDirectoryName(filename);
			}
			// The working name embeds the current tick count so that two wrappers on the same file
			// get distinct working copies, e.g. "~clip637000000000000000.tmp".
			_workingFilename = string.Format("~{0}{1}.tmp", System.IO.Path.GetFileNameWithoutExtension(filename), System.DateTime.Now.Ticks);
			_workingFilename = System.IO.Path.Combine(tempFolder, _workingFilename);

			// The working copy is created from the real file straight away, so the real file must
			// already exist when the wrapper is built.
			revert();
			isModified = false;
		}

		public bool isModified { get; private set; }

		public bool commit() {
			// Fails softly with false when the target folder has vanished, instead of letting the
			// copy throw; the working copy is left in place.
			if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(_actualFilename))) {
				return false;
			}
			// Overwrites the real file with the working copy; isModified is not reset here.
			System.IO.File.Copy(_workingFilename, _actualFilename, true);
			return true;
		}

		public void revert() {
			if (System.IO.File.Exists(_workingFilename)) {
				System.IO.File.Delete(_workingFilename);
			}
			// Copy without overwrite is safe here only because any existing working file was
			// deleted just above; throws if the real file does not exist.
			System.IO.File.Copy(_actualFilename, _workingFilename);
		}

		public void close() {
			System.IO.File.Delete(_workingFilename);
		}

		public string filePath { get { return _actualFilename; } }

		public string workingFilePath { get { return _workingFilename; } }

		public static bool fileIsInsideTempFolder(string p) {
			var z = System.IO.Path.GetTempPath();
			// Case-insensitive prefix match against the user temp path; a file in a sibling folder
			// whose name merely starts with the same text also matches.
			return p.ToLower().StartsWith(z.ToLower());
		}

	public void backup() {
		string backupName = System.IO.Path.GetFileNameWithoutExtension(this._actualFilename) + ".bak";
		backupName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this._actualFilename), backupName);

		var overwriteExisting = true;
		// The backup sits beside the real file as <name>.bak, dropping the original extension, and
		// each call overwrites the previous backup.
		System.IO.File.Copy(this._actualFilename, backupName, overwriteExisting);
		}

	} // TLWorkingFileWrapper

	/// <summary>
	/// Reads typed values out of XML attributes and elements - date formats are not supported!
	/// </summary>
	public static class XMLParsing {

	// integers

	public static int getInt(XAttribute a, int defaultVal = 0) {  return getInt(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static int getInt(XElement  a, int defaultVal = 0) {  return getInt(estr(a, defaultVal.ToString()), defaultVal);  }
	public static bool tryGetInt(XAttribute a, out int x) {
		// A missing attribute reports false and sets x to int.MinValue so callers never see an
		// unassigned value.
		if (a == null) { x = int.MinValue; return false; }
		return int.TryParse(a.Value, out x);
		}
	/// <summary>
	/// Any unparsable text, including an empty string, falls back to the supplied default rather
	/// than throwing.
	/// </summary>
	private static int getInt(string s, int def) {  int x; if (int.TryParse(s, out x)) return x; return def;  }

	// doubles

	public static double getDouble(XAttribute a, double defaultVal = 0) {  return getDouble(attrstr(a, defaultVal.ToString()), defaultVal);  }
	/// <summary>
	/// The default is formatted and parsed back under the current culture, so attribute text is
	/// read with the machine's decimal separator.
	/// </summary>
	public static double getDouble(XElement  a, double defaultVal = 0) {  return getDouble(estr(a, defaultVal.ToString()), defaultVal);  }
	private static double getDouble(string s, double def) {  double x; if (double.TryParse(s, out x)) return x; return def;  }

	// bools

	public static bool getBool(XAttribute a, bool defaultVal = false) {  return getBool(attrstr(a, defaultVal.ToString()), defaultVal);  }
	public static bool getBool(XElement  a, bool defaultVal = false) {  return getBool(estr(a, defaultVal.ToString()), defaultVal);  }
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
	public static CALTADEX.ImageKit.Colori colorFromString(string s) {  return CALTADEX.ImageKit.Colori.fromHTML(s);  }

	// internal conversion

	static string attrstr(XAttribute a, string def) {  return a == null ? def : a.Value;  }
	static string estr(XElement e, string def) {  return e == null ? def : e.Value;  }

	}

	/// <summary>
	/// Helpers for reading, writing and parsing XML
	/// </summary>
	public static class xml {

	/// <summary> Write an XML element to a file </summary>
	public static void write(string f, XElement xml) {
		xml.Save(f);
		}

	/// <summary> Write an XML element to a stream </summary>
	public static void write(System.IO.Stream s, XElement xml) {
		xml.Save(s);
		}

	/// <summary> Read a file and convert it into an XML element </summary>
	public static XElement read(string f) {
		return XElement.Load(f);
		}

	/// <summary> Parse various things out of XML </summary>
	public static class parse {

		// internal conversion - get out the string value of an attribute and convert it into the requested type 

		static string attrstr(XAttribute a, string d) {  return a != null ? a.Value : d;  }
		static string estr(XElement e, string d) {  return e != null ? e.Value : d;  }

		// integers

		public static int getInt(XAttribute a, int defaultVal) {  return getInt(attrstr(a, defaultVal.ToString()), defaultVal);  }
		public static int getInt(XElement  a, int defaultVal) {  return getInt(estr(a, defaultVal.ToString()), defaultVal);  }
		static int getInt(string s, int def) {  int x; if (int.TryParse(s, out x)) return x; return def;  }

		// doubles

		public static double getDouble(XAttribute a, double defaultVal) {  return getDouble(attrstr(a, defaultVal.ToString()), defaultVal);  }
		public static double getDouble(XElement  a, double defaultVal) {  return getDouble(estr(a, defaultVal.ToString()), defaultVal);  }
		static double getDouble(string s, double def) {  double x; if (double.TryParse(s, out x)) return x; return def;  }

	 	// bools

		public static bool getBool(XAttribute a, bool defaultVal) {  return getBool(attrstr(a, defaultVal.ToString()), defaultVal);  }
		public static bool getBool(XElement  a, bool defaultVal) {  return getBool(estr(a, defaultVal.ToString()), defaultVal);  }
		static bool getBool(string s, bool def) {  bool x; if (bool.TryParse(s, out x)) return x; return def;  }

		// strings

		public static string getString(XAttribute a, string defaultVal) {  return attrstr(a, defaultVal);  }
		public static string getString(XElement e, string defaultVal) {  return estr(e, defaultVal);  }

		// enums

		public static T getEnum<T>(XElement e, T defaultVal) where T : struct, IConvertible {  return getEnum(e == null ? null : e.Value, defaultVal);  }
		public static T getEnum<T>(XAttribute e, T defaultVal) where T : struct, IConvertible {  return getEnum(e == null ? null : e.Value, defaultVal);  }
		static T getEnum<T>(string s, T defaultVal) where T : struct, IConvertible {
			// Checked at run time because the generic constraint cannot restrict T to enum types.
			if (!typeof(T).IsEnum) {
				throw new NotSupportedException("type T must be enum");
				}
			if (s == null) return defaultVal;
			T value;
			// Enum.TryParse also accepts numeric text and comma-separated flag names, and is
			// case-sensitive.
			if (Enum.TryParse<T>(s, out value)) return value;
			return defaultVal;
			}

		// colors

		public static Color getColor(XAttribute a, Color defaultVal) {  var v = attrstr(a, null);  return v == null ? defaultVal : color.fromHTML(v);  }

		} // end subtype parse


	/// <summary> Convert colours to and from HTML-style hex strings </summary>
	public static class color {

		static byte parseByte(string str, byte defval) {
			try {
				return byte.Parse(str, NumberStyles.HexNumber);
				}
			catch {
				// Bad hex digits become the caller's default for that channel instead of aborting
				// the whole colour.
				return defval;
				}
			}

		public static Color fromHTML(string input) {
			if (input.StartsWith("#")) {
				input = input.Substring(1);
				}
			if (input.Length == 3) {
				var r = parseByte(input.Substring(0, 1), 0x00);
				var g = parseByte(input.Substring(1, 1), 0x00);
				var b = parseByte(input.Substring(2, 1), 0x00);
				// Each short-form digit is scaled by 17 to fill a full byte, e.g. "f" gives 15 *
				// 17 = 255 and "8" gives 136.
				return Color.FromArgb(0xFF, (byte) (r * 17), (byte) (g * 17), (byte) (b * 17));
				}
			if (input.Length == 6) {
				var r = parseByte(input.Substring(0, 2), 0x00);
				var g = parseByte(input.Substring(2, 2), 0x00);
				var b = parseByte(input.Substring(4, 2), 0x00);
				return Color.FromArgb(255, r, g, b);
				}
			// Eight digits are read as alpha first, matching the #AARRGGBB order that toHTML
			// writes.
			if (input.Length == 8) {
				var a = parseByte(input.Substring(0, 2), 0x00);
				var r = parseByte(input.Substring(2, 2), 0x00);
				var g = parseByte(input.Substring(4, 2), 0x00);
				var b = parseByte(input.Substring(6, 2), 0x00);
				return Color.FromArgb(a, r, g, b);
				}
			else {
				// Any length other than 3, 6 or 8 digits gives a fully transparent colour rather
				// than an error.
				return Colors.Transparent;
				}
			}

		public static string toHTML(Color c) {
			// Always writes the alpha byte, so the output has eight digits and round-trips through
			// fromHTML.
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
			}
		}
	}
}

namespace CALTADEX.Kit.Deprecated {

	/// <summary>
	/// Simple static utility that lets you set a global UI thread and then call simple methods to run code that task on that ui thread, or background.
	/// </summary>
	public static class TLTask {

		/// <summary>
		/// Set this to be the UI thread scheduler that you want to call - e.g. in a WPF application
		/// TaskScheduler.FromCurrentSynchronizationContext()
		/// </summary>
		public static TaskScheduler uiThread;

		/// <summary>
		/// An empty cancellation token for use in task creation
		/// </summary>
		public static readonly System.Threading.CancellationToken nullToken;

		/// <summary>
		/// Run the function f on the task scheduler s
		/// </summary>
		/// <returns>
		/// A task for your completion/etc
		/// </returns>
		public static Task<T> run<T>(Func<T> f, TaskScheduler s = null) {
			// With no scheduler given, work runs on the thread pool rather than on whatever
			// scheduler is current.
			return Task.Factory.StartNew(f, nullToken, TaskCreationOptions.None, s ?? TaskScheduler.Default);
			}

		/// <summary>
		/// Run the function f on the task scheduler s
		/// </summary>
		/// <returns>
		/// A task for your completion/etc
		/// </returns>
		public static Task run(Action f, TaskScheduler s = null) {
			return Task.Factory.StartNew(f, nullToken, TaskCreationOptions.None, s ?? TaskScheduler.Default);
			}

		/// <summary>
		/// Run the function f on the UI thread scheduler
		/// </summary>
		/// <returns>
		/// A task for your completion/etc
		/// </returns>
		public static Task<T> runui<T>(Func<T> f) {
			// Fails fast when uiThread has not been assigned, instead of quietly running on the
			// thread pool.
			if (uiThread == null) throw new ArgumentNullException("No UI thread set");
			return run(f, uiThread);
			}

		/// <summary>
		/// Run the function f on the UI thread scheduler
		/// </summary>
		/// <returns>
		/// A task for your completion/etc
		/// </returns>
		public static Task runui(Action f) {
			if (uiThread == null) throw new ArgumentNullException("No UI thread set");
			return run(f, uiThread);
			}

		} // TLTask


	public sealed class TLThread {

		TaskScheduler _scheduler;

		public TLThread() {
			_scheduler = TaskScheduler.Default;
			}

		public TLThread(TaskScheduler scheduler) {
			_scheduler = scheduler;
			}

		public Task DispatchAsync(Action action) {
			return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _scheduler);
			}

		/// <summary>
		/// Dispatch a action to this thread
		/// </summary>
		public Task<T> DispatchAsync<T>(Func<T> action) {
			return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, _scheduler);
			}

		public Task ContinueWhenAll(Task[] tasks, Action<Task[]> action) {
			return Task.Factory.ContinueWhenAll(tasks, action, CancellationToken.None, TaskContinuationOptions.None, _scheduler);
			}

		public Task ContinueWhenAll<T>(Task<T>[] tasks, Action<Task<T>[]> action) {
			return Task.Factory.ContinueWhenAll(tasks, action, CancellationToken.None, TaskContinuationOptions.None, _scheduler);
			}
		
		/// <summary>
		/// Start a task on a default thread after a delay, then come back to this thread when that's done without blocking,
		/// and finally hit the action to this thread
		/// e.g. for blink your caret timers and such.
		/// </summary>
		public Task DispatchAfter(int milliseconds, TaskScheduler waitThread, Action action) {
			// The sleep occupies a thread of waitThread for the whole delay; only the final action
			// runs on this thread's scheduler.
			return Task.Factory.StartNew(
				() => System.Threading.Thread.Sleep(milliseconds), CancellationToken.None, TaskCreationOptions.None, waitThread
				).continue_on(_scheduler, _ => action());
			}

		public TaskScheduler TaskScheduler { get { return _scheduler; } }

		public static TLThread Current {
			get {
				// Throws if called on a thread with no synchronization context; a new wrapper is
				// made on every read.
				return new TLThread(TaskScheduler.FromCurrentSynchronizationContext());
				}
			}

		} // TLThread


	public static class TLDispatch {

		static TLThread _main;
		public static TLThread MainQueue { get {
			if (_main == null) {
				// Must be assigned once at startup before any caller reads it.
				throw new ApplicationException("MainQueue not initialised");
				}
			return _main;
			} set {
				_main = value;
				} }

		public static TLThread DefaultQueue { get; } = new TLThread();
		public static readonly Action noop = () => { };
		} // TLDispatch



	public class TLSerialQueue {

		ConcurrentQueue<Action> _q;
		Task _process;

		TLThread _thread;

		public TLSerialQueue(TLThread thread) {
			_q = new ConcurrentQueue<Action>();
			_thread = thread;
			}

		public void enqueue(Action action) {
			_q.Enqueue(action);
			start();
			}

		void start() {
			// A new drain task starts only when none exists or the last one has reached a final
			// state (RanToCompletion, Canceled or Faulted).
			if (_process == null || _process.Status > TaskStatus.WaitingForChildrenToComplete)
				_process = _thread.DispatchAsync(() => {
					Action action;
					// Drains until empty so actions queued while draining run on the same task, in
					// the order they were added.
					while (_q.TryDequeue(out action)) {
						// An exception here faults the drain task, leaving the rest of the queue
						// to the next enqueue call.
						action.Invoke();
						}
					// we're finished
					_process = null;
					});
			}

		} // TLSerialQueue

}
