/*
 * Loggers built by CreateLogger all feed Write, which filters by level, stamps each entry with
 * time, thread and sender, and puts it on a synchronized queue. A background thread started by the
 * constructor drains the queue and writes each line to Trace and, when a console exists, to the
 * console in colour. StartLogging takes effect once: it sets the names, prunes old log files and
 * registers a file trace listener. Until it runs with fileLog true, entries are not queued, and
 * until a level is set, EntryLevel is Off, so nothing passes.
 */
namespace Evvovik.Diagnostics.Simple
{
#pragma warning disable 618

#pragma warning disable 420
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// 	The most lightweight implementation of <see cref = "IAppLogManager" />.
    /// </summary>
    internal class SimpleAppLogManager : IAppLogManager
    {
        /// <summary>
        /// Set last inside the lock, so a second StartLogging returns early only after the first
        /// has fully finished.
        /// </summary>
        private bool _initialized;
        private readonly object _initializeLock = new object();
        private Thread _logThread;
        private AutoResetEvent _autoResetEvent;
        /// <summary>
        /// Shared between writers on any thread and the log thread; Init wraps it with
        /// Queue.Synchronized.
        /// </summary>
        private Queue _logEntryQueue;
        /// <summary>
        /// Becomes true once the column header line has been prepended to an entry.
        /// </summary>
        private bool m_FirstRow;

        internal SimpleAppLogManager()
        {
            this.ProductName = "Unnamed";
            this.CompanyName = "Example Company";
            this.Init();
        }

        private bool IsTraceDefined { get; set; }

        private bool IsDebugDefined { get; set; }

        private bool IsConsoleAvailable { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        public bool FileLog { get; private set; }

        public string LogFileFolderPath { get; private set; }

        public IAppLog CreateLogger(Type type)
        {
            return new SimpleAppLogger(this, type);
        }

        public void StartLogging(AppLogStartOptions startOptions)
        {
            // The level is applied even when logging was already started, because it is set before
            // the once-only check.
            this.EntryLevel = startOptions.EntryLevel;
            this.StartLogging(fileLog: true, productName: startOptions.ProductName, companyName: startOptions.CompanyName);
        }

        public void StartLogging(bool fileLog, string productName, string companyName)
        {
            // The unlocked check handles the common case; the locked re-check stops two racing
            // callers from both initialising.
            if (this._initialized)
            {
                return;
            }

            lock (this._initializeLock)
            {
                if (this._initialized)
                {
                    return;
                }
                
                this.FileLog = fileLog;
                
                // init context
                if (string.IsNullOrEmpty(productName))
                {
                    throw new ArgumentException("productName");
                }

                this.ProductName = productName;

                if (!string.IsNullOrEmpty(companyName))
                {
                    this.CompanyName = companyName;
                }

                // setup app log file if need
                if (fileLog)
                {
                    this.LogFileFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.CompanyName, this.ProductName, "_AppLog");

                    if (!Directory.Exists(this.LogFileFolderPath))
                    {
                        Directory.CreateDirectory(this.LogFileFolderPath);
                    }

                    // delete old app log files
                    var fileList = new SortedList();
                    var fiArr = new DirectoryInfo(this.LogFileFolderPath).GetFiles("*_*.log");
                    foreach (FileInfo fi in fiArr)
                    {
                        try
                        {
                            // Keys are write times, so a second file with the same time throws on
                            // Add. That file is skipped and is therefore never counted or deleted.
                            fileList.Add(fi.LastWriteTimeUtc, fi);
                        }
                        catch
                        {}
                    }

                    // Keeps the 30 newest files: with 33 files, the three with the oldest write
                    // times (lowest keys, index 0) are removed from the list, whether or not the
                    // delete succeeds.
                    while (fileList.Count > 30)
                    {
                        var fileInfo = fileList.GetByIndex(0) as FileInfo;
                        if (fileInfo != null)
                        {
                            try
                            {
                                File.Delete(fileInfo.FullName);
                            }
                            catch
                            {}
                            fileList.RemoveAt(0);
                        }
                    }

                    this.InitFileLog();
                }

                this._initialized = true;
            }
        }

        public AppLogEntryLevel EntryLevel { get; set; }

        public bool IsDefined(AppLogEntryType entryType)
        {
            // Lower numbers are more severe. With EntryLevel Info (3), Error (1) and Warning (2)
            // pass but Verbose (4) does not, and Off (0) blocks every named type.
            return (int)entryType <= (int)this.EntryLevel;
        }

        internal void Write(Type objectType, object sender, AppLogEntryType entryType, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                // Empty messages are rejected; AppLogExtensions.Log catches this and returns null.
                throw new ArgumentException();
            }

            // Out-of-range numbers are treated as Verbose, so they pass only when the level is
            // Verbose.
            if (entryType < 0 || entryType > AppLogEntryType.Verbose)
            {
                entryType = AppLogEntryType.Verbose;
            }

            if (!this.IsDefined(entryType))
            {
                return;
            }

            // Without a sender the manager itself is used, so a logger for MyApp.Worker records
            // "MyApp.Worker [Evvovik.Diagnostics.Simple.SimpleAppLogManager]" as its sender field.
            if (sender == null)
            {
                sender = this;
            }

