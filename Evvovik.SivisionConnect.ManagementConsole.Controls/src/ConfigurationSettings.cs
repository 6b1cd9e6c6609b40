/*
 * Holds the editable server settings: two service port numbers and the dental unit's IP address.
 * Each setter raises PropertyChanged only when it receives a different value. The port setters
 * check the range 49152 to 65535 and refuse a port already held by the other service. They throw
 * before the field is assigned, so a failed set leaves the old value in place.
 */
namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.ComponentModel;
    using System.Configuration;

    internal class ConfigurationSettings : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Backing field of DentalUnitIpAddress; it starts null, because the DefaultValue attribute
        /// on the property does not assign it.
        /// </summary>
        string _DentalUnitIpAddress;
        #endregion

        #region Management
        /// <summary>
        /// DefaultValue only tells a property grid which value counts as the default; the backing
        /// field below still starts null.
        /// </summary>
        [System.ComponentModel.DefaultValue(53248)]
        [Category("Management")]
        [Description("The port number under which SIVISION connect offers it's management services. A change to this property requires a server restart to become effective. Note that all clients whose configuration does not match will not be able to use the service.")]
        public int? ManagementServicePortNumber
        {
            get { return _ManagementServicePortNumber; }
            set
            {
                if (value != _ManagementServicePortNumber)
                {
                    if (value.HasValue)
                        new IntegerValidator(49152, 65535).Validate(value);
                    // Example: with the camera service on 53249, setting 53249 here throws, and
                    // the management port keeps its old value.
                    if (value == CameraServicePortNumber)
                        throw new ArgumentException("Port number already assigned to camera service");
                    _ManagementServicePortNumber = value;
                    OnPropertyChanged("ManagementServicePortNumber");
                }
            }
        }
        private int? _ManagementServicePortNumber = null;
        #endregion

        #region Camera related
        [System.ComponentModel.DefaultValue(53249)]
        [Category("Camera")]
        [Description("The port number that under which SIVISION connect offers camera services. A change to this property requires a server restart to become effective. Note that all clients whose configuration does not match will not be able to use the service.")]
        public int? CameraServicePortNumber
        {
            get { return _CameraServicePortNumber; }
            set
            {
                if (value != _CameraServicePortNumber)
                {
                    if (value.HasValue)
                        new IntegerValidator(49152, 65535).Validate(value);
                    // Mirrors the clash check in ManagementServicePortNumber, seen from the camera
                    // side.
                    if (value == ManagementServicePortNumber)
                        throw new ArgumentException("Port number already assigned to management service");
                    _CameraServicePortNumber = value;
                    OnPropertyChanged("CameraServicePortNumber");
                }
            }
        }
        private int? _CameraServicePortNumber = null;
        #endregion

        #region Properties
        [Category("Dental Unit")]
        [Description("The IP address of the dental unit. A change to this property is immediately reflected by the server.")]
        [System.ComponentModel.DefaultValue("192.168.50.50")]
        public string DentalUnitIpAddress
        {
            get { return _DentalUnitIpAddress; }
            set
            {
                // There is no format check here: any string, null included, is stored and
                // announced.
                if (value != _DentalUnitIpAddress)
                {
                    _DentalUnitIpAddress = value;
                    OnPropertyChanged(@"DentalUnitIpAddress");
                }
            }
        }
        #endregion

        #region INofityPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual so a derived class can hook every change; the null check skips raising the event
        /// when nobody has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
