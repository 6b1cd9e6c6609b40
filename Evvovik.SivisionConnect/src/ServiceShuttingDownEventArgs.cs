namespace Evvovik.SivisionConnect
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// To be used with the <see cref="ISivisionConnectServiceBaseCallback.ServiceShuttingDown"/> callback.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example")]
  public class ServiceShuttingDownEventArgs : EventArgs
  {
    public ServiceShuttingDownEventArgs(string reason)
    {
      this.Reason = reason;
    }

    /// <summary>
    /// Gets why the service shuts down.
    /// </summary>
    [DataMember]
    public string Reason { get; private set; }

    public override string ToString()
    {
      return "Reason=" + this.Reason;
    }
  }
}
