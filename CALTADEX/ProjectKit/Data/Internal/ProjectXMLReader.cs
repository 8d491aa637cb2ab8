/*
 * Rebuilds a Project from the index.xml stream of a data source. It reads the next-item counter,
 * adds each item that parses, and then links parent and child items by id. Items are added before
 * relations because each relation is resolved through itemWithID.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using CALTADEX.Kit;

namespace CALTADEX.ProjectKit.Data.Internal {
	public class ProjectXMLReader {
		public static Project readProjectXML(Project.DataSource datasource) {
			XElement doc = null;
			// The stream is closed once it is parsed; the rest works on the in-memory tree.
			using ( var stream = datasource.readStreamForItemFileNamed(-1,"index.xml")) {
				doc = XElement.Load(stream);
			}
			
			var project = new Project(datasource);
			var itemsNode = doc.Descendants("items").FirstOrDefault();
			var relations = doc.Descendants("relations").FirstOrDefault();

			var nextItem = XMLParsing.getInt(itemsNode?.Attribute("next"),0);
			project.setNextItemID(nextItem);

			var nitem = itemsNode == null ? 0 : XMLParsing.getInt(itemsNode.Attribute("next"),0);
			project.setNextItemID(nitem);

			foreach(var itemNode in itemsNode?.Elements() ?? Enumerable.Empty<XElement>()) {
				var item = parseProjectItemXML(project,itemNode);
				if (item!=null) project.addItem(item);
			}

			foreach(var r in relations.Elements()) {
				var ap = r.Attribute("p");
				var ac = r.Attribute("c");
				if (ap != null && ac != null) {
					var p = XMLParsing.getInt(ap,0);
					var c = XMLParsing.getInt(ac,0);
					// Negative ids, missing attributes and ids with no matching item make the
					// relation be skipped silently.
					if (p >=0 && c >= 0) {
						var pi = project.itemWithID(p);
						var ci = project.itemWithID(c);
						if (ci!=null && pi != null)
							project.addRelation(pi,ci);
					}
				}
			}
			
			return project;
		}

		static ProjectItem parseProjectItemXML(Project p,XElement itemNode) {
			try {
				var clsName  = itemNode.Attribute("k").Value;
				var itemID = Convert.ToInt32(itemNode.Attribute("id").Value);
				var itemName = XMLParsing.getString(itemNode.Attribute("n"),null);
				return new ProjectItem(p,itemID,clsName,itemName);
			} catch (Exception ) {
				return null;
			}
		}
	}
}
