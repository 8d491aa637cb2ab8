/*
 * Windows-style path helpers built on backslash joins, plus a fire-and-forget process launcher.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CALTADEX.Kit
{
    public static class fs
    {
        private static readonly char[] _dirseps = { '\\', '/' };

        public static string mkdir(string d)
        {
            // normalize
            var components = d.Replace("/", @"\").Split(@"\".ToCharArray());
            // Each prefix is created in turn: "C:/x/y" splits to "C:", "x", "y", creating C:\x
            // then C:\x\y and returning the last.
            var cmp = components[0];
            for (var i = 1; i < components.Length; ++i)
            {
                cmp = join(cmp, components[i]);
                if (!Directory.Exists(cmp))
                    Directory.CreateDirectory(cmp);
            }
            return cmp;
        }

        public static string join(params string[] components)
        {
            // Only the first part keeps leading separators: join(@"C:\a\", "/b/", "c") gives
            // C:\a\b\c.
            var pathWithNoFirstSep = components[0].TrimEnd(_dirseps);
            for (var i = 1; i < components.Length; ++i)
                pathWithNoFirstSep += @"\" + components[i].Trim(_dirseps);
            return pathWithNoFirstSep;
        }

        public static string mkdir(params string[] components)
        {
            return mkdir(join(components));
        }

        public static void spawn(string cmd, params string[] args)
        {
            
            // Arguments are joined unquoted, each followed by a space; disposing the Process
            // object leaves the started process running.
            using (var process = new Process { StartInfo = new ProcessStartInfo(cmd, args.Aggregate("", (c, n) => c + n + " ")) })
                process.Start();
        }
    }

}
