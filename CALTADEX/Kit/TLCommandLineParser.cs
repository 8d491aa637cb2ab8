/*
 * Turns command-line arguments into an ordered list of key/value pairs, dropping any argument
 * equal to the executable path without regard to case. Leading slashes and dashes are stripped and
 * the first '=' splits key from value, so "--mode=fast" gives ("mode", "fast") and "-v" gives
 * ("v", ""). Lookups compare keys case-sensitively and return the first match. The typed getters
 * parse that string and fall back to their default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALTADEX.Kit
{
    public sealed class TLCommandLineParser
    {
        List<KeyValuePair<string, string>> _keyvals;
        string[] _args;

        public TLCommandLineParser(string exePath, string[] args = null)
        {
            _args = (args ?? Environment.GetCommandLineArgs()).Where(a => string.Compare(a, exePath, true) != 0).ToArray();
            _keyvals = new List<KeyValuePair<string, string>>();

            foreach (var arg in _args)
            {
                var stripped = arg.TrimStart('/', '-');
                var eq = stripped.IndexOf('=');
                if (eq >= 0)
                    _keyvals.Add(new KeyValuePair<string, string>(stripped.Substring(0, eq), stripped.Substring(eq + 1)));
                else
                    _keyvals.Add(new KeyValuePair<string, string>(stripped, ""));
            }

            // Set only when exactly one argument remains, and then holds it unstripped.
            if (_args.Length == 1)
                bareValue = _args[0];
        }

        public bool containsKey(string key)
        {
            return _keyvals.Any(p => p.Key == key);
        }

        public string value(string key, string defval = null)
        {
            if (!containsKey(key))
                return defval;
            return _keyvals.First(p => p.Key == key).Value;
        }

        public IEnumerable<string> values(string key)
        {
            // Repeated keys are all kept; this returns every one of them in command-line order.
            return _keyvals.Where(k => k.Key == key).Select(k => k.Value);
        }

        public double doubleValue(string key, double defval = 0)
        {
            double result;
            // The placeholder default cannot parse, so a missing key yields defval; so does a bare
            // flag, whose value is the empty string.
            return double.TryParse(value(key, "not a number"), out result) ? result : defval;
        }

        public bool boolValue(string key, bool defval = false)
        {
            bool result;
            return bool.TryParse(value(key, "not a bool"), out result) ? result : defval;
        }

        public int intValue(string key, int defval = 0)
        {
            int result;
            return int.TryParse(value(key, "not an int"), out result) ? result : defval;
        }

        public long longValue(string key, long defval = 0)
        {
            long result;
            return long.TryParse(value(key, "not an long"), out result) ? result : defval;
        }

        public string bareValue { get; private set; }

        public string raw
        {
            get { return string.Join(" ", _args); }
        }
    }
}
