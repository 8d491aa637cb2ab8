using System;
using System.Linq;
using System.Text;

namespace CALTADEX.Kit
{
    public static class TLEXT_String
    {
        /// <summary>
        /// Splices a string str at regular intervals throughout a string self.
        /// </summary>
        public static string insertAtRegularIntervals(this string self, string str, int interval)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < self.Length; i++)
            {
                if (i > 0 && i % interval == 0)
                {
                    sb.Append(str);
                }
                sb.Append(self[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string with bad filepath chars removed
        /// </summary>
        public static string withoutBadPathChars(this string s)
        {
            // Uses the file-name set, so separators such as '\' and '/' are removed too; the input
            // cannot be a path with folders.
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            return new string(
                s.Where(x => !invalidChars.Contains(x))?.ToArray()
            );
        }
    }
}
