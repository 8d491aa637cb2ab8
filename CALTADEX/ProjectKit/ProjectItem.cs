/*
 * Wraps one project entry as an id, kind and name, and answers every stream, defaults, child and
 * filename query by passing its current id to the owning Project, so the item holds no data of its
 * own.
 */
using System.Linq;
using CALTADEX.Kit;
using System.IO;
using CALTADEX.ImageKit;
using System.Globalization;

namespace CALTADEX.ProjectKit {
	public sealed class ProjectItem {

		private Project _project;

		private string _kind;
		private string _name;
		/// <summary>
		/// Stays -1 only when the private parameterless constructor is used; the public constructor
		/// always overwrites it.
		/// </summary>
		private int _id = -1;

		private ProjectItem() {}

		public ProjectItem(Project project, int id, string kind, string name) {
			_id = id;
			_kind = kind;
			_project = project;
			_name = name;
		}

		public override string ToString() {
			return string.Format("{0}: {1}", id, name);
		}


		public Project project { get { return _project; } }

		public string name { get { return _name; } set { _name = value; } }

		public string kind { get { return _kind; } }

		public int id { get { return _id; } }

		public string id_as_str { get { return _id.ToString(CultureInfo.InvariantCulture); } }

		/// <summary>
		/// Replaces the id in place, so every later stream, defaults, child and filename call goes
		/// to the new id.
		/// </summary>
		public void __supersecretSetParentage(int nid) {
			_id = nid;
		}

		public bool containsStreamNamed(string filename) {
			return _project.containsStreamForItemFileNamed(id, filename);
		}
		
		public Stream readStreamNamed(string filename) {
			return _project.readStreamForItemFileNamed(id, filename);
		}

		public Stream writeStreamNamed(string filename) {
			return _project.writeStreamForItemFileNamed(id, filename);
		}

		public TLDict defaults { get { return project.defaultsForItem(id); } }

		public ProjectItem[] children() {
			return _project.childrenForItem(id);
		}

		public ProjectItem[] childrenOfKind(string kind) {
			// Fetches all children, then keeps those whose kind matches exactly and
			// case-sensitively.
			return _project.childrenForItem(id).Where(x => x.kind == kind).ToArray();
		}

		public string[] datafileNames { get { return project.filenamesForItem(_id); } }


	}

}
