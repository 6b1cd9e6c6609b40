namespace Evvovik.SivisionConnect
{
  using System;
  using System.ServiceModel;

  /// <summary>
  /// Base of the SivisionConnect service contracts: a client session starts with <see cref="Register"/>
  /// and ends with <see cref="Unregister"/>. The derived contracts (camera, management) inherit both.
  /// </summary>
  [ServiceContract(Namespace = "http://sivisionconnect.example", SessionMode = SessionMode.Required, CallbackContract = typeof(ISivisionConnectServiceBaseCallback))]
  public interface ISivisionConnectServiceBase
  {
    /// <summary>
    /// Registers the calling client under its key.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(ClientRegistrationFault))]
    void Register(ClientKey clientKey);

    /// <summary>
    /// Unregisters the calling client.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(ClientRegistrationFault))]
    void Unregister();
  }

  /// <summary>
  /// Callbacks that every SivisionConnect service sends to its clients.
  /// </summary>
  [ServiceContract(Namespace = "http://sivisionconnect.example")]
  public interface ISivisionConnectServiceBaseCallback
  {
    /// <summary>
    /// Indicates that the service is shutting down.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void ServiceShuttingDown(ServiceShuttingDownEventArgs e);
  }

  /// <summary>
  /// Client side handler of <see cref="ISivisionConnectServiceBaseCallback"/> as events.
  /// </summary>
  public interface ISivisionConnectServiceBaseCallbackHandler
  {
    /// <seealso cref="ISivisionConnectServiceBaseCallback.ServiceShuttingDown"/>
    event EventHandler<ServiceShuttingDownEventArgs> ServiceShuttingDown;
  }
}
