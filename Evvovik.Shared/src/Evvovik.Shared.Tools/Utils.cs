using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Evvovik.Shared.Tools
{
    public static class Utils
    {
        /// <summary>
        /// Shows the message in a box that the user confirms with OK.
        /// </summary>
        public static void ShowConfirmMessage(string message)
        {
            MessageBox.Show(message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Calls the check until it returns true or the timeout has passed; true when it succeeded.
        /// </summary>
        public static bool RetryUntilSuccessOrTimeout(Func<bool> check, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (check())
                {
                    return true;
                }
                if (watch.Elapsed >= timeout)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
        }
    }
}
