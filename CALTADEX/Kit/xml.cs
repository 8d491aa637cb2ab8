/*
 * Saves and loads XElement trees through files and streams, and turns XML text into typed values.
 * In the nested parse class, getInt, getDouble, getBool and getEnum return the caller's default
 * when the node is null or its text fails to parse. getColor falls back only on a missing
 * attribute and otherwise uses the nested color class, which converts between hex colour strings
 * and WPF Color values.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace CALTADEX.Kit
{
    public static class xml
    {
        /// <summary>
        /// write xml to file
        /// </summary>
        public static void write(string f, XElement xml) => xml.Save(f);
        
        /// <summary>
        /// write xml to stream
        /// </summary>
        public static void write(System.IO.Stream s, XElement xml) => xml.Save(s);
        
        /// <summary>
        /// read xml from file
        /// </summary>
        public static XElement read(String f) => XElement.Load(f);
        
        /// <summary>
        /// xml reader. usage: xml.parse.xxx(element,defaultval)
        /// </summary>
        public static class parse
        {
            private static string attrstr(XAttribute a, string d) => a != null ? a.Value : d;
            private static string estr(XElement e, string d) => e != null ? e.Value : d;

            /// <summary>
            /// A null node turns the default into text that getInt(string) parses straight back, so
            /// both a missing node and unparsable text end at defaultVal.
            /// </summary>
            public static int getInt(XAttribute a, int defaultVal) => getInt(attrstr(a, defaultVal.ToString()), defaultVal);
            public static int getInt(XElement a, int defaultVal) => getInt(estr(a, defaultVal.ToString()), defaultVal);

            private static int getInt(string s, int def)
            {
                int result;
                if (int.TryParse(s, out result))
                    return result;
                return def;
            }

            /// <summary>
            /// The default's ToString and double.TryParse both use the current culture, so the
            /// round trip holds; "1.5" may fail under a comma-decimal culture and then gives
            /// defaultVal.
            /// </summary>
            public static double getDouble(XAttribute a, double defaultVal) => getDouble(attrstr(a, defaultVal.ToString()), defaultVal);
            public static double getDouble(XElement a, double defaultVal) => getDouble(estr(a, defaultVal.ToString()), defaultVal);

            private static double getDouble(string s, double def)
            {
                double result;
                if (double.TryParse(s, out result))
                    return result;
                return def;
            }

            public static bool getBool(XAttribute a, bool defaultVal) => getBool(attrstr(a, defaultVal.ToString()), defaultVal);
            public static bool getBool(XElement a, bool defaultVal) => getBool(estr(a, defaultVal.ToString()), defaultVal);

            private static bool getBool(string s, bool def)
            {
                bool result;
                // bool.TryParse ignores case and surrounding whitespace, so "TRUE" parses, while
                // "1" and "yes" do not and give the default.
                if (bool.TryParse(s, out result))
                    return result;
                return def;
            }

            public static string getString(XAttribute a, string defaultVal) => attrstr(a, defaultVal);
            public static string getString(XElement e, string defaultVal) => estr(e,defaultVal);

            /// <summary>
            /// e?.Value passes null for a missing node, and getEnum(string) turns that null into
            /// defaultVal.
            /// </summary>
            public static T getEnum<T>(XElement e, T defaultVal) where T : struct, IConvertible => getEnum(e?.Value, defaultVal);
            public static T getEnum<T>(XAttribute e, T defaultVal) where T : struct, IConvertible => getEnum(e?.Value, defaultVal);
           
            private static T getEnum<T>(string s, T defaultVal) where T : struct, IConvertible
            {
                // This check runs before the null test, so a non-enum T throws even when the node
                // is missing.
                if (!typeof(T).IsEnum)
                {
                    throw new NotSupportedException("type T must be enum");
                }
                if (s == null)
                    return defaultVal;
                T f;
                // Enum.TryParse here is case-sensitive and also accepts numeric text, including
                // numbers that match no named member.
                if (Enum.TryParse(s, out f))
                    return f;                
                else
                    return defaultVal;
            }

            public static Color getColor(XAttribute a, Color defaultVal)
            {
                // Only a missing attribute uses defaultVal; present text goes to fromHTML, which
                // gives Transparent rather than the default for a wrong length.
                var astr = attrstr(a, null);
                if (astr == null)
                    return defaultVal;
                return color.fromHTML(astr);
            }
        }
        /// <summary>
        /// color functions
        /// </summary>
        public static class color
        {
            private static byte parseByte(string str, byte defval)
            {
                try
                {
                    // Reads the text as hex digits; any parse failure, such as a non-hex
                    // character, returns defval.
                    return byte.Parse(str, System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    return defval;
                }
            }

            /// <summary>
            /// convert html color string to WPF color
            /// </summary>
            public static Color fromHTML(string input)
            {
                // The leading # is optional; a null input throws here.
                if (input.StartsWith("#"))
                    input = input.Substring(1);

                if (input.Length == 3)
                {
                    // In the short form each hex digit d becomes d times 17, which repeats the
                    // digit, so "f80" gives r 255, g 136 and b 0, fully opaque.
                    byte r = (byte)(parseByte(input.Substring(0, 1), 0) * 17);
                    byte g = (byte)(parseByte(input.Substring(1, 1), 0) * 17);
                    byte b = (byte)(parseByte(input.Substring(2, 1), 0) * 17);
                    return Color.FromArgb(255, r, g, b);
                }
                else if (input.Length == 6)
                {
                    byte r = parseByte(input.Substring(0, 2), 0);
                    byte g = parseByte(input.Substring(2, 2), 0);
                    byte b = parseByte(input.Substring(4, 2), 0);
                    return Color.FromArgb(255, r, g, b);
                }
                else if (input.Length == 8)
                {
                    // Eight digits put alpha first as AARRGGBB, the same order toHTML writes.
                    byte a = parseByte(input.Substring(0, 2), 0);
                    byte r = parseByte(input.Substring(2, 2), 0);
                    byte g = parseByte(input.Substring(4, 2), 0);
                    byte b = parseByte(input.Substring(6, 2), 0);
                    return Color.FromArgb(a, r, g, b);
                }
                else
                {
                    // Any other length, including an empty string, gives fully transparent.
                    return System.Windows.Media.Colors.Transparent;
                }
            }

            /// <summary>
            /// convert WPF colour to html string
            /// </summary>
            public static string toHTML(Color c)
            {
                // Always writes alpha first as eight hex digits, so fromHTML reads it back through
                // its eight-digit branch; opaque red gives #FFFF0000.
                return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
            }
        }
    }
}
