using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Evvovik.Pipes
{
    /// <summary>
    /// Receives messages on a named pipe, one client after the other, on a background thread that
    /// the constructor starts; MessageReceived is raised on that thread for each message. A message
    /// is a 4-byte little-endian length and that many bytes.
    /// </summary>
    public class NamedPipeStreamServer
    {
        private readonly string _pipeName;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public NamedPipeStreamServer(string pipeName)
        {
            _pipeName = pipeName;
            var first = CreatePipe();
            new Thread(() => Run(first)) { IsBackground = true, Name = "NamedPipeStreamServer " + pipeName }.Start();
        }

        private NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                                             PipeTransmissionMode.Byte, PipeOptions.None);
        }

        private void Run(NamedPipeServerStream pipe)
        {
            while (true)
            {
                NamedPipeServerStream next = null;
                try
                {
                    using (pipe)
                    {
                        pipe.WaitForConnection();
                        // The next instance waits before this one closes, so the pipe stays open
                        // for the next client and none connects to a closing instance.
                        next = CreatePipe();
                        byte[] message;
                        while ((message = ReadMessage(pipe)) != null)
                        {
                            OnMessageReceived(message);
                        }
                    }
                }
                catch (IOException ex)
                {
                    Trace.WriteLine("NamedPipeStreamServer " + _pipeName + ": " + ex.Message);
                }
                pipe = next ?? CreatePipe();
            }
        }

        private void OnMessageReceived(byte[] message)
        {
            var handler = MessageReceived;
            if (handler == null)
            {
                return;
            }
            // A handler's fault ends that message only; the server goes on with the next one.
            try
            {
                handler(this, new MessageEventArgs(message));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NamedPipeStreamServer " + _pipeName + ": message handler failed: " + ex);
            }
        }

        /// <summary>
        /// Null when the client closed the pipe before a whole message.
        /// </summary>
        private static byte[] ReadMessage(Stream pipe)
        {
            var length = ReadExactly(pipe, 4);
            if (length == null)
            {
                return null;
            }
            return ReadExactly(pipe, BitConverter.ToInt32(length, 0));
        }

        private static byte[] ReadExactly(Stream pipe, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = pipe.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
