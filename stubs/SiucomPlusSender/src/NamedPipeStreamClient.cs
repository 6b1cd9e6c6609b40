// Part of the stand-in for the dental unit's remote-control program: its end of the named pipe
// that 012's NamedPipeStreamServer reads.
using System;
using System.IO.Pipes;

namespace Evvovik.SiucomPlusSender
{
    /// <summary>
    /// Writes messages to a NamedPipeStreamServer on this machine: a 4-byte little-endian length and
    /// that many bytes each.
    /// </summary>
    public class NamedPipeStreamClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        public NamedPipeStreamClient(string pipeName, int connectTimeoutMs)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
            _pipe.Connect(connectTimeoutMs);
        }

        public void Send(byte[] message)
        {
            _pipe.Write(BitConverter.GetBytes(message.Length), 0, 4);
            _pipe.Write(message, 0, message.Length);
            _pipe.Flush();
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }
}
