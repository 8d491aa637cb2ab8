using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Reporting
{
  /// <summary>
  /// Standard functions for launching new processes
  /// </summary>
  public static class ExeLauncher
  {
    /// <summary>
    /// Function to launch a separate .exe. Tries the abolute path first; then tries the absolute path but with '.lnk' to handle shortcuts (Visual Studio handles links automatically, standalone applications don't).
    /// </summary>
    /// <param name="exe">Absolute path to executable</param>
    /// <param name="arguments">Arguments to pass to process, sequence</param>
    /// <returns>Process that launches: reference held onto to test closing</returns>
    public static Process LaunchAbsolutePath(string exe, string arguments)
    {
      // try the plain filepath
      if (File.Exists(exe))
      {
        // Starting the process this way goes through the shell, which is what lets a .lnk path
        // found by ToLink be launched.
        // Mono 6 on Linux no longer hands a document to the desktop's opener, so there a file that
        // is not a program is given to xdg-open directly.
        Process newProcess = Environment.OSVersion.Platform == PlatformID.Unix && Path.GetExtension(exe) != ".exe"
          ? new Process { StartInfo = new ProcessStartInfo("xdg-open", "\"" + exe + "\" " + arguments) }
          : new Process { StartInfo = new ProcessStartInfo(exe, arguments) };
        newProcess.Start();
        return newProcess;
      }
      // if you can't find that, try the filepath with the '.lnk' link tag (as if it's a short cut)
      else if (File.Exists(ToLink(exe)))
      {
        // The recursion runs at most one level deep, because the .lnk path exists and so the first
        // branch is taken.
        return LaunchAbsolutePath(ToLink(exe), arguments);
      }
      // if neither work, throw
      else
      {
        // The exception reports the original .exe path even though the .lnk path was also tried.
        throw new FileNotFoundException(exe, exe);
      }
    }

    /// <summary>
    /// Function to launch a separate .exe from a relative path passed in: calls LaunchAbsolutePath()
    /// </summary>
    /// <param name="exe">Relative path to executable</param>
    /// <param name="arguments">Arguments to pass to process, sequence</param>
    /// <returns>Process that launches: reference held onto to test closing</returns>
    public static Process LaunchRelativePath(string exe, string arguments)
    {
      // The relative path is resolved against the entry assembly's folder, not against the current
      // working directory.
      return LaunchAbsolutePath(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), exe), arguments);
    }

    /// <summary>
    /// Replace .exe with .lnk to get the filename of a shortcut to an exe
    /// </summary>
    /// <param name="exe">Absolute path to executable</param>
    /// <returns>
    /// Absolute path to what might be the shortcut of the input filepath; passed to <c>LaunchAbsolutePath()</c> as part of a filename-fallback method
    /// </returns>
    private static string ToLink(string exe)
    {
      FileInfo fileinfo = new FileInfo(exe);
      if (fileinfo.Directory != null) return Path.Combine(fileinfo.Directory.FullName, Path.GetFileNameWithoutExtension(exe)) + ".lnk";
      // An empty string makes File.Exists false, so a path with no directory falls through to the
      // FileNotFoundException.
      return String.Empty;
    }

    /// <summary>
    /// Launch process if not running already, and if it is then query whether to try again.
    /// </summary>
    /// <param name="exe">Relative path to executable</param>
    /// <param name="arguments">Arguments</param>
    public static void LaunchIfNotRunning(string exe, String arguments)
    {
      bool loop = false;
      while (!loop)
      {
        // Processes are matched by file name without extension, so any running process with that
        // name counts, even one started from a different folder.
        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)).Length == 0) // if process is not running
        {
          LaunchRelativePath(exe, arguments);
          loop = true;
        }
        else // if process is running
        {
          // Retry checks again for a running process; Cancel, the default button, gives up without
          // launching. The loop repeats until the program is launched or the user cancels.
          if (System.Windows.Forms.MessageBox.Show(Properties.Resources.ProgramRunning, Properties.Resources.ProgramName, MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
          {
            loop = true;
          }
        }
      }
    }

  }
}
