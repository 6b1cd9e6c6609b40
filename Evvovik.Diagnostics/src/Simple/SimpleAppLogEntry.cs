namespace Evvovik.Diagnostics.Simple
{
    using System;

    /// <summary>
    /// 	<para>Implements a simple AppLog entry.</para>
    /// </summary>
    internal class SimpleAppLogEntry
    {
        /// <summary>
        /// 	Character that is used to separate the entry fields.
        /// </summary>
        public const char SeparatorChar = ';';

        /// <summary>
        /// 	Date/Time format used by <see cref = "LogDateTime" /> and <see cref = "ToString" />.
        /// </summary>
        public const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss.fff";

        /// <summary>
        /// 	Gets the type for this entry.
        /// </summary>
        /// <value>
        /// 	The type for this entry.
        /// </value>
        public AppLogEntryType EntryType { get; internal set; }

        /// <summary>
        /// 	Gets the date/time when this entry was logged.
        /// </summary>
        /// <value>
        /// 	The date/time when this entry was logged.
        /// </value>
        public DateTime LogDateTime { get; internal set; }

        /// <summary>
        /// 	Gets the message that describes this entry.
        /// </summary>
        /// <value>
        /// 	The message that describes this entry.
        /// </value>
        public string Message { get; internal set; }

        /// <summary>
        /// 	Gets the object that logged this entry.
        /// </summary>
        /// <value>
        /// 	The object that logged this entry.
        /// </value>
        public string Sender { get; internal set; }

        /// <summary>
        /// 	Gets the thread id that logged this entry.
        /// </summary>
        /// <value>
        /// 	The thread id that logged this entry.
        /// </value>
        public int SenderThreadId { get; internal set; }

        public SimpleAppLogEntry()
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the <see cref = "SimpleAppLogEntry" /> class with the specified <paramref
        /// 	 name = "type" /> , <paramref name = "dateTime" />, <paramref name = "senderThreadId" />, <paramref
        /// 	 name = "sender" /> and <paramref name = "message" />.
        /// </summary>
        /// <param name = "type">The type for this entry.</param>
        /// <param name = "dateTime">The date/time when this entry was logged.</param>
        /// <param name = "senderThreadId">The thread id that logged this entry.</param>
        /// <param name = "sender">The object that logged this entry.</param>
        /// <param name = "message">The message that describes this entry.</param>
        public SimpleAppLogEntry(AppLogEntryType type, DateTime dateTime, int senderThreadId, string sender, string message)
        {
            this.EntryType = type;
            this.LogDateTime = dateTime;
            this.SenderThreadId = senderThreadId;
            this.Sender = sender;
            this.Message = message;
        }

        /// <summary>
        /// Example: "05.03.2024 14:07:09.123;Error;0x000A;Evvovik.Foo [obj];text". The thread id is
        /// at least four hex digits, and a message containing ';' adds extra fields.
        /// </summary>
        public override string ToString()
        {
            return this.LogDateTime.ToString(DateTimeFormat) + SeparatorChar
                   + this.EntryType + SeparatorChar
                   + "0x" + this.SenderThreadId.ToString("X4") + SeparatorChar
                   + this.Sender + SeparatorChar
                   + this.Message;
        }
    }
}
