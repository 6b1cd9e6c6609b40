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
    [OperationContract(ReplyAction = Actions.RegisterReply)]
    [FaultContract(typeof(ClientRegistrationFault), Action = Actions.RegisterReply)]
    void Register(ClientKey clientKey);

    /// <summary>
    /// Unregisters the calling client.
    /// </summary>
    [OperationContract(ReplyAction = Actions.UnregisterReply)]
    [FaultContract(typeof(ClientRegistrationFault), Action = Actions.UnregisterReply)]
    void Unregister();
  }

  /// <summary>
  /// Reply actions of the contracts. A fault is sent with the reply action of its operation: Mono's duplex
  /// client channel hands a message to the waiting call only when its action is one of the operation
  /// messages', and throws any other fault away.
  /// </summary>
  internal static class Actions
  {
    public const string RegisterReply = "http://sivisionconnect.example/ISivisionConnectServiceBase/RegisterResponse";
    public const string UnregisterReply = "http://sivisionconnect.example/ISivisionConnectServiceBase/UnregisterResponse";
    public const string Camera = "http://sivisionconnect.example/camera/ISivisionConnectCameraService/";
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
