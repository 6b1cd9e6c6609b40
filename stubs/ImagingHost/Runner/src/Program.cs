// Stand-in for the imaging host program: starts the modules given on the command line on its UI
// thread (a WPF dispatcher loop that also runs the Windows Forms windows) and takes a few commands
// on standard input.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Evvovik.Api.Common.V2.RemoteControl;

namespace Evvovik.ImagingHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Evvovik.ImagingHost.exe MODULE.dll... (the shared module first)");
                Console.Error.WriteLine("stdin: 'wm MSG WPARAM LPARAM' hands a legacy remote-control window message to the modules;");
                Console.Error.WriteLine("'tray N' clicks tray icon N; 'patient GUID' opens a patient, 'patient' closes it; 'quit' ends.");
                return 2;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveWpfStandIn;
            var host = new ModuleHost();
            foreach (var path in args)
            {
                try
                {
                    host.AddModules(Path.GetFullPath(path));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Host: cannot load modules from " + path + ": " + ex);
                }
            }
            new Thread(() => ReadCommands(host)) { IsBackground = true }.Start();
            host.Run();
            Console.WriteLine("Host: ended");
            // The real host's process ends with its main window, whatever threads the modules left
            // running; here that also lets the finalizers of 007's clients unregister at once.
            Environment.Exit(0);
            return 0;
        }

        private static void ReadCommands(ModuleHost host)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    if (words[0] == "quit")
                    {
                        Console.WriteLine("Host: quit");
                        host.Quit();
                        return;
                    }
                    else if (words[0] == "wm" && words.Length == 4)
                    {
                        host.LegacyRemoteEvents.Post(new RemoteControlWindowMessage(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])));
                    }
                    else if (words[0] == "tray" && words.Length == 2)
                    {
                        host.ClickTrayIcon(int.Parse(words[1]));
                    }
                    else if (words[0] == "patient")
                    {
                        host.Shell.CurrentPatient = words.Length > 1 ? Guid.Parse(words[1]) : (Guid?)null;
                        Console.WriteLine("Host: patient " + (host.Shell.CurrentPatient.HasValue ? host.Shell.CurrentPatient.ToString() : "none"));
                    }
                    else
                    {
                        Console.WriteLine("Host: unknown command: " + line);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Host: command failed: " + ex);
                }
            }
        }

        /// <summary>
        /// Mono has no WPF: the modules' WPF types come from the stand-in beside the host.
        /// </summary>
        private static Assembly ResolveWpfStandIn(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var path = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "wpf-standin", name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
