namespace Evvovik.SivisionConnect.Camera
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// A client's mount state of a device, as the camera service reports it.
  /// </summary>
  public enum MountState
  {
    /// <summary>
    /// The client did not declare interest in the device (the same value as <see cref="Unmounted"/>).
    /// </summary>
    NotMounted = 0,

    /// <summary>
    /// The client holds control over the device.
    /// </summary>
    Mounted = 1,

    /// <summary>
    /// The client is queued behind the current holder (the same value as <see cref="Mounting"/>).
    /// </summary>
    Awaiter = 2,

    /// <summary>
    /// The client is giving up control over the device.
    /// </summary>
    Unmounting = 3,

    /// <summary>
    /// The name that clients act on for <see cref="NotMounted"/>.
    /// </summary>
    Unmounted = NotMounted,

    /// <summary>
    /// The name that clients act on for <see cref="Awaiter"/>.
    /// </summary>
    Mounting = Awaiter,
  }

  /// <summary>
  /// Reasons why a mount or device operation failed.
  /// </summary>
  public enum MountFaultCode
  {
    Unknown = 0,
    UnknownDevice = 1,
    AlreadyMounted = 2,
    AlreadyUnmounted = 3,
    NotMounted = 4,
  }

  /// <summary>
  /// Fault detail of a failed mount or device operation.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example/camera")]
  public class MountFault
  {
    public MountFault(MountFaultCode code)
    {
      this.Code = code;
    }

    [DataMember]
    public MountFaultCode Code { get; private set; }

    public override string ToString()
    {
      return "Code=" + this.Code;
    }
  }
}
