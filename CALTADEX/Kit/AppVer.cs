/*
 * Gives the running program's version number as text, taken from its assembly name.
 */
using System.Reflection;

namespace CALTADEX.Kit
{
    public static class AppVer
    {
        /// <summary>
        /// The running program's version, e.g. "1.1.0.0".
        /// </summary>
        public static string read()
        {
            // With no managed entry assembly, as under an unmanaged host, this library's own
            // version is given.
            var program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return program.GetName().Version.ToString();
        }
    }
}
