/*
 * Starts msiexec to install an MSI chosen by process bitness and by whether the current culture is
 * German (LCID 1031), from a subfolder beside the running executable. Main takes an optional
 * verbose log path from a "/l=" argument and passes it, with the quoted MSI path, to
 * StartInstaller.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;

namespace Bootstrapper
{
  public class Program
  {
    private const string Filename = "SidexisVideoModulesSetup.msi";
    
    private static void Main(string[] args)
    {
      string logPath = string.Empty;
      if ((args != null) && (args.Length > 0))
      {
        for (int i = 0; i < args.Length; i++)
        {
          string argument = args[i];
          // Lowercasing also lowercases the log path, and the last "/l=" argument wins;
          // "/L=C:\Log.txt" yields "c:\log.txt".
          argument = argument.ToLower().Trim();
          if (argument.StartsWith("/l="))
            logPath = argument.Split('=')[1];
        }
      }
      StartInstaller(GetMsiFileName(), logPath);
    }

    private static void StartInstaller(string path, string logPath)
    {
      string args = "/i " + path;
      if (logPath.Length > 0)
      {
        // Any quotes are stripped before re-quoting, so a path with spaces stays one msiexec
        // argument.
        string output = String.Format("\"{0}\"", logPath.Replace("\"", string.Empty));
        args = args + " /L*v ";
        args = args + output;
      }
      Process process = new Process()
      {
        StartInfo =
        {
          FileName = "msiexec",
          Arguments = args,
          CreateNoWindow = true,
          UseShellExecute = false
        }
      };
      // Main returns right after this without waiting for msiexec to finish.
      process.Start();
    }

    private static string GetMsiFileName()
    {
      string directory;
      bool is64bit = Environment.Is64BitProcess;
      // Only an exact de-DE culture matches; de-AT or de-CH take the en-us folder.
      bool isGerman = object.Equals(CultureInfo.CurrentCulture, new CultureInfo(1031));
      if (isGerman && is64bit) {
       directory = @"x64\de-de\";
      } else if (!isGerman && is64bit) {
       directory = @"x64\en-us\";
      } else if (isGerman && !is64bit) {
       directory = @"x86\de-de\";
      } else {
       directory = @"x86\en-us\";
      }
      string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                 directory, Filename);
      path = String.Format("\"{0}\"", path);
      return path;
    }


  }
}
