using System;

namespace Evvovik.Net.TcpIp
{
    [Flags]
    public enum AutoReconnect
    {
        /// <summary>
        /// Zero, so Off is the absence of both flags; test with HasFlag or a mask, not with
        /// equality to a single flag.
        /// </summary>
        Off = (1 << 0) * 0,
        OnInterrupt = (1 << 0) * 1,
        OnCloseByRemoteStation = (1 << 1) * 1,
        On = OnInterrupt | OnCloseByRemoteStation,
        // a failed connect attempt counts as an interrupt, so Always (= On) keeps retrying until connected...
        Always = On,
    }

	#region EndpointConnectionState
		
	/// <summary>
	/// Numeric values are explicit; keep them stable if they are persisted or compared as integers.
	/// </summary>
	public enum EndpointConnectionState
	{
        // start listening...
		Listening							= 0,
        // start listening failed, either for listening or as a try to connect to the listener...
		ListenFailed						= 1,

        // start connecting...
        Connect								= 2,
        // start connecting failed...
		ConnectFailed						= 3,
        // could not connect to host, either the host can not be resolved or there is no active host...
		ConnectFailedToHost					= 4,
        // could not connect to service port, the station said no with a TCP reset...
		ConnectFailedToService				= 5,
        // trying to connect...
		ConnectRetry						= 6,
        // could not connect due to a timeout...
		ConnectTimeout						= 7,

        // connected...
		Connected							= 8,

        // closing the connection...
        Disconnect							= 9,

        // disconnected...
        NotConnected						= 10,

        // potentially intermediate states indiciating that the connection details should be saved, in order to attempt a reconnect...

        // station was interrupted (e.g. network issue), Connected was lost, TCP/IP port not cut, but no communication possible...
        Interrupted							= 11,
        // the station cleanly disconnected from the host application, ready to reconnect again...
        ClosedByRemoteStation				= 12,

        // names used by callers for the states above...
        Initial								= NotConnected,
        Closed								= NotConnected,
        Disconnected						= NotConnected,
        Disconnecting						= Disconnect,
        Open								= Connected,
        ConnectedServer						= Connected,
        DetachedServer						= ClosedByRemoteStation,
	}
		
	#endregion

	#region DucpServicePort
		
	/// <summary>
	/// Values are TCP port numbers; TcpIpServer casts them to Int32 and listens on IPAddress.Any.
	/// </summary>
	public enum DucpServicePort
	{
		NSA_Firmware = 49152,			// COI-Server (here: Bootloader) / 0xC000 Normal Station
		NSA_ServiceSupport = 49408,		// / 0xC100
		NSA_DataTransfer = 49409,		// / 0xC101
		NSA_SystemControl = 49410,		// / 0xC102
		VideoControl = NSA_SystemControl,	// DUCP video control is served on the system control port
		NSA_CanoIP = 49411,				// / 0xC103
		CanoIP = NSA_CanoIP,
		CanIp = NSA_CanoIP,
		VOICE = 49413,					// / 0xC105
		NAK_FtpControl = 49664,			// / 0xC200 Network Access Controller
		NAK_FtpData = 49665,			// / 0xC201
		NAK_SiucomPlus = 49666,			// / 0xC202
		NHK_FtpControl = 49792,			// / 0xC280 Network Hunt Controller
		NHK_FtpData = 49793,			// / 0xC281
		NHK_SiucomPlus = 49794,			// / 0xC282
	}
		
	#endregion

}
