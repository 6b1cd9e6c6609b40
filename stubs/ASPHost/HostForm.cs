// Stand-in for the ASP host program: a plain Form that loads a plug-in assembly, shows the plug-in's
// controls in its panel and sends it commands, typed in the box at the bottom or given on the
// command line (sent one after another, one each --interval milliseconds, default 1500).
//   Evvovik.SiucomPlus.ASP.exe PLUGIN.dll [--interval=MS] ["CAMERA ON" "FS PEDAL" ...]
// A command that starts with '<' is sent as it is; else its words separated by '|' become the Params.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;

namespace Evvovik.SiucomPlus.ASP
{
	public class HostForm : Form, IASPHost
	{
		private readonly Panel m_Panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.DimGray };
		private readonly TextBox m_Command = new TextBox { Dock = DockStyle.Fill };
		private readonly Queue<string> m_Pending;
		private readonly Timer m_Timer = new Timer();
		private readonly IASPApplication m_Plugin;

		public HostForm(IASPApplication plugin, IEnumerable<string> commands, int nInterval)
		{
			m_Plugin = plugin;
			m_Pending = new Queue<string>(commands);
			Text = "ASP host - " + plugin.PluginName;
			ClientSize = new Size(800, 640);

			Button send = new Button { Text = "Send", Dock = DockStyle.Right };
			Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 28 };
			bottom.Controls.Add(m_Command);
			bottom.Controls.Add(send);
			Controls.Add(m_Panel);
			Controls.Add(bottom);
			AcceptButton = send;
			send.Click += (s, e) => { Send(m_Command.Text); m_Command.Clear(); };

			m_Timer.Interval = nInterval;
			m_Timer.Tick += (s, e) =>
			{
				if (m_Pending.Count > 0) Send(m_Pending.Dequeue());
				else m_Timer.Stop();
			};
			Shown += (s, e) => { m_Plugin.Init(this); m_Plugin.Activate(); m_Timer.Start(); };
			FormClosing += (s, e) => { m_Plugin.Deactivate(); m_Plugin.Exit(); };
		}

		public Size GetPanelSize()
		{
			return m_Panel.ClientSize;
		}

		public void AddApplicationControl(Control ctrl)
		{
			m_Panel.Controls.Add(ctrl);
		}

		public static string ToXml(string command)
		{
			if (command.TrimStart().StartsWith("<"))
				return command;
			return "<Command>" + string.Concat(command.Split('|').Select(p => "<Param>" + SecurityElement.Escape(p.Trim()) + "</Param>")) + "</Command>";
		}

		private void Send(string command)
		{
			if (string.IsNullOrWhiteSpace(command))
				return;
			Console.WriteLine("command: " + command);
			m_Plugin.HandleCommand(ToXml(command));
		}

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Evvovik.SiucomPlus.ASP.exe PLUGIN.dll [--interval=MS] [COMMAND ...]");
				return 2;
			}
			int nInterval = 1500;
			List<string> commands = new List<string>();
			foreach (string arg in args.Skip(1))
			{
				if (arg.StartsWith("--interval="))
					nInterval = int.Parse(arg.Substring("--interval=".Length));
				else
					commands.Add(arg);
			}
			Assembly asm = Assembly.LoadFrom(Path.GetFullPath(args[0]));
			Type type = asm.GetTypes().First(t => typeof(IASPApplication).IsAssignableFrom(t) && !t.IsAbstract);
			IASPApplication plugin = (IASPApplication)Activator.CreateInstance(type);
			Application.EnableVisualStyles();
			Application.Run(new HostForm(plugin, commands, nInterval));
			return 0;
		}
	}
}
