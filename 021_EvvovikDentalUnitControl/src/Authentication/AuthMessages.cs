namespace Evvovik.DentalUnitControl.Authentication
{
    using System;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Client to server: asks to log in as User.
    /// </summary>
    [XmlRoot("Authenticate"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct AuthenticateMessage
    {
        [XmlAttribute("user")]
        public string User;
    }

    /// <summary>
    /// Server to client: the salt of the user's password hash and the challenge to answer.
    /// </summary>
    [XmlRoot("Challenge"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ChallengeMessage
    {
        [XmlAttribute("id")]
        public byte Id;

        [XmlElement("Salt")]
        public byte[] Salt;

        [XmlElement("Challenge")]
        public byte[] Challenge;
    }

    /// <summary>
    /// Client to server: the hash of the salted password hash followed by the challenge.
    /// </summary>
    [XmlRoot("Response"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ResponseMessage
    {
        [XmlAttribute("id")]
        public byte Id;

        [XmlElement("Response")]
        public byte[] Response;
    }

    /// <summary>
    /// Server to client: the outcome of the login with the challenge's id.
    /// </summary>
    [XmlRoot("Status"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct StatusMessage
    {
        [XmlAttribute("id")]
        public byte Id;

        [XmlAttribute("status"), MarshalAs(UnmanagedType.U1)]
        public StatusCode Status;
    }
}
