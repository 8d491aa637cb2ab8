/*
 * Serializes a Project to the XML that ProjectXMLReader reads. The output has a version attribute,
 * an items element carrying the next-item counter with one i element per item, and a relations
 * element with one r element per parent-child pair.
 */
using System.Xml.Linq;
using System.Linq;
using System.IO;

namespace CALTADEX.ProjectKit.Data.Internal {
	public class ProjectXMLWriter {
		public static void write(Project project,Stream outstream,string version,int nextItemID) {
			projectToXMLNode(project,version,nextItemID).Save(outstream);
		}

		static XElement projectToXMLNode(Project project,string version,int nextItemID) {
			return new XElement("project",new XAttribute("version",version),
									new XElement("items",new XAttribute("next",nextItemID),
														project.items.Select(i =>xmlForProjectItem(i))),
									new XElement("relations",
															project.relations.Select(r => new XElement("r",new XAttribute("p",r.parent.id),new XAttribute("c",r.child.id)))
															)
			);		
		}

		static object xmlForProjectItem(ProjectItem i) {
			var n = new XElement("i",new XAttribute("id",i.id),new XAttribute("k",i.kind) );
			// n is left out for null names; the reader passes null as its fallback for it.
			if (i.name != null) n.Add(new XAttribute("n",i.name));
			return n;
		}
	}
}
