// Stand-in for the imaging host program: starts the modules given on the command line on its UI
// thread (a WPF dispatcher loop) and takes a few commands on standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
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
            var dispatcher = Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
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
                host.Start();
                Console.WriteLine("Host: modules started");
            }));
            new Thread(() => ReadCommands(host, dispatcher)) { IsBackground = true }.Start();
            Dispatcher.Run();
            return 0;
        }

        private static void ReadCommands(ModuleHost host, Dispatcher dispatcher)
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
                        // Ended at once: Mono's orderly exit can wait for ever on the modules'
                        // WCF channels.
                        Console.WriteLine("Host: quit");
                        Console.Out.Flush();
                        Process.GetCurrentProcess().Kill();
                    }
                    else if (words[0] == "wm" && words.Length == 4)
                    {
                        host.LegacyRemoteEvents.Post(new RemoteControlWindowMessage(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])));
                    }
                    else if (words[0] == "tray" && words.Length == 2)
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => host.Shell.ClickTrayIcon(int.Parse(words[1]))));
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
        public static Assembly ResolveWpfStandIn(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var path = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "wpf-standin", name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
