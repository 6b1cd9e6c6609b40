// Stand-in for the dental unit's remote-control program (not to be had here): writes one command,
// given as its parameters, to the remote-control module's named pipe, as a data message carrying a
// string[] ("CAMERA ON" "" DEVICE-GUID, "CAMERA FREEZE", "ZOOM IN", ...).
using System;
using Evvovik.Pipes;

namespace Evvovik.SiucomPlusSender
{
    public static class Program
    {
        /// <summary>
        /// The pipe that 012's SiucomPlusMessagehandler listens on.
        /// </summary>
        private const string PipeName = "SIUCOM plus pipe channel";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Evvovik.SiucomPlusSender.exe COMMAND [PARAM [DEVICE-GUID]]");
                return 2;
            }
            using (var client = new NamedPipeStreamClient(PipeName, 5000))
            {
                client.Send(MessageSerializers.SerializeMessage(args));
            }
            Console.WriteLine("sent: " + string.Join(" | ", args));
            return 0;
        }
    }
}
