using System.Xml.Linq;

namespace CALTADEX.Kit
{
    /// <summary>
    /// Null-tolerant value access, so a chain like e.Element("x").value() works when the element is
    /// missing.
    /// </summary>
    public static class TLEXT_Xml
    {
        /// <summary>
        /// Returns the element's internal text if it is non-null, otherwise returns the specified default.
        /// </summary>
        public static string value(this XElement e, string def= null) => e != null ? e.Value : def;

        /// <summary>
        /// Returns the attribute's internal text if it is non-null, otherwise returns the specified default.
        /// </summary>
        public static string value(this XAttribute e, string def = null) => e != null ? e.Value : def;
    }
}
