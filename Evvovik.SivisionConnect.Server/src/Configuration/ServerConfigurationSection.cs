/*
 * Holds the server's settings as a System.Configuration section: a dental unit IP address, a list
 * of camera device entries, and two service endpoint elements (management and camera). Load opens
 * the executable's configuration file and returns the named section, or a new default one
 * registered in that file. It keeps the file so that Save can write the section back and raise
 * ConfigurationSaved. ApplyFromCommandLine ties these together for the -configure/-config and
 * -migrate switches: it loads, edits the section from the command line, then saves.
 * InitializeDefault supplies the default cameras and ports, and Clone/CopyTo produce a detached
 * copy with cloned elements.
 */
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Configuration;
using Evvovik.DentalUnitControl.CanoIP.Configuration;
using Evvovik.SivisionConnect.Server.Properties;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace Evvovik.SivisionConnect.Server.Configuration
{
  using Version = System.Version;
  /// <summary>
  /// Derives from ConfigurationSection so the configuration system reads and writes its
  /// attribute-mapped properties; ICloneable is served by the typed Clone below.
  /// </summary>
  public class ServerConfigurationSection : ConfigurationSection, ICloneable
  {
    /// <summary>
    /// Shared logger named after this class; every log call here passes a lambda rather than a
    /// string, leaving construction of the message to AppLogHelper.
    /// </summary>
    internal static readonly IAppLog Log = AppLogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

    #region Overrides
    /// <summary>
    /// Fills the defaults by adding four camera entries, each inside its own try, so a failure on
    /// one is logged as a warning and the remaining entries are still added; the two service
    /// endpoints are set afterwards.
    /// </summary>
    protected override void InitializeDefault()
    {
        // Same value as the DefaultValue on the dentalUnitIpAddress attribute below.
        DentalUnitIpAddressString = "192.168.50.50";

        try
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Adding " + DeviceKey.FendeNexDigital.Name; });

            // Per-camera key/value settings stored with the entry; these two delays are given only
            // to this first camera.
            var settings = new KeyValueConfigurationCollection
            {
                {"activatedDelay", "250"},
                {"deactivateDelay", "1500"}                
            };

            // The controller type is resolved at run time from an assembly-qualified name, so this
            // assembly needs no compile-time reference to the camera assembly.
            Cameras.Add(new DeviceConfigurationElement 
            { 
                Id = DeviceKey.FendeNexDigital.Id, 
                Name = DeviceKey.FendeNexDigital.Name, 
                Type = System.Type.GetType("Evvovik.Camera.FendeNexDigital.FendeNexDigitalController, Evvovik.Camera.FendeNexDigital"), 
                PreferredClientKey = null, 
                Settings = settings
            });

            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Added " + DeviceKey.FendeNexDigital.Name; });
        }
        catch (Exception ex)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => { return "Error adding " + DeviceKey.FendeNexDigital.Name + ". Reason: " + ex; });
        }

        try
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Adding " + DeviceKey.FendeNexF.Name; });

            // This entry carries no Settings collection, unlike the other three.
            Cameras.Add(new DeviceConfigurationElement 
            { 
                Id = DeviceKey.FendeNexF.Id, 
                Name = DeviceKey.FendeNexF.Name, 
                Type = System.Type.GetType("Evvovik.Camera.FendeVan.FendeNexFController, Evvovik.Camera.FendeVan"), 
                PreferredClientKey = null
            });

            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Added " + DeviceKey.FendeNexF.Name; });
        }
        catch (Exception ex)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => { return "Error adding " + DeviceKey.FendeNexF.Name + ". Reason: " + ex; });
        }

        try
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Adding " + DeviceKey.FendeVan.Name; });

            // SelectUp is also the value Migrate adds to the entry with this Id when it is missing
            // there.
            var settings = new KeyValueConfigurationCollection
            {
                {"autoFocusOnFootControllerCommands", "SelectUp"}
            };

            Cameras.Add(new DeviceConfigurationElement 
            { 
                Id = DeviceKey.FendeVan.Id, 
                Name = DeviceKey.FendeVan.Name, 
                Type = Type.GetType("Evvovik.Camera.FendeVan.FendeVanController, Evvovik.Camera.FendeVan"), 
                PreferredClientKey = null, 
                Settings = settings
            });

            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Added " + DeviceKey.FendeVan.Name; });
        }
        catch (Exception ex)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => { return "Error adding " + DeviceKey.FendeVan.Name + ". Reason: " + ex; });
        }

        try
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Adding " + DeviceKey.FendeVanplus.Name; });

            var settings = new KeyValueConfigurationCollection
            {
                {"autoFocusOnFootControllerCommands", "SelectUp"}
            };

            Cameras.Add(new DeviceConfigurationElement 
            { 
                Id = DeviceKey.FendeVanplus.Id, 
                Name = DeviceKey.FendeVanplus.Name, 
                Type = Type.GetType("Evvovik.Camera.FendeVan.FendeVanplusController, Evvovik.Camera.FendeVan"), 
                PreferredClientKey = null, 
                Settings = settings
            });

            AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => { return "Added " + DeviceKey.FendeVanplus.Name; });
        }
        catch (Exception ex)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => { return "Error adding " + DeviceKey.FendeVanplus.Name + ". Reason: " + ex; });
        }

        // Each service gets its port from GetAlternatePortNumber with its service name, the
        // management service passing DefaultPortNumber and the camera service DefaultPortNumber +
        // 1; with a default of 8000 they pass 8000 and 8001. Each service also names its endpoint
        // configuration.
        ManagementService.PortNumber = WcfConfiguration.Instance.GetAlternatePortNumber(WcfConfiguration.Instance.DefaultManagementServiceName, WcfConfiguration.Instance.DefaultPortNumber);
        ManagementService.CustomEndpointConfigurationName = "TcpManagementEndpoint";
        CameraService.PortNumber = WcfConfiguration.Instance.GetAlternatePortNumber(WcfConfiguration.Instance.DefaultCameraServiceName, WcfConfiguration.Instance.DefaultPortNumber + 1);
        CameraService.CustomEndpointConfigurationName = "TcpCameraEndpoint";
    }


    #endregion

    #region Configuration
    /// <summary>
    /// Required attribute checked by IpAddressValidator; the address is kept as a string, not a
    /// parsed address.
    /// </summary>
    [ConfigurationProperty("dentalUnitIpAddress", DefaultValue = "192.168.50.50", IsRequired = true)]
    [IpAddressValidator]
    public string? DentalUnitIpAddressString
    {
      get { return (string?)this["dentalUnitIpAddress"]; }
      set { this["dentalUnitIpAddress"] = value; }
    }

    /// <summary>
    /// As the default collection, its elements sit directly inside the section element rather than
    /// under a cameras child element.
    /// </summary>
    [ConfigurationProperty("cameras", IsDefaultCollection = true, IsRequired = false)]
    public ServerConfigurationElementCollection<DeviceConfigurationElement> Cameras
    {
      get { return (ServerConfigurationElementCollection<DeviceConfigurationElement>)this["cameras"]; }
      set { this["cameras"] = value; }
    }

    [ConfigurationProperty("managementService")]
    public ServiceConfigurationElement ManagementService
    {
      // Holds the port number and endpoint configuration name that InitializeDefault and Configure
      // set.
      get { return (ServiceConfigurationElement)this["managementService"]; }
      set { this["managementService"] = value; }
    }

    [ConfigurationProperty("cameraService")]
    public ServiceConfigurationElement CameraService
    {
      get { return (ServiceConfigurationElement)this["cameraService"]; }
      set { this["cameraService"] = value; }
    }

        #endregion

        #region Load
        /// <summary>
        /// Uses the section name from the application Settings.
        /// </summary>
        public static ServerConfigurationSection Load() => Load(null);

    /// <summary>
    /// A null or empty name falls back to Settings.Default.ServerConfigurationSectionName. Any
    /// failure is logged as an error and rethrown, so callers see the original exception.
    /// </summary>
    public static ServerConfigurationSection Load(string? sectionName)
    {
      sectionName = !string.IsNullOrEmpty(sectionName) ? sectionName : Settings.Default.ServerConfigurationSectionName;
      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose, () => { return "Loading configuration section " + sectionName; });
      try
      {
        // Opens the configuration file of the running executable, not a per-user one
        // (ConfigurationUserLevel.None).
        var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ServerConfigurationSection? section = (ServerConfigurationSection?)config.GetSection(sectionName);
        // When the file has no such section, a new one is reset with no parent and registered
        // under sectionName, so a later Save writes it into the file.
        if (section == null)
        {
          AppLogHelper.Log(Log, null, AppLogEntryType.Info, () => { return "Configuration section not found. Working with default configuration"; });
          section = new ServerConfigurationSection();
          section.Reset(null);
          config.Sections.Add(sectionName, section);
        }
        else AppLogHelper.Log(Log, null, AppLogEntryType.Verbose, () => { return "Configuration section " + (sectionName) + " loaded: " + section; });
        // Save depends on this; a section not obtained through Load has no file to write to.
        section._Configuration = config;
        return section;
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, null, AppLogEntryType.Error, () => { return "Error loading configuration section " + (sectionName) + ". Reason: " + ex; });
        throw;
      }
    }
    #endregion

    #region Save
    /// <summary>
    /// The file that Load read the section from (Mono has no ConfigurationElement.CurrentConfiguration).
    /// </summary>
    private System.Configuration.Configuration _Configuration;

    /// <summary>
    /// Returns false without touching the file when IsModified reports no change; otherwise it
    /// writes, raises ConfigurationSaved and returns true. A write failure is logged and rethrown,
    /// and the event is not raised.
    /// </summary>
    public bool Save()
    {
      if (IsModified())
      {
        AppLogHelper.Log(Log, SectionInformation.SectionName, AppLogEntryType.Verbose, () => { return "Saving configuration"; });
        try
        {
          // Full mode writes every property: under Mono, Minimal and Modified drop the camera
          // list and the values equal to the defaults, so the next start would run other cameras.
          _Configuration.Save(ConfigurationSaveMode.Full);
          AppLogHelper.Log(Log, SectionInformation.SectionName, AppLogEntryType.Info, () => { return "Configuration saved: " + this; });
        }
        catch (Exception ex)
        {
          AppLogHelper.Log(Log, SectionInformation.SectionName, AppLogEntryType.Error, () => { return "Error saving configuration. Reason: " + ex; });
          throw;
        }
        OnConfigurationSaved(EventArgs.Empty);
        return true;
      }
      AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => { return "No changes, no save"; });
      return false;
    }

    /// <summary>
    /// Throws ArgumentNullException on null. The target's cameras are cleared first so copying
    /// twice does not duplicate entries, and each element goes through its Clone before being
    /// added.
    /// </summary>
    public void CopyTo(ServerConfigurationSection other)
    {
      if (other == null) throw new ArgumentNullException(nameof(other));
      other.DentalUnitIpAddressString = DentalUnitIpAddressString;
      other.Cameras.Clear();
      foreach (var c in Cameras) { other.Cameras.Add(c.Clone()); }
      other.ManagementService = ManagementService.Clone();
      other.CameraService = CameraService.Clone();
    }
    #endregion

    #region Events
    public event EventHandler? ConfigurationSaved;
    /// <summary>
    /// Raised only after a successful write; the null-conditional call does nothing when there are
    /// no subscribers.
    /// </summary>
    protected virtual void OnConfigurationSaved(EventArgs e)
    {
      ConfigurationSaved?.Invoke(this, e);
    }
    #endregion

    #region Command Line
    /// <summary>
    /// Matches switches case-insensitively as whole arguments; FirstOrDefault over the selected
    /// trues yields false when none match. If both -configure and -migrate appear, only Configure
    /// runs. Returns true when either switch was present; errors while loading, editing or saving
    /// are logged as warnings and rethrown.
    /// </summary>
    public static bool ApplyFromCommandLine(string[] args)
    {
      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose,
        () => { return "Scanning command line"; });
      var configure = args.Where(arg => arg.ToLowerInvariant() == "-configure" || arg.ToLowerInvariant() == "-config").Select(arg => true).FirstOrDefault();
      var migrate = args.Where(arg => arg.ToLowerInvariant() == "-migrate" || arg.ToLowerInvariant() == "-migrate").Select(arg => true).FirstOrDefault();
      if (configure || migrate)
      {
        try
        {
          var section = Load();
          AppLogHelper.Log(Log, null, AppLogEntryType.Info, 
            () => { return String.Format(CultureInfo.InvariantCulture, "Old configuration:" + Environment.NewLine + "   {0}", section); });

          if (configure) Configure(section, args);
          else if (migrate) Migrate(section, args);

          // Save's result is ignored; with no actual change it only logs and writes nothing.
          section.Save();
          AppLogHelper.Log(Log, null, AppLogEntryType.Info,
            () => { return String.Format(CultureInfo.InvariantCulture, "New configuration:" + Environment.NewLine + "   {0}", section); });

        }
        catch (Exception ex)
        {
          AppLogHelper.Log(Log, null, AppLogEntryType.Warning,
            () => { return String.Format(CultureInfo.InvariantCulture, "Error updating configuration: {0}", ex); });
          throw;
        }
      }
      return configure ? true : migrate;
    }

    /// <summary>
    /// Each argument is lowercased and split on ':' and '='. For -mgmtport:9000, parts[1] is 9000;
    /// a bare -mgmtport or -mgmtport= gives -1, which later clears the port to null. A non-numeric
    /// value makes Int32.Parse throw, and ApplyFromCommandLine logs and rethrows it. Settings whose
    /// switches are absent stay untouched.
    /// </summary>
    private static void Configure(ServerConfigurationSection section, string[] args)
    {
      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose,
          () => { return "Detecting configuration settings"; });
      string? dentalUnitIpAddressString = null;
      int? managementPortNumber = null;
      int? cameraPortNumber = null;
      foreach (var arg in args)
      {
        var param = arg.ToLowerInvariant();
        var parts = param.Split(new[] { ':', '=' });
        if (param.StartsWith("-mgmtport") || param.StartsWith("-managementport")) { managementPortNumber = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? Int32.Parse(parts[1]) : -1; }
        if (param.StartsWith("-camport") || param.StartsWith("-cameraport")) { cameraPortNumber = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? Int32.Parse(parts[1]) : -1; }
        // StartsWith covers both spellings; the value is the trimmed text after the first
        // separator, up to the next one.
        if ((param.StartsWith("-dentalunitip") || param.StartsWith("-dentalunitipaddress")) && parts.Length > 1) { dentalUnitIpAddressString = parts[1].Trim(); }
      }
      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose,
          () => { return "Applying new configuration settings"; });
      if (dentalUnitIpAddressString != null) section.DentalUnitIpAddressString = dentalUnitIpAddressString;
      // A negative number stands for no port and is stored as null.
      if (managementPortNumber != null) section.ManagementService.PortNumber = managementPortNumber.Value < 0 ? (int?)null : managementPortNumber.Value;
      if (cameraPortNumber != null) section.CameraService.PortNumber = cameraPortNumber.Value < 0 ? (int?)null : cameraPortNumber.Value;
    }

    private static void Migrate(ServerConfigurationSection section, string[] args)
    {
      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose,
          () => { return "Detecting configuration settings"; });
      // The running server assembly's version is what the specified version is compared against.
      var assemblyVersion = typeof(ServerConfigurationSection).Assembly.GetName().Version;
      Version? specifiedVersion = null;
      // ReSharper disable once NotAccessedVariable
      string? filename = null;
      foreach (var arg in args)
      {
        var param = arg.ToLowerInvariant();
        // separatorIndex is the first ':' or '=' in the switch, with Int32.MaxValue meaning neither is
        // present; the value is everything after it, so "-version=2.1.0" yields "2.1.0".
        var separatorIndex = Math.Min(param.IndexOf("=") >= 0 ? param.IndexOf("=") : Int32.MaxValue, param.IndexOf(":") >= 0 ? param.IndexOf(":") : Int32.MaxValue);
        // ReSharper disable once UnusedVariable
        if (param.StartsWith("-file") && separatorIndex < int.MaxValue && separatorIndex < param.Length - 1) { filename = param.Substring(separatorIndex + 1); }
        if (param.StartsWith("-version")) { specifiedVersion = separatorIndex < int.MaxValue && separatorIndex < param.Length - 1 ? Version.Parse(param.Substring(separatorIndex + 1)) : null; }
      }

      AppLogHelper.Log(Log, null, AppLogEntryType.Verbose,
        () => { return "Migrating configuration settings"; });

      // Looks up the camera by its DeviceKey Id; a missing entry makes fendeVanCamera null and the migration
      // does nothing.
      var fendeVanCamera = section.Cameras.Where(row => row.Id == DeviceKey.FendeVan.Id).FirstOrDefault();
      // The null-conditional chain leaves autoFocusCommands null, without throwing, when the entry
      // or its settings collection is missing.
      var cameraSettings = fendeVanCamera?.Settings;
      var autoFocusCommands = cameraSettings?["autoFocusOnFootControllerCommands"];

      if (specifiedVersion == null || specifiedVersion < assemblyVersion)
      {
        // Only the FendeVan entry is migrated, and only when its autofocus command list lacks
        // "selectup" (case-insensitive), so running -migrate repeatedly does not append SelectUp
        // twice.
        if (fendeVanCamera != null && (autoFocusCommands == null || String.IsNullOrWhiteSpace(autoFocusCommands.Value) || !autoFocusCommands.Value.ToLowerInvariant().Contains("selectup")))
        {
          // Covers four cases: a missing collection is created and attached; a missing key is
          // added as SelectUp; a blank value is replaced by SelectUp; any other value gets it
          // appended, so ZoomIn becomes ZoomIn, SelectUp.
          if (cameraSettings == null) { cameraSettings = new KeyValueConfigurationCollection(); fendeVanCamera.Settings = cameraSettings; }
          if (autoFocusCommands == null) { cameraSettings.Add("autoFocusOnFootControllerCommands", "SelectUp"); }
          else if (String.IsNullOrWhiteSpace(autoFocusCommands.Value)) { autoFocusCommands.Value = "SelectUp"; }
          else { autoFocusCommands.Value += ", SelectUp"; }
        }
      }
    }

    #endregion

    #region Object
    /// <summary>
    /// Multi-line summary used in the log messages; cameras are joined with a newline plus
    /// indentation, and a null collection prints as empty.
    /// </summary>
    public override string ToString()
    {
      var culture = CultureInfo.InvariantCulture;
      return String.Format(culture, "Dental Unit Ip Address: {0}" + Environment.NewLine +
                                    "Cameras: {1}" + Environment.NewLine +
                                    "Management Service: {2}" + Environment.NewLine +
                                    "Camera Service: {3}"
                                   , DentalUnitIpAddressString,
         Cameras != null ? AppLogHelper.ToString(Cameras, Environment.NewLine + "         ") : ""
         , ManagementService,
         CameraService);
    }
    #endregion

    #region Clone
    /// <summary>
    /// Explicit interface member forwarding to the typed Clone.
    /// </summary>
    object ICloneable.Clone() => Clone();

    /// <summary>
    /// The copy is a standalone section not attached to any configuration file, so Save on it has
    /// no configuration file to write to.
    /// </summary>
    public ServerConfigurationSection Clone()
    {
      // Built with the default constructor and filled by CopyTo, which sets all four properties,
      // so the copy's values come from this section.
      var other = new ServerConfigurationSection();
      CopyTo(other);
      return other;
    }
    #endregion
  }
}
