namespace Evvovik.DentalUnitControl.Camera
{
    using Protocol;
    using Protocol.Serialization;
    using System;

    public class CameraRegistration
    {
        public CameraRegistration(bool? configuredInActiveDeviceHolder)
        {
            this.ConfiguredInActiveDeviceHolder = configuredInActiveDeviceHolder;
        }

        /// <summary>
        /// Yields null unless the response carries an Error with CommandResult NoError and a Data
        /// element; only then does DeviceHolderType decide true or false.
        /// </summary>
        internal CameraRegistration(CameraRegistrationResponse cameraRegistrationResponse)
        {
            bool? nullable;
            if (cameraRegistrationResponse == null)
            {
                throw new ArgumentNullException("cameraRegistrationResponse");
            }
            if (((cameraRegistrationResponse.Error != null) && (cameraRegistrationResponse.Error.CommandResult == DUCPVideoControlResponseErrorCommandResult.NoError)) && (cameraRegistrationResponse.Data != null))
            {
                // Any holder type other than Active maps to false, not null.
                nullable = new bool?(cameraRegistrationResponse.Data.DeviceHolderType == DUCPVideoControlResponseCameraRegisteredDeviceHolderType.Active);
            }
            else
            {
                nullable = null;
            }
            this.ConfiguredInActiveDeviceHolder = nullable;
        }

        public override string ToString()
        {
            // A null value concatenates as an empty string, giving
            // "ConfiguredInActiveDeviceHolder=".
            return ("ConfiguredInActiveDeviceHolder=" + this.ConfiguredInActiveDeviceHolder);
        }

        public bool? ConfiguredInActiveDeviceHolder { get; private set; }
    }
}
