/*
 * Loads and saves a TLDict as defaults.xml under the per-user application folder from
 * OS.localApplicationDefaults.
 */
using System.IO;
using System.Xml.Linq;

namespace CALTADEX.Kit
{
    public static class TLDefaultsDict
    {
        public static TLDict load(string path)
        {
            if (!File.Exists(path))
                return new TLDict();

            // A missing file, a load or parse exception, or a null parse result all yield an empty
            // TLDict, so callers never get null.
            try
            {
                return TLDictXML.parseDict(XElement.Load(path)) ?? new TLDict();
            }
            catch
            {
                return new TLDict();
            }
        }

        public static bool saveAppDefaults(TLDict dict, string appname)
        {
            var pth = Path.Combine(OS.localApplicationDefaults(appname), "defaults.xml");
            var items = TLDictXML.valueDictXML(dict);
            var root = new XElement("defaults", items);
            root.Save(pth);
            // Save failures propagate as exceptions; whenever this returns, the result is true.
            return true;
        }

        public static TLDict loadAppDefaults(string appname)
        {
            return load(Path.Combine(OS.localApplicationDefaults(appname), "defaults.xml"));
        }
    }
}
