/*
 * Finds model types in plugin assemblies in a directory, registers them by their
 * ObjDefinitionAttribute and creates model instances on request. Setting Path creates a
 * FileSystemWatcher and scans the directory at once. Each file created later that matches FileExt
 * is scanned as it arrives. A scan inspects the files in a temporary AppDomain and unloads that
 * domain afterwards. It then loads the types it found into the current domain and adds them to
 * Registry and Items under one lock. CreateCompositeObjModel reads Registry under the same lock.
 * The CopyIfNewer helpers place newer plugin files into the watched directory, where the watcher
 * picks them up.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using Evvovik.Diagnostics;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    [Serializable]
    public class FileSystemCompositeObjModelFactory : MarshalByRefObject, ICompositeObjModelFactory
    {
        /// <summary>
        /// This glob is used both as the watcher filter and as the Directory.EnumerateFiles
        /// pattern, so live and initial scans match the same files.
        /// </summary>
        public static readonly string DefaultFileExt = "*.dll";

        private string _FileExt;

        /// <summary>
        /// Holds the registered attributes in the order they were added, exposed read-only through
        /// Items. It is only changed inside Register's lock, together with Registry.
        /// </summary>
        internal readonly ObservableRangeCollection<ObjDefinitionAttribute> _Items = new ObservableRangeCollection<ObjDefinitionAttribute>();
        /// <summary>
        /// Maps each registered attribute to the type that is instantiated for it. Both Register
        /// and CreateCompositeObjModel lock on this dictionary.
        /// </summary>
        protected internal readonly IDictionary<ObjDefinitionAttribute, Type> Registry = new Dictionary<ObjDefinitionAttribute, Type>();

        /// <summary>
        /// This watcher is the only place the current directory is stored. Path reads it from here,
        /// so with no watcher Path is null.
        /// </summary>
        private FileSystemWatcher _FileSystemWatcher;

        public static readonly string DefaultPath = GetDefaultPath();

        /// <summary>
        /// If any step inside the try throws, the result falls back to the directory that holds
        /// this assembly.
        /// </summary>
        private static string GetDefaultPath()
        {
            try
            {
                string product = Assembly.GetEntryAssembly()
                   .GetCustomAttributes(typeof(AssemblyProductAttribute), true)
                   .Select(attribute => ((AssemblyProductAttribute) attribute).Product)
                   .FirstOrDefault();

                if (string.IsNullOrWhiteSpace(product))
                    product = "DatObj";

                string company = Assembly.GetEntryAssembly()
                   .GetCustomAttributes(typeof(AssemblyCompanyAttribute), true)
                   .Select(attribute => ((AssemblyCompanyAttribute) attribute).Company)
                   .FirstOrDefault();
                if (string.IsNullOrWhiteSpace(company))
                    company = "Example Vendor";

                if (!string.IsNullOrWhiteSpace(product) && !string.IsNullOrWhiteSpace(company))
                    return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Example Vendor", @"DatObj", @"Models");
            }
            catch (Exception)
            {
            }

            return System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }

        /// <summary>
        /// A single static logger for the class, tagged with the declaring type.
        /// </summary>
        protected internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FileSystemCompositeObjModelFactory()
            : this(DefaultPath, DefaultFileExt)
        {
        }

        /// <summary>
        /// FileExt must be set before Path. With Path still null, the FileExt setter builds no
        /// watcher. The Path setter then builds the only watcher, using the filter, and runs the
        /// initial scan.
        /// </summary>
        public FileSystemCompositeObjModelFactory(string path, string fileExt = "*.dll")
        {
            Items = new ReadOnlyObservableCollection<ObjDefinitionAttribute>(_Items);

            FileExt = fileExt;
            Path = path;

            Log.Log(this, AppLogEntryType.Info, () => "FileSystemCompositeObjModelFactory initialized. Path=" + Path);
        }

        public string FileExt
        {
            get { return _FileExt; }
            // Changing the filter replaces the watcher for the current directory. It does not
            // rescan, so files already there that match only the new filter stay unregistered
            // until they are created again.
            set
            {
                if (value != _FileExt)
                {
                    // The old watcher is stopped and unhooked first, so it cannot raise Created
                    // into this instance after it is replaced.
                    if (_FileSystemWatcher != null)
                    {
                        _FileSystemWatcher.EnableRaisingEvents = false;
                        _FileSystemWatcher.Created -= FileSystemWatcher_Created;
                    }

                    _FileSystemWatcher = null;

                    // When no directory is set, only the filter is stored, and the Path setter
                    // applies it later.
                    if (!string.IsNullOrWhiteSpace(Path))
                    {
                        FileSystemWatcher fileSystemWatcher = new FileSystemWatcher(Path, value)
                        {
                            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
                        };
                        fileSystemWatcher.Created += FileSystemWatcher_Created;

                        _FileSystemWatcher = fileSystemWatcher;
                        fileSystemWatcher.EnableRaisingEvents = true;
                    }

                    _FileExt = value;
                }
            }
        }

        public string Path
        {
            get { return _FileSystemWatcher != null ? _FileSystemWatcher.Path : null; }
            set
            {
                // Assigning the current directory again does nothing: the watcher is not rebuilt
                // and no rescan happens.
                if (value != Path)
                {
                    // A missing directory is created first, because FileSystemWatcher needs an
                    // existing directory.
                    if (!string.IsNullOrEmpty(value) && !Directory.Exists(value))
                        Directory.CreateDirectory(value);

                    if (_FileSystemWatcher != null)
                    {
                        _FileSystemWatcher.EnableRaisingEvents = false;
                        _FileSystemWatcher.Created -= FileSystemWatcher_Created;
                    }

                    _FileSystemWatcher = null;

                    // A null or empty value leaves no watcher, so Path reads back as null
                    // afterwards.
                    if (!string.IsNullOrEmpty(value))
                    {
                        FileSystemWatcher fileSystemWatcher = new FileSystemWatcher(value, FileExt)
                        {
                            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
                        };
                        fileSystemWatcher.Created += FileSystemWatcher_Created;

                        _FileSystemWatcher = fileSystemWatcher;
                        fileSystemWatcher.EnableRaisingEvents = true;

                        // The watcher is enabled before the directory is listed, so a file created
                        // during the scan still raises Created.
                        ScanDirectory(value);
                    }
                }
            }
        }

        /// <summary>
        /// Each newly created file that matches the filter is scanned and registered on its own.
        /// Register's lock guards Registry against concurrent calls from these events.
        /// </summary>
        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Scan(new[] { e.FullPath });
        }

        public ReadOnlyObservableCollection<ObjDefinitionAttribute> Items { get; private set; }

        public string[] ScanDirectory(string directory, bool register = true)
        {
            return Scan(Directory.EnumerateFiles(directory, FileExt).ToArray(), register);
        }

        /// <summary>
        /// Phase one finds plugin types in a separate AppDomain and unloads it. Phase two loads
        /// each found type into this domain and registers it. Failures in phase one are logged and
        /// rethrown. A failure on a single type in phase two is logged as a warning, and the loop
        /// continues.
        /// </summary>
        public string[] Scan(string[] paths, bool register = true)
        {
            Log.Log(this, AppLogEntryType.Debug, () => "Scanning " + paths.ToString(", ") + ". register=" + register);
            AppDomain appDomain = null;
            string[] types;
            try
            {
                string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                Evidence evidence = AppDomain.CurrentDomain.Evidence;
                string str;
                // The temporary domain uses this assembly's folder as its base directory and
                // reuses the current domain's evidence.
                appDomain = AppDomain.CreateDomain("objects", evidence, dir, str = null, false);

                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                // PluginFinder is created inside the temporary domain, and only a proxy is
                // returned. The type strings come back across the boundary, and the assemblies it
                // inspects stay in that domain until it is unloaded.
                IPluginFinder pluginFinder = (IPluginFinder) appDomain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().CodeBase, typeof (PluginFinder).FullName);

                types = pluginFinder.Scan(paths);

                Log.Log(this, AppLogEntryType.Info, () => "Found " + types.ToString(", "));
            }
            catch (Exception ex)
            {
                Log.Log(this, AppLogEntryType.Error, () => "Error while scanning. " + ex);

                throw;
            }
            finally
            {
                // The handler is detached and the domain is unloaded on both success and failure.
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;

                if (appDomain != null)
                    AppDomain.Unload(appDomain);
            }

            if (register)
            {
                List<KeyValuePair<ObjDefinitionAttribute, Type>> items = new List<KeyValuePair<ObjDefinitionAttribute, Type>>();

                // Each row is split on commas: part 0 is passed to GetType and part 1 to
                // Assembly.LoadFrom, and any further parts are ignored. For example,
                // "Ns.Model,C:\m\a.dll" loads C:\m\a.dll and looks up Ns.Model.
                foreach (string[] item in types.Select(row => row.Split(',')))
                {
                    try
                    {
                        Log.Log(this, AppLogEntryType.Debug, () => "Registering " + item);
                        // During LoadFrom, dependencies are resolved only from assemblies already
                        // loaded in this domain, matched by full name.
                        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                        Assembly assembly = Assembly.LoadFrom(item[1]);
                        Type type = assembly.GetType(item[0]);
                        ObjDefinitionAttribute attribute = ObjDefinitionAttribute.FirstOrDefault(type);
                        // Only types whose attribute carries a version are registered. Found types
                        // without one are still returned in the result.
                        if (attribute.Version != null)
                        {
                            Log.Log(this, AppLogEntryType.Info, () => "Registered " + item + "@" + attribute);
                            items.Add(new KeyValuePair<ObjDefinitionAttribute, Type>(attribute, type));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Log(this, AppLogEntryType.Warning, () => "Could not register " + item + ". Reason: " + ex);
                    }
                    finally
                    {
                        AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                    }
                }

                Register(items);
            }

            // The returned names are sorted with the default string comparer and include every
            // found type, registered or not.
            return (from row in types orderby row select row).ToArray();
        }

        /// <summary>
        /// Returns the already loaded assembly whose FullName equals the requested name exactly, or
        /// null so normal probing continues.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs e)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.FullName == e.Name);
        }

        /// <summary>
        /// This is the in-process variant. The assemblies are already loaded, so no separate domain
        /// is created, and types are looked up directly in each assembly.
        /// </summary>
        public string[] Scan(IEnumerable<Assembly> assemblies, bool register = true)
        {
            List<string> types = new List<string>();
            List<KeyValuePair<ObjDefinitionAttribute, Type>> items = new List<KeyValuePair<ObjDefinitionAttribute, Type>>();
            
            foreach (Assembly assembly in assemblies)
            {
                PluginFinder pluginFinder = new PluginFinder();
                string[] extensions = pluginFinder.Scan(new[] { assembly });
                types.AddRange(extensions);

                if (register)
                {
                    items.AddRange(extensions
                        .Select(row => row.Split(','))
                        .Select(item => assembly.GetType(item[0]))
                        .Select(type => new {type, attribute = ObjDefinitionAttribute.FirstOrDefault(type)})
                        .Where(a => a.attribute.Version != null)
                        .Select(a => new KeyValuePair<ObjDefinitionAttribute, Type>(a.attribute, a.type)));
                }
            }

            // When register is false, items stays empty and Register returns at once.
            Register(items);

            return (from row in types orderby row select row).ToArray();
        }

        /// <summary>
        /// Adds only attributes that are not yet keys in Registry. Registry and _Items change
        /// together inside the lock, so Items always matches Registry's keys.
        /// </summary>
        private void Register(IEnumerable<KeyValuePair<ObjDefinitionAttribute, Type>> items)
        {
            if (Equals(items, null) || items.Count() == 0)
                return;

            lock (Registry)
            {
                // ReSharper disable once PossibleMultipleEnumeration
                var filteredItems = items.Where(item => Registry.ContainsKey(item.Key) == false).ToArray();
                foreach (var item in filteredItems)
                    Registry.Add(item);

                _Items.AddRange(filteredItems.Select(row => row.Key).ToArray());
            }
        }

        public ICompositeObjModel CreateCompositeObjModel(string name, Version version = null, DateTime asOf = default(DateTime))
        {
            // Registry is read under the lock that Register takes.
            Type type;
            lock (Registry)
            {
                ObjDefinitionAttribute attribute = Registry.Keys.FindNearest(name, version, asOf);
                type = Equals(attribute, null) == false ? Registry[attribute] : null;
            }
            // The instance is built outside the lock. The type needs a public parameterless
            // constructor. When nothing matches, a NotifyVersionCompositeObjModel is returned
            // instead.
            return type != null ? (ICompositeObjModel) Activator.CreateInstance(type) : new NotifyVersionCompositeObjModel();
        }

        public void CopyIfNewer(string sourceFileName)
        {
            if (Equals(sourceFileName, null))
                throw new ArgumentNullException("sourceFileName");
            if (string.IsNullOrWhiteSpace(sourceFileName))
                throw new ArgumentException("sourceFileName must not be empty", "sourceFileName");


            string fileName = System.IO.Path.GetFileName(sourceFileName);
            // The target is the watched directory with the same file name. When no directory is
            // set, Path is null and Path.Combine throws.
            string dest = System.IO.Path.Combine(Path, fileName);

            CopyIfNewer(sourceFileName, dest);
        }

        /// <summary>
        /// A missing source file copies nothing and raises no error.
        /// </summary>
        public static void CopyIfNewer(string sourceFileName, string destFileName, bool forceDirectoryCreation = false)
        {
            if (Equals(sourceFileName, null))
                throw new ArgumentNullException("sourceFileName");
            if (string.IsNullOrWhiteSpace(sourceFileName))
                throw new ArgumentException("sourceFileName must not be empty", "sourceFileName");

            if (Equals(destFileName, null))
                throw new ArgumentNullException("destFileName");
            if (string.IsNullOrWhiteSpace(destFileName))
                throw new ArgumentException("destFileName must not be empty", "destFileName");

            FileInfo sourceFileInfo = new FileInfo(sourceFileName);
            FileInfo destFileInfo = new FileInfo(destFileName);

            // Both versions come from the files' FileVersion resources. A file without a parsable
            // FileVersion makes Version.Parse throw.
            Version sourceVersion = sourceFileInfo.Exists ? Version.Parse(FileVersionInfo.GetVersionInfo(sourceFileName).FileVersion) : null;
            Version destVersion = destFileInfo.Exists ? Version.Parse(FileVersionInfo.GetVersionInfo(destFileName).FileVersion) : null;

            if (sourceFileInfo.Exists)
            {
                if (destFileInfo.Exists == false || sourceVersion > destVersion || (sourceVersion == destVersion && sourceFileInfo.LastWriteTimeUtc > destFileInfo.LastWriteTimeUtc))
                {
                    string directory = System.IO.Path.GetDirectoryName(destFileName);
                    // Without forceDirectoryCreation, a missing target directory makes File.Copy
                    // throw.
                    if (forceDirectoryCreation && directory != null && Directory.Exists(directory) == false)
                        Directory.CreateDirectory(directory);

                    // An existing target is overwritten.
                    File.Copy(sourceFileName, destFileName, true);
                }
            }
        }
    }
}
