using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALTADEX.ImageKit;

namespace CALTADEX.Kit
{
    /// <summary>
    /// Writes a TLDict as XML elements and reads it back. Each entry is an element "v" with its key
    /// in "k" (keys need not be XML names) and its type in "t"; a nested TLDict holds its entries as
    /// child elements. Entries of other types are not written.
    /// </summary>
    public static class TLDictXML
    {
        public static XElement[] valueDictXML(this TLDict dict)
        {
            return dict.keys.Select(k => valueXML(k, dict[k])).Where(e => e != null).ToArray();
        }

        static XElement valueXML(string key, object value)
        {
            var e = new XElement("v", new XAttribute("k", key));
            switch (value)
            {
                case TLDict d: e.Add(new XAttribute("t", "dict"), valueDictXML(d)); break;
                case int i: e.Add(new XAttribute("t", "int"), i.ToString(CultureInfo.InvariantCulture)); break;
                case double r: e.Add(new XAttribute("t", "double"), r.ToString("R", CultureInfo.InvariantCulture)); break;
                case bool b: e.Add(new XAttribute("t", "bool"), b.ToString()); break;
                case Colori c: e.Add(new XAttribute("t", "color"), c.HTMLString()); break;
                case string s: e.Add(new XAttribute("t", "string"), s); break;
                default: return null;
            }
            return e;
        }

        /// <summary>
        /// Reads the entries under root, whatever root is called.
        /// </summary>
        public static TLDict parseDict(this XElement root)
        {
            var dict = new TLDict();
            foreach (var e in root.Elements("v"))
            {
                object value;
                switch ((string)e.Attribute("t"))
                {
                    case "dict": value = parseDict(e); break;
                    case "int": value = int.Parse(e.Value, CultureInfo.InvariantCulture); break;
                    case "double": value = double.Parse(e.Value, CultureInfo.InvariantCulture); break;
                    case "bool": value = bool.Parse(e.Value); break;
                    case "color": value = Colori.fromHTML(e.Value); break;
                    case "string": value = e.Value; break;
                    default: continue;
                }
                dict[(string)e.Attribute("k")] = value;
            }
            return dict;
        }
    }
}
