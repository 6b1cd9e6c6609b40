using System;
using System.IO;
using System.Reflection;
using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;

namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    /// <summary>
    /// Base of the protocol client and server: holds the TCP connection and its MessageEndpoint,
    /// and sends whole messages through it.
    /// </summary>
    internal abstract class ProtocolEndpoint
    {
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected ITcpIpClient m_TcpIpEndpoint;
        protected MessageEndpoint m_MessageEndpoint;

        /// <summary>
        /// Set by the client and the server; SendMessage sends synchronously all the same, through
        /// SendData, which replaces ITcpIpClient's obsolete SendDataAsync.
        /// </summary>
        public Boolean SendAsync { get; set; }

        protected virtual void HandleChangedConnectionState(Object sender, ConnectionStateChangedEventArgs e)
        {
            Log.WriteEntry(this, AppLogEntryType.Debug, "Connection state: " + e.ConnectionState);
        }

        protected virtual void ProcessMessage(Object sender, MessageReceivedEventArgs e)
        {
            Log.WriteEntry(this, AppLogEntryType.Test, "Received: " + e.MessageString);
        }

        /// <summary>
        /// Sends the stream content as one message; throws when there is no connection yet.
        /// </summary>
        public virtual void SendMessage(MemoryStream messageStream)
        {
            var messageEndpoint = m_MessageEndpoint;
            if (messageEndpoint == null)
                throw new InvalidOperationException("No connection.");
            messageEndpoint.SendMessage(messageStream);
        }
    }
}
