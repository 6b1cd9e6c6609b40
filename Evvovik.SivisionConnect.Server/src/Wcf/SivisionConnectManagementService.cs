/*
 * Serves management clients over a per-session WCF contract. It reports the server's state, reads
 * and writes its configuration, activates a camera's boot loader and switches the dental unit link
 * between real and simulated. Every operation reads or changes state held in the shared
 * Environment: camera and camera-manager dictionaries, the server configuration section, the
 * dental unit environment and the service hosts. Each one traces its call, logs any exception and
 * rethrows it. Changes to the configuration or the simulation are followed by a fresh
 * GetConfiguration, which is pushed to every registered management client through its
 * ConfigurationChanged callback.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;

using Evvovik.Camera.OpenInterface.Control;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.SivisionConnect.Configuration;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Server.Configuration;

namespace Evvovik.SivisionConnect.Server.Wcf
{
  using Management = Evvovik.SivisionConnect.Management;

  /// <summary>
  /// With one instance per session and multiple concurrency, calls in the same session can run in
  /// parallel. Shared state is therefore guarded by locks on the dictionaries and managers
  /// themselves, not by this instance.
  /// </summary>
  [ServiceBehavior(
      InstanceContextMode = InstanceContextMode.PerSession,
      ConcurrencyMode = ConcurrencyMode.Multiple,
      Namespace = "http://sivisionconnect.evvovik.com/management")]
  internal class SivisionConnectManagementService :
      SivisionConnectServiceBase<
      ISivisionConnectManagementService,
      ISivisionConnectManagementServiceCallback,
      SivisionConnectServerEnvironment>,
      ISivisionConnectManagementService
  {
    #region ISivisionConnectManagementService Members

    public Management.About GetAbout()
    {
      Management.About result = new Management.About();

      // Sorting by full name keeps the list in the same order on every call, whatever order the
      // environment returns.
      result.ActivatedLibraries = Environment.GetActivatedAssemblies()
          .OrderBy(assembly => assembly.FullName)
          .Select(assembly => assembly.FullName)
          .ToArray();

      // The entry assembly can be null, and then both versions are null. Otherwise HostVersion and
      // ServerVersion both carry the same entry-assembly version.
      Assembly assembly = Assembly.GetEntryAssembly();
      result.HostVersion = assembly == null ? null : assembly.GetName().Version;
      result.ServerVersion = assembly == null ? null : assembly.GetName().Version;
      result.ReleaseNotes = null;

      return result;
    }

    public Management.ServerConnectionState GetServerConnectionState()
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Getting connection state");

      try
      {
        // The camera service counts as available only when its host exists and is in the Opened
        // state. A host that is faulted, closing or not yet open reports false.
        Management.ServerConnectionState result = new Management.ServerConnectionState(
            Environment.IsDentalUnitConnected,
            Environment.CameraServiceHost != null && Environment.CameraServiceHost.State == CommunicationState.Opened);

        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Connection state is " + result);

        return result;
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error getting connection state. Reason: " + ex);
        // A bare throw keeps the original stack trace, so WCF turns the same exception into the
        // fault the caller sees.
        throw;
      }
    }

    public ClientKey[] GetCameraClients()
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Getting camera clients");

      try
      {
        IList<ClientKey> result = new List<ClientKey>();
        // The callback argument is ignored; only the client keys are collected, each passed
        // through CameraEnvironmentHelper.Mask before it leaves the server.
        Environment.CameraEnvironment.ClientRegistry.ForEach(
            (client, callback) =>
            {
              result.Add(CameraEnvironmentHelper.Mask(client));
            });

        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Camera clients are: " + result.ToString(", "));

        return result.ToArray();
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error getting camera clients. Reason: " + ex);
        throw;
      }
    }


    /// <summary>
    /// A null or empty deviceIds means every known device; otherwise a device is included only if
    /// its Id is listed.
    /// </summary>
    public Management.DeviceInformation[] GetDeviceInformation(Guid[] deviceIds)
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Getting information for devices " + deviceIds.ToString(", "));

      try
      {
        IDictionary<Guid, IFendenexDeviceAttributes> cameras = Environment.CameraEnvironment.Cameras;
        IDictionary<Guid, CameraManager> cameraManagers = Environment.CameraEnvironment.CameraManagers;

        // The locks are taken in this order: cameras, then cameraManagers. Code taking both in the
        // opposite order could deadlock against this method.
        lock (cameras)
        {
          lock (cameraManagers)
          {
            // The group join followed by a from over candidates behaves as an inner join, so a
            // camera with no manager under the same dictionary key is left out. The filter tests
            // camera.Value.Id, not the dictionary key.
            var pairs =
                from camera in cameras
                join candidate in cameraManagers on camera.Key equals candidate.Key into candidates
                from cameraManager in candidates
                where deviceIds == null || deviceIds.Length == 0 || deviceIds.Contains(camera.Value.Id)
                select new { camera, cameraManager };

            // This query is deferred, so it is evaluated by ToArray, and by the trace lambda if
            // that runs, while both locks are still held.
            IEnumerable<Management.DeviceInformation> result =
                from candidate in pairs
                select new Management.DeviceInformation
                {
                  DeviceKey = new SivisionConnect.Camera.DeviceKey(candidate.camera.Value.Id, candidate.camera.Value.Model),
                  PreferredClientKey = CameraEnvironmentHelper.Mask(candidate.cameraManager.Value.PreferredClientKey),
                  MountQueue = CameraEnvironmentHelper.Mask(candidate.cameraManager.Value.Clients),
                  IsConnected = candidate.cameraManager.Value.IsConnected,
                  InUse = candidate.cameraManager.Value.IsConnected == false || candidate.cameraManager.Value.InUse == null
                      ? null : (bool?)candidate.cameraManager.Value.InUse,
                  ConfiguredInActiveDeviceHolder = candidate.cameraManager.Value.IsConnected == false || candidate.cameraManager.Value.ConfiguredInActiveDeviceHolder == null
                      ? null : (bool?)candidate.cameraManager.Value.ConfiguredInActiveDeviceHolder,
                  OperationState = candidate.cameraManager.Value.IsConnected == false || candidate.cameraManager.Value.OperationState == null
                      ? null : (SivisionConnect.Camera.OperationState?)candidate.cameraManager.Value.OperationState,
                  Attributes = candidate.cameraManager.Value.IsConnected == false
                      ? null : candidate.cameraManager.Value.GetDeviceAttributes()
                };

            AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Device information is: " + System.Environment.NewLine + result.ToString(System.Environment.NewLine + ", "));

            return result.ToArray();
          }
        }
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Could not get device information for devices " + deviceIds.ToString(", ") + ". Reason: " + ex);
        throw;
      }
    }

    public Management.Configuration GetConfiguration()
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Getting configuration");

      try
      {
        // First() throws InvalidOperationException when there are no camera managers. The
        // preferred client is read from the first manager only; SetConfiguration gives every
        // manager the same key. A null key becomes ClientKey.Empty before masking.
        CameraManager cameraManager = Environment.CameraEnvironment.CameraManagers.First().Value;
        ClientKey client = CameraEnvironmentHelper.Mask(cameraManager.PreferredClientKey ?? ClientKey.Empty);
        ServerConfigurationSection configuration = Environment.ServerConfiguration;

        // These are the stored configuration values. The host port numbers below are what the
        // running hosts actually use, and the two can differ until the hosts restart.
        string dentalUnitIpAddress = configuration.DentalUnitIpAddressString;
        int? managementServicePortNumber = configuration.ManagementService.PortNumber;
        int? cameraServicePortNumber = configuration.CameraService.PortNumber;
        // When simulation is active, loopback is reported; otherwise the dental unit's current
        // runtime address, or null when it has none.
        string simulatedDentalUnitIpAddress = Environment.DentalUnitEnvironment.IsSimulationActive
            ? IPAddress.Loopback.ToString()
            : Environment.DentalUnitEnvironment.IpAddress != null
            ? Environment.DentalUnitEnvironment.IpAddress.ToString() : null;
        int? hostManagementServicePortNumber = Environment.ManagementServiceHost != null && Environment.ManagementServiceHost.State == CommunicationState.Opened
            ? (int?)Environment.ManagementServiceHost.PortNumber : null;
        int? hostCameraServicePortNumber = Environment.CameraServiceHost != null && Environment.CameraServiceHost.State == CommunicationState.Opened
            ? (int?)Environment.CameraServiceHost.PortNumber : null;
        // The numeric log level is cast between the diagnostics type and the contract's LogLevel.
        // SetConfiguration casts it back the same way, so the two enums must keep matching values.
        LogLevel entryLevel = (LogLevel)Diagnostics.AppLogManager.Instance.EntryLevel;

        Management.Configuration result = new Management.Configuration(simulatedDentalUnitIpAddress, hostManagementServicePortNumber, hostCameraServicePortNumber, entryLevel)
        {
          DentalUnitIpAddress = dentalUnitIpAddress,
          PreferredCameraClient = new IdName
          {
            Id = client.Id,
            Name = client.Name
          },
          CameraServicePortNumber = cameraServicePortNumber,
          ManagementServicePortNumber = managementServicePortNumber,
          LogLevel = entryLevel
        };

        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Configuration is: " + result);

        return result;
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error getting configuration. Reason: " + ex);
        throw;
      }
    }

    /// <summary>
    /// The ports apply at the next start; the dental unit address, the preferred camera client and
    /// the log level at once. The configuration is saved and the management clients are told.
    /// </summary>
    public Management.Configuration SetConfiguration(Management.Configuration configuration)
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Setting configuration: " + configuration);

      try
      {
        ServerConfigurationSection serverConfiguration = Environment.ServerConfiguration;
        IDictionary<Guid, CameraManager> cameraManagers = Environment.CameraEnvironment.CameraManagers;

        // Both ports are copied as given, null included, with no check against the current values.
        serverConfiguration.ManagementService.PortNumber = configuration.ManagementServicePortNumber;
        serverConfiguration.CameraService.PortNumber = configuration.CameraServicePortNumber;

        // A null address keeps the stored one. Only a non-null string that differs from the stored
        // string counts as a change.
        bool ipAddressChanged = configuration.DentalUnitIpAddress != null && configuration.DentalUnitIpAddress != serverConfiguration.DentalUnitIpAddressString;
        if (ipAddressChanged)
        {
          serverConfiguration.DentalUnitIpAddressString = configuration.DentalUnitIpAddress;
        }

        lock (cameraManagers)
        {
          // The client got the preferred client masked (GetConfiguration); the same value back
          // leaves it as it is.
          IdName preferred = configuration.PreferredCameraClient;
          if (preferred != null && preferred != GetConfiguration().PreferredCameraClient)
          {
            // An Id of Guid.Empty clears the preferred client: a null key is written to every
            // configured camera and every running manager. Any other Id is paired with the
            // supplied Name.
            ClientKey preferredClientKey = preferred.Id == Guid.Empty ? null : new ClientKey(preferred.Id, preferred.Name);
            foreach (DeviceConfigurationElement camera in serverConfiguration.Cameras)
            {
              camera.PreferredClientKey = preferredClientKey;
            }
            // Each manager is locked on its own inside the cameraManagers lock, in the same order
            // ActivateBootLoader uses.
            foreach (CameraManager cameraManager in cameraManagers.Values)
            {
              lock (cameraManager)
              {
                cameraManager.PreferredClientKey = preferredClientKey;
              }
            }
          }
        }

        // A null log level leaves the current entry level unchanged.
        if (configuration.LogLevel != null)
        {
          Diagnostics.AppLogManager.Instance.EntryLevel = (Diagnostics.AppLogEntryLevel)configuration.LogLevel.Value;
        }

        // The configuration is saved before the runtime address is applied. If the new address
        // string cannot be parsed, IPAddress.Parse throws after the string has already been saved.
        serverConfiguration.Save();

        if (ipAddressChanged)
        {
          Environment.DentalUnitEnvironment.IpAddress = IPAddress.Parse(serverConfiguration.DentalUnitIpAddressString);
        }

        // The result is read back with GetConfiguration, so it and each client's
        // ConfigurationChanged notification show the values as applied, including running ports.
        Management.Configuration result = GetConfiguration();
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Notify clients of changed configuration");
        Environment.ManagementEnvironment.ClientRegistry.ForEach((client, callback) => callback.ConfigurationChanged(new ConfigurationChangedEventArgs(result)));

        return result;
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error setting configuration. Reason: " + ex);
        throw;
      }
    }

    public void ActivateBootLoader(Guid deviceId)
    {
      AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Activating boot loader for:" + deviceId);

      IDictionary<Guid, CameraManager> cameraManagers = Environment.CameraEnvironment.CameraManagers;

      // The try sits inside the lock, so errors are logged before the lock on the manager
      // dictionary is released.
      lock (cameraManagers)
      {
        try
        {
          if (!cameraManagers.ContainsKey(deviceId))
          {
            // An unknown id is raised as a typed fault carrying an InvalidOperationException. It
            // is then logged and rethrown like any other error.
            throw new FaultException<InvalidOperationException>(new InvalidOperationException("The device " + deviceId + " is unknown to the server."));
          }

          CameraManager cameraManager = cameraManagers[deviceId];
          lock (cameraManager)
          {
            cameraManager.ActivateBootLoader();
          }
        }
        catch (Exception ex)
        {
          AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error activating boot loader for device: " + deviceId + ". " + ex);
          throw;
        }
      }
    }

    public void ConnectCameraSimulator(bool connectToSimulator, ushort port)
    {
      try
      {
        // Nothing changes unless the requested state differs from the current one. For example,
        // with simulation active on port 5000, a call with true and 6000 leaves port 5000 in place
        // and only logs.
        if (connectToSimulator != Environment.DentalUnitEnvironment.IsSimulationActive)
        {
          AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Warning, () => "Switching to simulation: " + connectToSimulator + " on TCP port: " + port);
          // The port is set before the flag, so switching simulation on uses the new port.
          Environment.DentalUnitEnvironment.SimulationPort = port;
          Environment.DentalUnitEnvironment.IsSimulationActive = connectToSimulator;
          // Need to slow down because the BeoCE+ does not seem to disconnect IMMEDIATELY. Could cause camera firmware update
          // not to start or stop depending on if we initiate one right after going online again or not.
          System.Threading.Thread.Sleep(100);

          AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Notify clients of changed runtime configuration");
          // GetConfiguration runs once per management client inside the callback. If it throws,
          // for example with no camera managers, the simulation has already been switched.
          Environment.ManagementEnvironment.ClientRegistry.ForEach((client, callback) => callback.ConfigurationChanged(new ConfigurationChangedEventArgs(GetConfiguration())));
        }
        else
        {
          AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Trace, () => "Simulation already active");
        }
      }
      catch (Exception ex)
      {
        AppLogHelper.Log(Log, this, Diagnostics.AppLogEntryType.Error, () => "Error switching simulation to: " + connectToSimulator + ". Reason: " + ex);
        throw;
      }
    }

    #endregion
  }
}
