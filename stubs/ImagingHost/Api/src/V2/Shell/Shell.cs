// Stand-in for the imaging host program's module API (V2): its shell (tray icons, user input).
using System;
using System.Windows.Controls;

namespace Evvovik.Api.Common.V2.Shell
{
    public interface IViewService
    {
        /// <summary>
        /// Shows the icon in the host's tray; a click on it runs execute.
        /// </summary>
        void RegisterTrayIcon(UserControl trayIcon, Action execute);
    }

    public interface IUserInputController
    {
        /// <summary>
        /// Locks the host's user input until the returned object is disposed.
        /// </summary>
        IDisposable Lock();
    }
}
