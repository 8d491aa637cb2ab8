using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Text;

namespace CALTADEX.ClipGallery.Serializers
{
	public static class LegacyFileSystem
	{
		public static void Convert(string folder)
		{
			// old gallery "index.xml".
			var legacyIndex = "index.xml";
			var legacyFilename = Path.Combine(folder,legacyIndex);
			var g = new Gallery();
			// Convert old index.xml to new contents.xml:
			// read all XElements from index.
			foreach(var element in XElement.Load(legacyFilename).Elements()) {
				// translate
				var kind = "DNA";
				if(element.Name.LocalName=="RasterClipItem") kind="IMG";
				else if(element.Name.LocalName=="TableClipItem") kind="CSV";
				// Parse@created into DateTime.
				DateTime created = DateTime.MinValue;
				// The created, title and storage attributes must exist. A date that fails to parse
				// leaves MinValue.
				DateTime.TryParse(element.Attribute("created").Value, out created);
				// Make a new ClipItem
				var newItem = new ClipItem(kind);
				newItem.Created = created;
				newItem.Title = element.Attribute("title").Value;
				newItem.Description = element.Value;
				newItem.Id = element.Attribute("storage").Value;
				// Cleanup for drop-file.
				newItem.Id = Path.GetFileNameWithoutExtension(newItem.Id);
				// Must load some stuff to guess file extensions.
				if(newItem.Kind=="CSV") {
					// All legacy tables are tab delimited.
					newItem.FileExtension = "csv";
				} else if (newItem.Kind=="IMG") {
					// Load the file type from existing file.
					var images = Directory.GetFiles(folder);
					// Names match without extension, ignoring case. If several files match, the
					// first returned wins. If none match, FileExtension stays unset.
					images = images.Where(f =>
						string.Compare(Path.GetFileNameWithoutExtension(f),newItem.Id,ignoreCase:true)==0
						).ToArray();
					if(images.Length>0) {
						// Should be only one element now.
						var ext = Path.GetExtension(images[0]);
						if(ext.StartsWith(".")) ext = ext.Substring(1);
						newItem.FileExtension = ext;
					}
				}
				// Add to Gallery without saving.
				g.Add(newItem,null);
			}
			// Encounter table elements: convert and mark as deprecated.
			foreach(var reject in Directory.GetFiles(folder)) {
				// This matches any file whose name ends in "table", ignoring case, whether or not
				// the index lists it. An existing .csv of the same name is overwritten.
				if(reject.ToLower().EndsWith("table")) {
					var csvstring = LoadOldTableFileIntoCSVString(reject);
					File.WriteAllText(Path.Combine(folder,
						Path.GetFileNameWithoutExtension(reject)+".csv"),csvstring);
					var deprecated = reject+".deprecated";
					File.Move(reject,deprecated);
				}
			}

			// Update storage settings to default storage settings.
			g.Delegate = FileSystem.StandardDelegate(folder);
			// Save
			g.Save();
			// Mark the old index as deprecated.
			var deprecated_legacy = Path.Combine(folder,legacyIndex+".deprecated");
			// The old index is renamed only after Save succeeds, so if anything fails earlier it
			// stays in place and the conversion can be run again.
			File.Move(legacyFilename,deprecated_legacy);
		}

		internal static string LoadOldTableFileIntoCSVString(string legacyFilename)
		{
			var ex = XElement.Load(legacyFilename);
			var sb = new StringBuilder();
			const string t0 = "\t";
			const string nl = "\n";
			var headers = ex.Element("Headers");
			var rows = ex.Element("Rows");
			// Every header and cell is followed by a tab, so lines end with one. For example,
			// headers A and B give "A\tB\t\n". Values are not escaped.
			foreach(var th in headers.Elements())
			{
				sb.Append(th.Attribute("title").Value);
				sb.Append(t0);
			}
			sb.Append(nl);
			foreach(var tr in rows.Elements())
			{
				foreach(var td in tr.Elements())
				{
					var val = td.Element("Value");
					sb.Append(val.Value);
					sb.Append(t0);
				}
				sb.Append(nl);
			}
			return sb.ToString();
		}
	}
}
