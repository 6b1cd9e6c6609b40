/*
 * Holds the client example's editable settings (client key, device key, port number and nested
 * client settings) and stores them as XML in a per-user application data folder. Each setter
 * returns early on an equal value and otherwise raises PropertyChanged, so bound editors refresh
 * only on real changes. Load gives a default instance whenever the file cannot be read, while Save
 * creates the folder and overwrites the file. CopyTo and Clone give the copy new IdName key
 * objects and take nested settings from their own Clone.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Factory;
using Evvovik.SivisionConnect.Configuration;
using Evvovik.SivisionConnect.SDK.ClientExample;

namespace Evvovik.SivisionConnect.ClientExample
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ClientConfiguration : INotifyPropertyChanged, ICloneable
    {
        private IdName _ClientKey = IdName.Parse("(E40E3743-D444-4dd3-9EBC-BABD5D2CF5C8, SIVISION connect Client Example)");
        private ClientConfigurationSettings _ClientConfigurationSettings = new ClientConfigurationSettings();
        private IdName _DeviceKey = IdName.Parse("(E3E96D5F-BD61-4636-9940-77AA5E7C58CD, SDK SimuCam)");

        [System.Runtime.Serialization.DataMember]
        [Category("Client Settings")]
        [System.ComponentModel.DefaultValue(typeof(IdName), "(E40E3743-D444-4dd3-9EBC-BABD5D2CF5C8, SIVISION connect Client Example)")]
        public IdName ClientKey
        {
            get { return _ClientKey; }
            set
            {
                if (value == _ClientKey)
                    return;
                _ClientKey = value;
                OnPropertyChanged("ClientKey");
            }
        }

        [System.Runtime.Serialization.DataMember]
        [Category("Client Settings")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ClientConfigurationSettings ClientConfigurationSettings
        {
            get { return _ClientConfigurationSettings; }
            set
            {
                if (value == _ClientConfigurationSettings)
                    return;
                _ClientConfigurationSettings = value;
                OnPropertyChanged("ClientConfigurationSettings");
            }
        }

        /// <summary>
        /// Returns true only when the nested settings exist and at least one of the three flags
        /// differs from ClientConfigurationSettings.Default. The property grid and XmlSerializer
        /// both look for this ShouldSerialize pattern. If all three flags match the defaults, the
        /// element is left out of the XML, and Load keeps the field initializer's instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeClientConfigurationSettings()
        {
            return ClientConfigurationSettings != null
                && (ClientConfigurationSettings.ActivateOnPickup != ClientConfigurationSettings.Default.ActivateOnPickup
                    || ClientConfigurationSettings.DeactivateOnPutDown != ClientConfigurationSettings.Default.DeactivateOnPutDown
                    || ClientConfigurationSettings.IsQuickshotClient != ClientConfigurationSettings.Default.IsQuickshotClient);
        }
        /// <summary>
        /// The property grid's Reset command finds this method by name. The assignment goes through
        /// the setter, so PropertyChanged still fires.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetClientConfigurationSettings()
        {
            this.ClientConfigurationSettings = ClientConfigurationSettings.Default;
        }

        [Category("Camera")]
        [DefaultValue(typeof(IdName), "(E3E96D5F-BD61-4636-9940-77AA5E7C58CD, SDK SimuCam)")]
        [System.Runtime.Serialization.DataMember]
        [TypeConverter(typeof(DeviceKeyConverter))]
        public IdName DeviceKey
        {
            get { return _DeviceKey; }
            set
            {
                if (value == _DeviceKey)
                    return;
                _DeviceKey = value;
                OnPropertyChanged("DeviceKey");
            }
        }


        /// <summary>
        /// Null means no port has been chosen, which matches the DefaultValue(null) on the
        /// property.
        /// </summary>
        private int? _SivisionConnectPortNumber;
        
        [DefaultValue(null)]
        [System.Runtime.Serialization.DataMember]
        [Category("Connectivity")]
        [NullableIntegerValidatorAttribute(MinValue = 49152, MaxValue = 65535)]
        public int?SivisionConnectPortNumber
        {
            get { return _SivisionConnectPortNumber; }
            set
            {
                // The range check runs before the equality check. For example, 49151 throws even
                // when nothing would change, 49152 and 65535 are accepted, and null is always
                // accepted. The validator attribute repeats these bounds for editors.
                if (value.HasValue && (value < 49152 || value > 65535))
                    throw new System.ArgumentOutOfRangeException ("value", "value must be in the range [49152, 65535]");
                if (value == _SivisionConnectPortNumber)
                    return;
                _SivisionConnectPortNumber = value;
                OnPropertyChanged("SivisionConnectPortNumber");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event with the property's name so bindings can tell which value changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs (propertyName));
        }


        /// <summary>
        /// This is computed once, when the type is initialized, so the file location stays fixed
        /// for the whole process. The field name hides System.IO.Path, which is why the class is
        /// written out in full throughout this class.
        /// </summary>
        static readonly string Path = System.IO.Path.Combine (ClientConfiguration.GetApplicationDataPath(), "Configuration.xml");

        public static string GetApplicationDataPath()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            // GetEntryAssembly returns null when there is no managed entry point, and in that case
            // the attribute lookup is skipped. Only the first company attribute is used, and a
            // missing or empty value falls back to the built-in name.
            AssemblyCompanyAttribute companyAttribute = entryAssembly == null ? null : entryAssembly.GetCustomAttributes(inherit: true)
                .Where(item => item is AssemblyCompanyAttribute)
                .Select(item => (AssemblyCompanyAttribute)item)
                .FirstOrDefault();
            string company = companyAttribute != null && !String.IsNullOrEmpty(companyAttribute.Company)
                ? companyAttribute.Company
                : "Evvovik Dental Systems";

            AssemblyProductAttribute productAttribute = entryAssembly == null ? null : entryAssembly.GetCustomAttributes(inherit: true)
                .Where(item => item is AssemblyProductAttribute)
                .Select(item => (AssemblyProductAttribute)item)
                .FirstOrDefault();
            string product = productAttribute != null && !String.IsNullOrEmpty(productAttribute.Product)
                ? productAttribute.Product
                : "SIVISION connect Client Example";


            // With both fallbacks the path becomes LocalApplicationData\Evvovik Dental
            // Systems\SIVISION connect Client Example.
            return System.IO.Path.Combine (System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), company, product);
        }

        public static ClientConfiguration Load()
        {
            // Starting from a default instance means that any failure below still returns usable
            // settings.
            ClientConfiguration config = new ClientConfiguration();

            // A missing file, denied access or malformed XML is swallowed here, and the caller
            // gets the defaults.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ClientConfiguration));

                using (FileStream stream = File.OpenRead(Path))
                using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    config = serializer.Deserialize(reader) as ClientConfiguration;
                }
            }
            catch
            {
                //nop
            }
            
            return config;
        }


        public void Save()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ClientConfiguration));

            // File.Create fails if the folder does not exist, so the folder is created first.
            // Unlike Load, exceptions here reach the caller.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName (Path));

            // File.Create truncates an existing file, so this write replaces the previous settings
            // completely.
            using (FileStream stream = File.Create(Path))
            {
                serializer.Serialize(stream, this);
            }
        }
        
        public void CopyTo(ClientConfiguration other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Every assignment goes through the target's setters, so the target raises
            // PropertyChanged for each value that changes.
            other.SivisionConnectPortNumber = this.SivisionConnectPortNumber;
            // New IdName objects are used so the two configurations do not share key instances.
            other.ClientKey = new IdName () { Id = this.ClientKey.Id, Name = this.ClientKey.Name };
            other.DeviceKey = new IdName () { Id = this.DeviceKey.Id, Name = this.DeviceKey.Name };
            other.ClientConfigurationSettings = this.ClientConfigurationSettings.Clone() as ClientConfigurationSettings;
        }

        public object Clone()
        {
            // The fresh instance starts with defaults, and CopyTo then overwrites all four
            // properties.
            ClientConfiguration clone = new ClientConfiguration();
            CopyTo(clone);
            return clone;
        }
    }
}
