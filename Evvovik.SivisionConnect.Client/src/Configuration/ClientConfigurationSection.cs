using Evvovik.SivisionConnect.Configuration;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Evvovik.SivisionConnect.Client.Configuration
{
    ///<summary>Represents the Sivision Connect client configuration section in the configuration file.</summary>
    public class ClientConfigurationSection : ConfigurationSection
    {
        /// <summary>Gets the file path of the all users executable configuration file (the one that applies only to this application).</summary>
        public static readonly string AllUsersExeConfigFilename = Path.Combine(GetCommonApplicationDataPath(),
                Path.GetFileName(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().CodeBase : "Fallback") + ".config");

        /// <summary>The file that Load read the section from (Mono has no ConfigurationElement.CurrentConfiguration).</summary>
        private System.Configuration.Configuration _Configuration;

        /// <summary>Initializes the default values.</summary>
        protected override void InitializeDefault()
        {
            // Initialize all settings so that validation picks them up even if they are missing in the configuration.
            ManagementService.PortNumber = null;
            CameraService.PortNumber = null;
        }

        /// <summary>Gets the management service (channel) configuration element.</summary>
        [ConfigurationProperty("managementService", IsRequired = false)]
        public ServiceConfigurationElement ManagementService
        {
            get { return (ServiceConfigurationElement)this["managementService"]; }
            set { this["managementService"] = value; }
        }

        /// <summary>Gets the camera service (channel) configuration element.</summary>
        [ConfigurationProperty("cameraService")]
        public ServiceConfigurationElement CameraService
        {
            get { return (ServiceConfigurationElement)this["cameraService"]; }
            set { this["cameraService"] = value; }
        }

        /// <summary>Gets or sets the time gaps between each subsequent reconnection try.</summary>
        [ConfigurationProperty("defaultReconnectInterval", DefaultValue = "00:00:01")]
        public TimeSpan DefaultReconnectInterval
        {
            get { return (TimeSpan)this["defaultReconnectInterval"]; }
            set { this["defaultReconnectInterval"] = value; }
        }

        /// <summary>Gets or sets the maximum time gap between each subsequent reconnection try.</summary>
        [ConfigurationProperty("maxReconnectInterval", DefaultValue = "00:00:06")]
        public TimeSpan MaxReconnectInterval
        {
            get { return (TimeSpan)this["maxReconnectInterval"]; }
            set { this["maxReconnectInterval"] = value; }
        }

        /// <summary>Returns CommonApplicationData folder associated with this application.</summary>
        /// <returns>The CommonApplicationData folder associated with this application.</returns>
        private static string GetCommonApplicationDataPath()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            // Get the company for combining paths.
            AssemblyCompanyAttribute companyAttribute = entryAssembly == null
                ? null
                : entryAssembly.GetCustomAttributes(true).Where(item => item is AssemblyCompanyAttribute).Select(item => (AssemblyCompanyAttribute)item).FirstOrDefault();
            // If there is no entry assembly, or its company attribute is missing or empty, a fixed
            // company name is used so the path always has a segment.
            string company = companyAttribute != null && !string.IsNullOrEmpty(companyAttribute.Company) ? companyAttribute.Company : "Example Vendor";

            // Get the product for combining paths.
            AssemblyProductAttribute productAttribute = entryAssembly == null
                ? null
                : entryAssembly.GetCustomAttributes(true).Where(item => item is AssemblyProductAttribute).Select(item => (AssemblyProductAttribute)item).FirstOrDefault();
            string product = productAttribute != null && !string.IsNullOrEmpty(productAttribute.Product) ? productAttribute.Product : "SIVISION connect Client";

            // The result is CommonApplicationData\company\product, for example ...\Example
            // Vendor\SIVISION connect Client when no attributes are found.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), company, product);
        }

        ///<summary>Loads the assigned XML configuration.</summary>
        ///<returns>An instance of the configuration.</returns>
        public static ClientConfigurationSection Load()
        {
            return Load(null, null);
        }

        ///<summary>Loads XML configuration from the specified file.</summary>
        ///<param name="exeConfigFilename">The executable configuration file name from which to load the configuration.</param>
        ///<param name="sectionName">The configuration section name to load the configuration from.</param>
        ///<returns>An instance of the configuration.</returns>
        public static ClientConfigurationSection Load(string exeConfigFilename, string sectionName)
        {
            // A null or empty section name falls back to the default section name.
            sectionName = !string.IsNullOrEmpty(sectionName)
                ? sectionName
                : "evvovik.sivisionconnect.client";

            // The shared all-users file is used only when no file name is given, as Load() does. An
            // explicitly given file name is always kept.
            if (string.IsNullOrEmpty(exeConfigFilename))
            {
                // Replace file name with one in all users (AppData/..) if it exists.
                string allUsersExeConfigFilename = AllUsersExeConfigFilename;
                if (!string.IsNullOrEmpty(allUsersExeConfigFilename) && File.Exists(allUsersExeConfigFilename))
                {
                    exeConfigFilename = allUsersExeConfigFilename;
                }
            }

            // With no file name there is no map, and the running executable's own configuration is
            // opened instead.
            var fileMap = !string.IsNullOrEmpty(exeConfigFilename)
                            ? new ExeConfigurationFileMap { ExeConfigFilename = exeConfigFilename }
                            : null;

            System.Configuration.Configuration configuration = fileMap != null
                                                                    ? ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None)
                                                                    : ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // This is a direct cast, so it throws if a section of another type is registered under
            // this name.
            var section = (ClientConfigurationSection)configuration.GetSection(sectionName);
            if (section == null)
            {
                // Our section doesn't exist yet, so add a section with default settings to the configuration.
                section = new ClientConfigurationSection();
                // Make sure the default values are loaded from our InitializeDefault override
                section.Reset(null);
                // The added section exists only in the in-memory configuration until it is saved.
                configuration.Sections.Add(sectionName, section);
            }
            section._Configuration = configuration;
            return section;
        }

        ///<summary>Saves the configuration (if dirty).</summary>
        public bool Save()
        {
            // An unmodified section is not written, the event is not raised, and the call returns
            // false.
            if (IsModified())
            {
                // Minimal mode writes only the values that differ from those inherited.
                _Configuration.Save(ConfigurationSaveMode.Minimal);

                // Notify about saved configuration.
                OnConfigurationSaved(EventArgs.Empty);

                return true;
            }
            return false;
        }

        /// <summary>Copies the current configuration to another configuration section.</summary>
        public void CopyTo(ClientConfigurationSection other)
        {
            if (other == null) throw new ArgumentNullException("other");

            other.SectionInformation.SetRawXml(this.SectionInformation.GetRawXml());
        }

        /// <summary>Notifies if the configuration has been saved.</summary>
        public event EventHandler ConfigurationSaved;

        /// <summary>Raises the <see cref="ConfigurationSaved"/> event.</summary>
        /// <param name="e">Information about the configuration that was saved.</param>
        protected virtual void OnConfigurationSaved(EventArgs e)
        {
            if (ConfigurationSaved != null)
            {
                ConfigurationSaved(this, e);
            }
        }

        /// <summary>Parses and applies command line arguments.</summary>
        /// <returns>true if arguments were understood and handled, otherwise false.</returns>
        /// <param name="args">Command line arguments.</param>
        public static bool ApplyFromCommandLine(string[] args)
        {
            // Matching is case-insensitive and exact, so only "-configure" or "-config" enable
            // this mode. Port arguments are ignored without one of them.
            var configureMode = args
                                .Where(arg => (arg.ToLowerInvariant() == "-configure") || (arg.ToLowerInvariant() == "-config"))
                                .Select(arg => true)
                                .FirstOrDefault();
            if (configureMode)
            {
                int? mgmtPort = null;
                int? camPort = null;

                foreach (string arg in args)
                {
                    string lowerCaseArg = arg.ToLowerInvariant();
                    // Both ':' and '=' separate name and value, so "-mgmtport=8080" and
                    // "-mgmtport:8080" both give ["-mgmtport", "8080"].
                    var splitArg = lowerCaseArg.Split(new[] { ':', '=' });
                    // This is a prefix match, so any argument starting with these names counts. If
                    // a port argument repeats, the last one wins.
                    if (lowerCaseArg.StartsWith("-mgmtport") || lowerCaseArg.StartsWith("-managementport"))
                    {
                        // A missing or blank value becomes -1, meaning "clear the port". A
                        // non-numeric value makes int.Parse throw a FormatException.
                        mgmtPort = (splitArg.Length > 1 && !string.IsNullOrWhiteSpace(splitArg[1])) ? int.Parse(splitArg[1]) : -1;
                    }

                    if (lowerCaseArg.StartsWith("-camport") || lowerCaseArg.StartsWith("-cameraport"))
                    {
                        camPort = (splitArg.Length > 1 && !string.IsNullOrWhiteSpace(splitArg[1])) ? int.Parse(splitArg[1]) : -1;
                    }
                }

                // This uses the parameterless Load, so the shared all-users file is changed if it
                // exists, otherwise the executable's own configuration.
                ClientConfigurationSection clientSection = Load();
                if (mgmtPort.HasValue)
                {
                    // Any negative number, including the -1 for a missing value, resets the port
                    // to null. A port not named in the arguments keeps its stored value.
                    clientSection.ManagementService.PortNumber = mgmtPort.Value < 0 ? (int?)null : mgmtPort.Value;
                }
                if (camPort.HasValue)
                {
                    clientSection.CameraService.PortNumber = camPort.Value < 0 ? (int?)null : camPort.Value;
                }
                // The file is written only if a port value actually changed the section.
                clientSection.Save();
            }
            // This returns true whenever the configure flag is present, even if no port argument
            // was given.
            return configureMode;
        }

        /// <summary>Returns the configuration section as XML text.</summary>
        public override string ToString()
        {
            return this.SectionInformation.GetRawXml();
        }
    }
}