            SimpleAppLogEntry entry = new SimpleAppLogEntry { EntryType = entryType, Message = message, Sender = objectType.ToString() };

            if (!string.IsNullOrEmpty(sender.ToString()))
            {
                entry.Sender += " [" + sender + "]";
            }

            entry.SenderThreadId = Thread.CurrentThread.ManagedThreadId;
            entry.LogDateTime = DateTime.Now;

            // Entries are queued only after StartLogging has set FileLog; before that they are
            // built and dropped.
            if (this.FileLog)
            {
                this._logEntryQueue.Enqueue(entry);
                this._autoResetEvent.Set();
            }
        }

        private void Log()
        {
            try
            {
                while (true)
                {
                    // The timeout makes the thread also poll every second, so queued entries are
                    // picked up even when several Set calls coalesce into one signal.
                    this._autoResetEvent.WaitOne(1000);

                    while (this._logEntryQueue.Count > 0)
                    {
                        SimpleAppLogEntry entry;
                        try
                        {
                            // Dequeue on an empty queue throws InvalidOperationException; the
                            // placeholder error entry keeps the loop going.
                            entry = this._logEntryQueue.Dequeue() as SimpleAppLogEntry;
                        }
                        catch (InvalidOperationException)
                        {
                            entry = new SimpleAppLogEntry(AppLogEntryType.Error, DateTime.Now, Thread.CurrentThread.ManagedThreadId, this.ToString(), "LogEntryQueue is empty!");
                        }

                        if (entry == null)
                        {
                            entry = new SimpleAppLogEntry(AppLogEntryType.Error, DateTime.Now, Thread.CurrentThread.ManagedThreadId, this.ToString(), "LogEntry is empty!");
                        }

                        string entryString = entry.ToString();

                        // The first line written after FileLog is set gets the column header in
                        // front of it, naming the fields in ToString order.
                        if (!this.m_FirstRow && this.FileLog)
                        {
                            entryString = "Date/Time" + SimpleAppLogEntry.SeparatorChar + "Message Type" + SimpleAppLogEntry.SeparatorChar + "Thread" + SimpleAppLogEntry.SeparatorChar + "Object type [Object instance]" + SimpleAppLogEntry.SeparatorChar + "Message" + Environment.NewLine + entryString;

                            this.m_FirstRow = true;
                        }

                        if (!this.IsDebugDefined)
                        {
                            // Goes to every registered Trace listener, including the
                            // AppLogTraceListener added by InitFileLog, which writes it to the
                            // day's file.
                            Trace.WriteLine(entryString);
                        }

                        if (this.IsConsoleAvailable)
                        {
                            // Critical and Exception share Error's number and so also show red.
                            // Verbose keeps the current colour, which is reset to Gray after every
                            // line.
                            switch (entry.EntryType)
                            {
                                case AppLogEntryType.Error:
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    break;
                                case AppLogEntryType.Information:
                                    Console.ForegroundColor = ConsoleColor.Green;
                                    break;
                                case AppLogEntryType.Warning:
                                    Console.ForegroundColor = ConsoleColor.Yellow;
                                    break;
                            }

                            Console.WriteLine(entryString);
                            Console.ForegroundColor = ConsoleColor.Gray;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends the loop and the thread for good. The failure goes to the
                // Windows event log with the namespace as source, and later entries stay in the
                // queue.
                Type type = MethodBase.GetCurrentMethod().DeclaringType;
                if (type != null)
                {
                    EventLog.WriteEntry(type.Namespace, type.Name + ": logging aborted!", EventLogEntryType.Error);
                }
            }
        }

        private void Init()
        {
            this._logEntryQueue = Queue.Synchronized(new Queue(256));
            this.IsTraceDefined = true;
            this.IsConsoleAvailable = Console.LargestWindowHeight > 0;

            try
            {
                // The Temp variable gives the folder until StartLogging replaces it with the
                // application data path.
                this.LogFileFolderPath = Environment.GetEnvironmentVariable("Temp");
            }
            catch
            {
                this.LogFileFolderPath = "C:\\Temp";
            }

            this._autoResetEvent = new AutoResetEvent(false);
            // A background thread does not keep the process alive, so entries still queued at exit
            // may never be written.
            this._logThread = new Thread(this.Log) { IsBackground = true };
            this._logThread.Start();
        }

        private void InitFileLog()
        {
            if (this.IsDebugDefined)
            {
                // The date is fixed when the listener is created, so one process keeps writing to
                // a single file across midnight.
                var debugListener = new AppLogTraceListener(Path.Combine(this.LogFileFolderPath, "Debug_" + this.ProductName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log")) { Filter = new SimpleAppLogTraceFilter(this) };
                Debug.Listeners.Add(debugListener);
                Debug.AutoFlush = true;
            }
            else if (this.IsTraceDefined)
            {
                var traceListener = new AppLogTraceListener(Path.Combine(this.LogFileFolderPath, "Trace_" + this.ProductName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log")) { Filter = new SimpleAppLogTraceFilter(this) };
                Trace.Listeners.Add(traceListener);
                Trace.AutoFlush = true;
            }
            else
            {
                if (!Directory.Exists(this.LogFileFolderPath))
                {
                    Directory.CreateDirectory(this.LogFileFolderPath);
                }
            }
        }
    }
}
