// Stand-in for the management console program: the shortest WinForms program that hosts 027's boxes.
// It connects a 006 management client (port from its .config, default 53248), hands it to every box
// and shows the boxes in one window; the boxes follow the server through the client's callbacks.
//   Evvovik.SivisionConnect.ManagementConsole.exe                       starts the console
//   Evvovik.SivisionConnect.ManagementConsole.exe -configure -mgmtport=N  points it at another port
using System;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;
using Evvovik.SivisionConnect.Client.Configuration;
using Evvovik.SivisionConnect.Client.Management;
using Evvovik.SivisionConnect.ManagementConsole.Controls;

namespace Evvovik.SivisionConnect.ManagementConsole
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			if (ClientConfigurationSection.ApplyFromCommandLine(args))
				return;

			Application.EnableVisualStyles();
			using (var client = new SivisionConnectManagementClient())
			{
				try
				{
					client.Connect();
				}
				catch (Exception ex)
				{
					// The client goes on trying in the background.
					Console.Error.WriteLine("Not connected to the management service: " + ex.Message);
				}

				var isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
				var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
				panel.Controls.AddRange(new Control[]
				{
					new ServerBox { Management = client },
					new DentalUnitBox { Management = client },
					new ApplicationBox { Management = client },
					new CameraSimulatorBox { UserIsAdmin = isAdmin, Management = client },
					new AboutBox { Management = client },
					new ServerAdministrationBox { UserIsAdmin = isAdmin, Management = client },
					new CameraBox { UserIsAdmin = isAdmin, Management = client },
				});
				var form = new Form { Text = "SIVISION connect management console", ClientSize = new Size(1350, 1000) };
				form.Controls.Add(panel);
				Application.Run(form);
			}
		}
	}
}
