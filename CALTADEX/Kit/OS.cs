/*
 * Static helpers for the Windows version, bitness and a per-user local application data folder.
 */
using System.IO;

namespace CALTADEX.Kit
{
    public static class OS
    {
        public static bool isXP
        {
            get
            {
                var os = System.Environment.OSVersion;
                return os.Platform == System.PlatformID.Win32NT && os.Version.Major < 6;
            }
        }
        public static bool is64bit
        {
            // True only when both the OS and the current process are 64-bit, so a 32-bit process
            // on 64-bit Windows gets false.
            get { return System.Environment.Is64BitOperatingSystem && System.Environment.Is64BitProcess; }
        }

        public static string localApplicationDefaults(string appname)
        {
            var pth = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            pth = Path.Combine(pth, appname);
            if (!Directory.Exists(pth))
                Directory.CreateDirectory(pth);
            return pth;
        }
    }
}
