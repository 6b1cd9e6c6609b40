/*
 * Converts protocol frames to and from XML. Send wraps a payload in a DUCP frame with a
 * video-control layer, serializes it into a memory stream and hands it to the base sender, but
 * only while the TCP client is connected. Otherwise the payload is silently dropped. GetDucp
 * deserializes a stream and returns null for empty or unparseable input. The SendMessage override
 * uses GetDucp as a gate, so streams that don't parse as a DUCP frame are not sent.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net.Sockets;
using System.Xml.Serialization;
using Evvovik.DentalUnitControl.Camera.Protocol.Serialization;
using Evvovik.Diagnostics;
using Evvovik.Net.TcpIp;

namespace Evvovik.DentalUnitControl.Camera.Protocol
{
  internal abstract class VideoControlProtocolEndpoint : ProtocolEndpoint
  {
    internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// One serializer instance is used for both sending and parsing.
    /// </summary>
    private readonly XmlSerializer m_DucpVideoControlProtocolFrameSerializer = new XmlSerializer(typeof(DUCP));


    public override void SendMessage(MemoryStream messageStream)
    {
      if (GetDucp(messageStream) == null)
        return;

      // Forward message configuration to underlying TCP/IP sender
      base.SendMessage(messageStream);
    }

    protected void Send(object data)
    {
      // A null payload or a missing or unconnected client means nothing is sent, and no error is
      // reported.
      if (data == null) return;

      // Check wheter TCP/IP client is mounted
      // Check protocol condition

      if (m_TcpIpEndpoint != null && m_TcpIpEndpoint.ConnectionState == EndpointConnectionState.Connected)
      {
        // Create message buffer
        MemoryStream messageStream = new MemoryStream();

        // Create ducp frame
        DUCP ducpFrame = new DUCP();

        // Select ducp content type
        ducpFrame.Item = new DUCPVideoControl();
        // Layout: DUCP, then the video-control layer, then the payload.
        ducpFrame.Item.Item = data;

        // Serialize package
        m_DucpVideoControlProtocolFrameSerializer.Serialize(messageStream, ducpFrame);

        // Send buffered message
        base.SendMessage(messageStream);

        // Release buffer
        messageStream.Close();
      }
    }

    protected DUCP GetDucp(MemoryStream messageStream)
    {
      // An empty stream returns null without calling the serializer.
      if (messageStream == null || messageStream.Length == 0)
        return null;

      try
      {
        // Rewinding both before and after lets the caller read the same stream again from the
        // start.
        messageStream.Position = 0;
        DUCP ducpFrame = (DUCP) m_DucpVideoControlProtocolFrameSerializer.Deserialize(messageStream);
        messageStream.Position = 0;

        return ducpFrame;
      }
      catch (Exception ex)
      {
        // Any exception maps to null after logging, so callers only check for null.
        VideoControlProtocolEndpoint.Log.WriteEntry(this, AppLogEntryType.Error, @"XML-Deserialize: " + ex.ToString());
        return null;
      }
    }
  }
}
