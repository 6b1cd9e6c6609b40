// Stand-in for the ASP host's plug-in interfaces: what a plug-in implements (IASPApplication) and what
// the host hands it (IASPHost; the host object is also a Form).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvovik.SiucomPlus.ASP
{
	public interface IASPApplication
	{
		Guid PluginGUID { get; }
		string PluginName { get; }
		void Init(IASPHost host);
		void Activate();
		void Deactivate();
		void Exit();
		// strCommand: <Command><Param>NAME</Param>[<Param>..</Param>[<Param>..</Param>]]</Command>
		void HandleCommand(string strCommand);
	}

	public interface IASPHost
	{
		Size GetPanelSize();
		void AddApplicationControl(Control ctrl);
	}
}
