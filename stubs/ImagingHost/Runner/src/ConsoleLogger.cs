// Stand-in for the imaging host program: its logging, to the console.
using System;
using System.Threading;
using V1 = Evvovik.Api.Common.V1.CoreServices;
using V2 = Evvovik.Api.Common.V2.CoreServices;

namespace Evvovik.ImagingHost
{
    public class ConsoleLoggerFactory : V1.ILoggerFactory, V2.ILoggerFactory
    {
        public V2.ILogger GetLogger(string name)
        {
            return new ConsoleLogger(name);
        }

        V1.ILogger V1.ILoggerFactory.GetLogger(string name)
        {
            return GetLogger(name);
        }
    }

    public class ConsoleLogger : V2.ILogger
    {
        private static readonly object Sync = new object();
        private readonly string _name;

        public ConsoleLogger(string name)
        {
            _name = name;
        }

        public void Debug(string format, params object[] args)
        {
            Write("DEBUG", Format(format, args));
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", Format(format, args));
        }

        public void Warn(string format, params object[] args)
        {
            Write("WARN", Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", Format(format, args));
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + " " + exception);
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        private void Write(string level, string message)
        {
            lock (Sync)
            {
                Console.WriteLine("{0:HH:mm:ss.fff} {1,-5} [{2}] (thread {3}) {4}", DateTime.Now, level, _name,
                                  Thread.CurrentThread.ManagedThreadId, message);
            }
        }
    }
}
