/*
 * Holds one log record and renders it as a single semicolon-separated text line of timestamp,
 * entry type, hex sender thread id, sender and message.
 */
using System;

namespace Evvovik.Diagnostics
{
    internal class AppLogEntry
	{
		#region CONST...
		public const char SeparatorChar = ';';
		#endregion
        
		#region PUBLIC DATA...
		public AppLogEntryType	EntryType;
		public int				SenderThreadId;
		public string			Sender;
		public string			Message;
		public DateTime			LogDateTime;
		#endregion
        
		#region CONSTRUCTORS/DESTRUCTORS...
		public AppLogEntry()
		{
		}
        
		public AppLogEntry( AppLogEntryType type, DateTime dateTime, int senderThreadId, string sender, string message )
		{
			EntryType = type;
			LogDateTime = dateTime;
			SenderThreadId = senderThreadId;
			Sender = sender;
			Message = message;
		}
		#endregion
        
		#region OVERRIDES...
		public override string ToString()
		{
			// Fields appear in this fixed order with a millisecond timestamp; the thread id is
			// zero-padded to at least four hex digits, so id 26 gives 0x001A.
			return
				LogDateTime.ToString("dd.MM.yyyy HH:mm:ss.fff") + SeparatorChar + 
				EntryType + SeparatorChar + "0x" + SenderThreadId.ToString("X4") + SeparatorChar +
				Sender + SeparatorChar + Message;
		}
		#endregion
	}
}
