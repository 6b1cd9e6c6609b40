/*
 * Holds the server's configuration section, its dental unit, camera and management environments,
 * and the camera and management service hosts. The shutdown flag is forwarded to the dental unit
 * environment, and a persistent instance ID is kept in the registry settings area through
 * RegistryArea.
 */
namespace Evvovik.SivisionConnect.Server
{
    using System;
    using System.Linq;
    using Configuration;
    using DentalUnit;
    using Camera;
    using Management;
    using Wcf;
    using Microsoft.Win32;
    using System.Reflection;

    /// <summary>
    /// Environment for open center services
    /// </summary>
    internal class SivisionConnectServerEnvironment
    {
        #region Private Fields

        private bool _isShuttingDown;

        #endregion

        #region Public Properties

        public ServerConfigurationSection ServerConfiguration { get; internal set; }

        public virtual DentalUnitEnvironment DentalUnitEnvironment { get; internal set; }

        public virtual CameraEnvironment CameraEnvironment { get; internal set; }

        public virtual ManagementEnvironment ManagementEnvironment { get; internal set; }

        public CameraServiceHost CameraServiceHost { get; internal set; }

        public ManagementServiceHost ManagementServiceHost { get; internal set; }

        public bool IsDentalUnitConnected { get; protected internal set; }
        
        public bool IsShuttingDown
        {
            get { return _isShuttingDown; }
            // The flag is forwarded only when DentalUnitEnvironment is already assigned; one
            // assigned later does not receive it.
            protected internal set
            {
                _isShuttingDown = value;
                if (DentalUnitEnvironment != null)
                    DentalUnitEnvironment.IsShuttingDown = value;
            }
        }

        public Guid InstanceId
        {
            get
            {
                // Read on every call from the read area; when it is missing or not a GUID, a new
                // one is generated and stored in the write area, so the first call creates the ID
                // and later calls return it once the read area finds it.
                var valueCandidate = Shared.RegistryArea.GetValue(null, "instanceId");
                Guid result;
                if (valueCandidate != null && Guid.TryParse(valueCandidate.ToString(), out result))
                    return result;

                result = Guid.NewGuid();
                Shared.RegistryArea.SetValue(null, "instanceId", result.ToString(), RegistryValueKind.String);
                return result;
            }
        }

        #endregion

        public Assembly[] GetActivatedAssemblies()
        {
            // Matches on the full name prefix "Evvovik" among the assemblies loaded in this
            // AppDomain at the time of the call.
            var result = AppDomain.CurrentDomain.GetAssemblies().Where(
                assembly => assembly.FullName.StartsWith("Evvovik"));
            return result.ToArray();
        }
    }
}
