namespace Evvovik.SivisionConnect.ManagementConsole.Controls
{
    using System;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// When a box reads the server: once it has a window, and on its UI thread. Before the window is
    /// made nothing is read. The callbacks come on pool threads (WCF), where a service call would
    /// block the channel under Mono and where Mono's InvokeRequired is still false while the window
    /// is being made: from pool threads the reading always moves to the UI thread.
    /// </summary>
    internal static class BoxRefresh
    {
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
    }
}
