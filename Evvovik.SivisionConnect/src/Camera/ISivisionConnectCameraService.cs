namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.ServiceModel;

  /// <summary>
  /// SivisionConnect camera service: a registered client lists the devices, mounts (asks for control of)
  /// a device, and activates or deactivates it while it holds the mount.
  /// </summary>
  [ServiceContract(Namespace = "http://sivisionconnect.example/camera", SessionMode = SessionMode.Required, CallbackContract = typeof(ISivisionConnectCameraServiceCallback))]
  public interface ISivisionConnectCameraService : ISivisionConnectServiceBase
  {
    /// <summary>
    /// Gets the keys of all devices known to the server.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false)]
    DeviceKey[] GetDeviceCollection();

    /// <summary>
    /// Declares the client's interest in control over the device; the client is queued behind the current holder.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "MountDeviceResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "MountDeviceResponse")]
    MountState MountDevice(Guid deviceId);

    /// <summary>
    /// Withdraws the client's interest in control over the device.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "UnmountDeviceResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "UnmountDeviceResponse")]
    MountState UnmountDevice(Guid deviceId);

    /// <summary>
    /// Gets the client's mount state for the device.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "GetMountStateResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "GetMountStateResponse")]
    MountState GetMountState(Guid deviceId);

    /// <summary>
    /// Activates the mounted device.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "ActivateDeviceResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "ActivateDeviceResponse")]
    OperationState ActivateDevice(Guid deviceId);

    /// <summary>
    /// Deactivates the mounted device.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "DeactivateDeviceResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "DeactivateDeviceResponse")]
    OperationState DeactivateDevice(Guid deviceId);

    /// <summary>
    /// Gets the operation state of the mounted device.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false, ReplyAction = Actions.Camera + "GetDeviceOperationStateResponse")]
    [FaultContract(typeof(MountFault), Action = Actions.Camera + "GetDeviceOperationStateResponse")]
    OperationState GetDeviceOperationState(Guid deviceId);

    /// <summary>
    /// Sets the client side configuration settings of the calling client.
    /// </summary>
    [OperationContract(IsInitiating = false, IsTerminating = false)]
    void SetClientConfigurationSettings(ClientConfigurationSettings settings);
  }

  /// <summary>
  /// Implement this interface and add a reference to <see cref="ISivisionConnectCameraService"/> in order to receive server callbacks.
  /// </summary>
  [ServiceContract(Namespace = "http://sivisionconnect.example/camera")]
  public interface ISivisionConnectCameraServiceCallback : ISivisionConnectServiceBaseCallback
  {
    /// <summary>
    /// Indicates that devices were added or removed.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void DeviceCollectionChanged(EventArgs e);

    /// <summary>
    /// Indicates that the client's mount state of a device has changed.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void MountStateChanged(MountStateChangedEventArgs e);

    /// <summary>
    /// Indicates that a device was picked up, put down, activated or deactivated.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void OperationStateChanged(OperationStateChangedEventArgs e);

    /// <summary>
    /// Indicates that the foot controller was used.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void FootControllerPressed(FootControllerPressedEventArgs e);
  }

  /// <summary>
  /// Client side handler of <see cref="ISivisionConnectCameraServiceCallback"/> as events.
  /// </summary>
  public interface ISivisionConnectCameraServiceCallbackHandler : ISivisionConnectServiceBaseCallbackHandler
  {
    /// <seealso cref="ISivisionConnectCameraServiceCallback.DeviceCollectionChanged"/>
    event EventHandler<EventArgs> DeviceCollectionChanged;
    /// <seealso cref="ISivisionConnectCameraServiceCallback.MountStateChanged"/>
    event EventHandler<MountStateChangedEventArgs> MountStateChanged;
    /// <seealso cref="ISivisionConnectCameraServiceCallback.OperationStateChanged"/>
    event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;
    /// <seealso cref="ISivisionConnectCameraServiceCallback.FootControllerPressed"/>
    event EventHandler<FootControllerPressedEventArgs> FootControllerPressed;
  }
}
