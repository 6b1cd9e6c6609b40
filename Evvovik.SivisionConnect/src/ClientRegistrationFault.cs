namespace Evvovik.SivisionConnect
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// Reasons why <see cref="ISivisionConnectServiceBase.Register"/> or <see cref="ISivisionConnectServiceBase.Unregister"/> failed.
  /// </summary>
  public enum ClientRegistrationFaultCode
  {
    Unkown = 0,

    /// <summary>
    /// A client with this key is registered already. The server sends ClientAlreadyRegistered, the
    /// client reads NotUnique: both names stand for the same value.
    /// </summary>
    NotUnique = 1,
    ClientAlreadyRegistered = NotUnique,

    ServerIsShuttingDown = 2,
    ClientKeyUnkown = 3,
  }

  /// <summary>
  /// Fault detail of a failed client registration.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://sivisionconnect.example")]
  public class ClientRegistrationFault
  {
    public ClientRegistrationFault(ClientRegistrationFaultCode code)
    {
      this.Code = code;
    }

    [DataMember]
    public ClientRegistrationFaultCode Code { get; private set; }

    public override string ToString()
    {
      return "Code=" + this.Code;
    }
  }
}
