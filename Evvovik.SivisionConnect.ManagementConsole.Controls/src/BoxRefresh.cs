namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using Evvovik.SivisionConnect.Client.Management;
    using Evvovik.SivisionConnect.Management;

    /// <summary>
    /// When a box reads the server: once it has a window, when it gets its management client,
    /// whenever that client connects or reconnects (a console started before the server, a server
    /// restarted), and on the service callbacks the box follows; always on its UI thread. Before
    /// the window is made nothing is read. The callbacks come on pool threads (WCF), where a
    /// service call would block the channel under Mono and where Mono's InvokeRequired is still
    /// false while the window is being made: from pool threads the reading always moves to the UI
    /// thread.
    /// </summary>
    internal sealed class BoxRefresh
    {
        private readonly Action Refresh;
        private readonly Action<ISivisionConnectManagementServiceCallbackHandler> Follow;
        private readonly Action<ISivisionConnectManagementServiceCallbackHandler> Unfollow;
        private SivisionConnectManagementClient Client;

        /// <param name="refresh">Reads the server into the box.</param>
        /// <param name="follow">Hangs the box's handlers on a client's callbacks.</param>
        /// <param name="unfollow">Takes them off again.</param>
        internal BoxRefresh(Control box, Action refresh, Action<ISivisionConnectManagementServiceCallbackHandler> follow, Action<ISivisionConnectManagementServiceCallbackHandler> unfollow)
        {
            Refresh = refresh;
            Follow = follow;
            Unfollow = unfollow;
            box.HandleCreated += (sender, e) => Refresh();
        }

        /// <summary>
        /// The box's Management setter, once the box holds <paramref name="management"/>: the
        /// client followed so far is left, the new one followed, and the box reads it.
        /// </summary>
        internal void Management(object management)
        {
            if (Client != null)
            {
                Client.Connected -= Connected;
                Unfollow(Client.Callback);
            }
            Client = management as SivisionConnectManagementClient;
            if (Client != null)
            {
                Client.Connected += Connected;
                Follow(Client.Callback);
            }
            Refresh();
        }

        private void Connected(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// True when the box must not read now: it has no window, or <paramref name="refresh"/> (with
        /// <paramref name="args"/>) was handed to its UI thread.
        /// </summary>
        internal static bool Deferred(Control box, Delegate refresh, params object[] args)
        {
            if (box.IsDisposed || !box.IsHandleCreated)
                return true;
            if (box.InvokeRequired || Thread.CurrentThread.IsThreadPoolThread)
            {
                box.BeginInvoke(refresh, args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// What the server and dental-unit boxes show: in <paramref name="value"/> what
        /// <paramref name="read"/> takes from the server's configuration, in <paramref name="state"/>
        /// whether <paramref name="isOn"/> holds for its connection state, in green or red. Without
        /// a connection the value is empty and the state off.
        /// </summary>
        internal static void Show(object management, TextBox value, Func<Configuration, string> read, TextBox state, Func<ServerConnectionState, bool> isOn, string onText, string offText)
        {
            var client = management as SivisionConnectManagementClient;
            var configuration = client.Synchronized(service => service.GetConfiguration(), true);
            var connectionState = client.Synchronized(service => service.GetServerConnectionState(), true);
            var on = (connectionState != null) && isOn(connectionState);

            value.Text = (configuration != null) ? read(configuration) : string.Empty;
            state.Text = on ? onText : offText;
            state.BackColor = on ? Color.Green : Color.Red;
        }
    }
}
