// Stand-in for the dental unit's remote-control program (not to be had here): writes one command to
// the remote-control module's named pipe, as a data message carrying a string[] in the program's
// three-part form: command, parameter, device ("CAMERA ON" "" DEVICE-GUID; "CAMERA FREEZE" "" "").
using System;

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
            if (args.Length == 0 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: Evvovik.SiucomPlusSender.exe COMMAND [PARAM [DEVICE-GUID]]");
                return 2;
            }
            var command = new[] { args[0], string.Empty, string.Empty };
            Array.Copy(args, command, args.Length);
            using (var client = new NamedPipeStreamClient(PipeName, 5000))
            {
                client.Send(MessageSerializers.SerializeMessage(command));
            }
            Console.WriteLine("sent: " + string.Join(" | ", command));
            return 0;
        }
    }
}
