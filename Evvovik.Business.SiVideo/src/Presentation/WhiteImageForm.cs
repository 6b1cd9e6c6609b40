using System.Drawing;
using System.Windows.Forms;

namespace Evvovik.Business.SiVideo.Presentation
{
    /// <summary>
    /// A plain white window over a whole display, shown and hidden with Toggle. With more than one
    /// display it opens on the one that the WBMonitor setting names (0 is the first), else on the
    /// only display.
    /// </summary>
    public class WhiteImageForm : Form
    {
        public WhiteImageForm()
        {
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
        }

        /// <summary>
        /// Opens maximized each time it is shown.
        /// </summary>
        public bool InitMaximized { get; set; }

        public void Toggle()
        {
            if (Visible)
            {
                Hide();
                return;
            }
            WindowState = FormWindowState.Normal;
            int monitor = MultiMonitor.IsMultiMonitor() ? MultiMonitor.ValidMonitorIndex(MultiMonitor.ReadMonitorIndex()) : 0;
            MultiMonitor.SetMonitor(this, monitor, 0, 0);
            if (InitMaximized)
                WindowState = FormWindowState.Maximized;
            Activate();
        }
    }
}
