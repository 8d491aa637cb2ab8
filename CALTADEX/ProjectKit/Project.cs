/*
 * Holds a project's items and parent/child relations in memory and hands file storage for each
 * item to a pluggable DataSource. Items get IDs from a running counter when added without one, and
 * relations link two items already in the project. Project-level files such as the index and
 * defaults are stored under item ID -1. Defaults are loaded from the data source when it is set,
 * and writeIndex saves the index and defaults back through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALTADEX.ProjectKit.Data.Internal;
using System.IO;
using System.Xml.Linq;
using CALTADEX.Kit;

namespace CALTADEX.ProjectKit {
	/// <summary>
	/// A generic project database of items, the relations between them and the files stored for each item
	/// </summary>
	public sealed class Project {

		string _name;
		List<ProjectItem> _items;
		List<ProjectItemRelation> _relations;
		int _nextItemID;

		public Project(Project.DataSource dataSource) {
			_items = new List<ProjectItem>();
			_relations = new List<ProjectItemRelation>();
			name = "unnamed";
			this.dataSource = dataSource;
			// Must follow the dataSource assignment, since loading defaults reads from it.
			readDefaultsFromDataSource();
			}

		// project construction methods

		public DataSource dataSource { get; private set; }

		/// <summary>
		/// This is only possible for this deserialisation reason, don't just call it!
		/// </summary>
		public void _unsafeSetDatasource(DataSource datasource) {
			this.dataSource = datasource;
			// Reloads defaults from the new source, replacing any defaults held in memory.
			readDefaultsFromDataSource();
			}

		public string name { get { return _name; } set { _name = value; } }

		public TLDict defaults { get; private set; }

		/// <summary> read only access to the list of items </summary>
		public IEnumerable<ProjectItem> items { get { return _items; } }

		/// <summary> read only access to the list of relations </summary>
		public IEnumerable<ProjectItemRelation> relations { get { return _relations; } }

		// internal project database handling

		public ProjectItem newItem(string kind) {
			// An ID of -1 makes addItem assign the next free ID.
			var item = new ProjectItem(this, -1, kind, null);
			addItem(item);
			return item;
			}

		public ProjectItem addItem(ProjectItem item) {
			// An explicit ID must not already be in use; it is kept as given and does not advance
			// _nextItemID.
			if (item.id >= 0) {
				if (itemWithID(item.id) != null)
					throw new NotSupportedException("Cannot overwrite items - remove first or let ID be assigned automatically");
				}
			else {
				// Example: with _nextItemID at 5, the item gets 5 and the counter moves to 6.
				item.__supersecretSetParentage(_nextItemID++);
				}
			_items.Add(item);
			return item;
			}

		public void removeItem(ProjectItem item) {
			// The whole subtree is collected before anything is removed, because removing
			// relations first would hide the children from childrenForItem.
			var tree = new List<ProjectItem>();
			traverse(item, tree);
			foreach (var t in tree) {
				_items.Remove(t);
				removeAllRelationsForItem(t);
				// Each removed item's stored files are also deleted from the data source.
				dataSource.deleteItem(t.id);
				}
			}

		public bool containsItem(ProjectItem item) {
			return _items.Contains(item);
			}

		public ProjectItemRelation addRelation(ProjectItem parent, ProjectItem child) {
			// Returns null when either item is not in the project; the same pair can be added more
			// than once, giving separate relations.
			if (!_items.Contains(parent) || !_items.Contains(child))
				return null;
			var rel = new ProjectItemRelation(parent, child);
			_relations.Add(rel);
			return rel;
			}

		public void removeRelation(ProjectItemRelation relation) {
			_relations.Remove(relation);
			}

		public void removeRelation(ProjectItem item, ProjectItem item2)  {
			// Matches the pair in either direction; ToArray takes a snapshot so removing from
			// _relations does not disturb the running query.
			foreach (var r in _relations.Where(x => (x.child == item && x.parent == item2) || (x.child == item2 && x.parent == item)).ToArray()) {
				removeRelation(r);
				}
			}

		public void removeAllRelationsForItem(ProjectItem item) {
			var i = _relations.Where(r => r.child == item || r.parent == item).ToArray();
			_relations.remove(i);
			}

		public ProjectItem[] childrenForItem(int item) {
			// Looks children up by the parent's numeric ID, not by object identity.
			return _relations.Where(r => r.parent.id == item).Select(r => r.child).ToArray();
			}

		public ProjectItem[] childrenForItem(int item, string kind) {
			return _relations.Where(r => r.parent.id == item && r.child.kind == kind).Select(r => r.child).ToArray();
			}

		public ProjectItem[] parentsForItem(int item) {
			return _relations.Where(r => r.child.id == item).Select(r => r.parent).ToArray();
			}

		public ProjectItem[] parentsForItem(int item, string kind) {
			return _relations.Where(r => r.child.id == item && r.parent.kind == kind).Select(r => r.parent).ToArray();
			}

		public ProjectItem itemWithID(int id) {
			// Linear scan returning the first match, or null when no item has that ID.
			foreach (var i in _items)
				if (i.id == id) return i;
			return null;
			}

		public ProjectItem[] itemsOfKind(string kind) {
			return _items.Where(x => x.kind == kind).ToArray();
			}

		public Stream readStreamForItemFileNamed(int parentItemID, string name) {
			return dataSource.readStreamForItemFileNamed(parentItemID, name);
			}

		public Stream writeStreamForItemFileNamed(int parentItemID, string name) {
			return dataSource.writeStreamForItemFileNamed(parentItemID, name);
			}

		public bool containsStreamForItemFileNamed(int id, string filename) {
			return dataSource.containsStreamForItemFileNamed(id, filename);
			}

		// misc

		public TLDict miscellaneousDefaults { get { return defaults.sub("misc"); } }

		public void setNextItemID(int n) {
			_nextItemID = n;
			}

		public void setDefaults(TLDict defaults) {
			this.defaults = defaults;
			}

		void traverse(ProjectItem item, List<ProjectItem> tree) {
			tree.Add(item);
			// Recurses through every descendant, so an item reachable through two parents is added
			// once per path.
			var c = childrenForItem(item.id);
			foreach (var x in c) {
				traverse(x, tree);
				}
			}

		public object tag { get; set; }

		// save/load

		public static readonly string containerVersion = "1.0.0.1";

		public string[] filenamesForItem(int itemid) {
			return dataSource.filenamesForItem(itemid);
			}
		  
		public TLDict defaultsForItem(int id) {
			// Example: item 7's defaults are found under "itemdefaults" then "7".
			return defaults.sub("itemdefaults").sub(string.Format("{0}", id));
			}

		public void writeIndex() {
			// The index is written with the container version and the current ID counter, so later
			// adds continue numbering from there.
			using (var indexStream = dataSource.writeStreamForItemFileNamed(-1, "index.xml")) {
				ProjectXMLWriter.write(this, indexStream, containerVersion, _nextItemID);
				}
			using (var defaultsStream = dataSource.writeStreamForItemFileNamed(-1, "defaults")) {
				// The defaults file wraps the serialised dictionary in a root element named
				// "defaults.xml".
				var xml = new XElement("defaults.xml", TLDictXML.valueDictXML(defaults));
				xml.Save(defaultsStream);
				}
			}

		void readDefaultsFromDataSource() {
			using (var defaultsStream = dataSource.readStreamForItemFileNamed(-1, "defaults")) {
				// A null stream means no stored defaults, and an empty TLDict is used instead.
				var xml = defaultsStream == null ? null : XElement.Load(defaultsStream);
				if (xml == null) {
					defaults = new TLDict();
					}
				else {
					defaults = TLDictXML.parseDict(xml);
					}
				}
		}

		/// <summary>
		/// Storage for item files keyed by item ID, where Project uses -1 for its own index and
		/// defaults files.
		/// </summary>
		public interface DataSource {

			string[] filenamesForItem(int parentItemID);
			void deleteItem(int itemID);
			bool containsStreamForItemFileNamed(int id, string filename);
			Stream readStreamForItemFileNamed(int parentItemID, string name);
			Stream writeStreamForItemFileNamed(int parentItemID, string name);

			void flush();

			} // end interface

		} // end project

	// relation
	//

	public sealed class ProjectItemRelation {

		ProjectItemRelation() {
			}

		/// <summary>
		/// Parent and child have private setters, so a relation cannot be re-pointed after
		/// construction and is replaced by removing and adding instead.
		/// </summary>
		public ProjectItemRelation(ProjectItem parent, ProjectItem child) {
			this.parent = parent;
			this.child = child;
			}

		public ProjectItem parent { get; private set; }
		public ProjectItem child { get; private set; }

		} // end relation
	}
