// Stand-in for the dental unit (a device not to be had here): its DUCP video-control server on
// 127.0.0.1, built on 018's CameraControlServer. On port 49410 the server finds it by itself; given
// another port, it asks the server on this machine (management port 53248) to use it as the
// simulator (ConnectCameraSimulator), as the management console's simulator does. It answers the
// server's camera registration and status requests, and sends what is typed on its input:
// "up" / "down" (camera picked up / put down), "fs COMMAND" (a foot-controller command by name,
// e.g. ShowNextPictureUp), "quit".
using System;
using System.Net;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.Net.TcpIp;
using Evvovik.SivisionConnect;
using Evvovik.SivisionConnect.Client.Management;

namespace Evvovik.Stubs.DucpUnit
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : (int)DucpServicePort.VideoControl;
            var tcpIpServer = new TcpIpServer((DucpServicePort)port, true);
            var unit = new CameraControlServer(tcpIpServer);
            unit.RegisterCameraReceived += (s, e) => unit.SendCameraRegisteredResponse(true);
            unit.ChangeCameraStatusReceived += (s, e) => unit.SendCameraStatusResponse(e.PickedUp, true);
            tcpIpServer.OpenAsync(IPAddress.Loopback);
            Console.WriteLine("DUCP unit on 127.0.0.1:" + port);
            SivisionConnectManagementClient management = null;
            if (port != (int)DucpServicePort.VideoControl)
            {
                management = new SivisionConnectManagementClient { ClientKey = new ClientKey(Guid.NewGuid(), "DUCP unit stand-in") };
                management.Connect(false);
                management.Service.ConnectCameraSimulator(true, (ushort)port);
                Console.WriteLine("server switched to this simulator");
            }

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try
                {
                    if (line == "up")
                    {
                        unit.SendUserInteractionCameraEvent(true, true);
                    }
                    else if (line == "down")
                    {
                        unit.SendUserInteractionCameraEvent(false, false);
                    }
                    else if (line.StartsWith("fs "))
                    {
                        unit.SendUserInteractionFootcontrollerEvent((FootControllerCommand)Enum.Parse(typeof(FootControllerCommand), line.Substring(3).Trim()));
                    }
                    else
                    {
                        Console.WriteLine("unknown: " + line);
                        continue;
                    }
                    Console.WriteLine("sent: " + line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("failed: " + ex.Message);
                }
            }
            if (management != null)
            {
                management.Service.ConnectCameraSimulator(false, (ushort)port);
                management.Disconnect();
            }
            tcpIpServer.Dispose();
            return 0;
        }
    }
}
