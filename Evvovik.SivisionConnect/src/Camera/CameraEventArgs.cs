namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.Globalization;
  using System.Runtime.Serialization;

  /// <summary>
  /// To be used with the MountStateChanged callbacks of the camera and management services.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  public class MountStateChangedEventArgs : EventArgs
  {
    public MountStateChangedEventArgs(Guid clientId, Guid deviceId, MountState mountState)
    {
      this.ClientId = clientId;
      this.DeviceId = deviceId;
      this.MountState = mountState;
    }

    [DataMember]
    public Guid ClientId { get; private set; }

    [DataMember]
    public Guid DeviceId { get; private set; }

    [DataMember]
    public MountState MountState { get; private set; }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "ClientId={0}, DeviceId={1}, MountState={2}", this.ClientId, this.DeviceId, this.MountState);
    }
  }

  /// <summary>
  /// To be used with the <see cref="ISivisionConnectCameraServiceCallback.OperationStateChanged"/> callback.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  public class OperationStateChangedEventArgs : EventArgs
  {
    public OperationStateChangedEventArgs(Guid deviceId, OperationState operationState)
    {
      this.DeviceId = deviceId;
      this.OperationState = operationState;
    }

    [DataMember]
    public Guid DeviceId { get; private set; }

    [DataMember]
    public OperationState OperationState { get; private set; }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "DeviceId={0}, OperationState=({1})", this.DeviceId, this.OperationState);
    }
  }

  /// <summary>
  /// Commands of the foot controller (and of the unit's panel, which is sent as <see cref="SimulateButtonPress"/>).
  /// </summary>
  public enum FootControllerCommand
  {
    Unknown = 0,
    Increment = 1,
    Decrement = 2,
    Shutdown = 3,
    SimulateButtonPress = 255,
  }

  /// <summary>
  /// To be used with the <see cref="ISivisionConnectCameraServiceCallback.FootControllerPressed"/> callback.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  public class FootControllerPressedEventArgs : EventArgs
  {
    public FootControllerPressedEventArgs(FootControllerCommand command)
    {
      this.Command = command;
    }

    [DataMember]
    public FootControllerCommand Command { get; private set; }

    public override string ToString()
    {
      return "Command=" + this.Command;
    }
  }
}
