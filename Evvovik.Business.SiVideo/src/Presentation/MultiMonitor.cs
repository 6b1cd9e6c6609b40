/*
 * Places WinForms windows on a chosen monitor and reads or resolves monitor indices, querying
 * Screen.AllScreens on each call instead of caching it. SetMonitor falls back to the primary
 * screen for an out-of-range index, and GetMonitorFromProcess maps the main window back to its
 * position in AllScreens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Configuration;
namespace Evvovik.Business.SiVideo.Presentation
{
    public class MultiMonitor
    {
        public static void SetMonitor(System.Windows.Forms.Form form, int nMonitorID, int x, int y)
        {
            Screen objScreen = null;
            if (System.Windows.Forms.Screen.AllScreens.Length > nMonitorID)
            {
                objScreen = Screen.AllScreens[nMonitorID];
            }
            if (objScreen == null)
            {
                objScreen = Screen.PrimaryScreen;
            }
            form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            // Offsets are made relative to the screen origin: a screen at X=1920 with x=10 gives
            // 1930. The working-area bounds set next replace this location.
            x = objScreen.Bounds.Location.X + x;
            y = objScreen.Bounds.Location.Y + y;
            form.Location = new System.Drawing.Point(x, y);
            // The form then fills the screen's working area, which excludes taskbars, before it is
            // shown.
            System.Drawing.Rectangle wakeLocation = objScreen.WorkingArea;
            form.Left = wakeLocation.Left;
            form.Top = wakeLocation.Top;
            form.Width = wakeLocation.Width;
            form.Height = wakeLocation.Height;
            form.Show();
        }

        public static void FillComboBoxDeviceNames(System.Windows.Forms.ComboBox control)
        {
            if (control == null)
                return;
            for (int index = 0; index < Screen.AllScreens.Length; index++)
            {
                // Labels are 1-based, so index 0 shows as "[1] " plus the device name.
                int i = index + 1;
                control.Items.Add("[" + i.ToString() + "] " + Screen.AllScreens[index].DeviceName);
            }
        }

        public static bool IsMultiMonitor()
        {
            if (Screen.AllScreens.Length > 1)
                return true;
            return false;
        }

        public static int ValidMonitorIndex(int nMonitorIndex)
        {
            // With 2 screens, index 3 becomes 0, while 2 and negative values are returned
            // unchanged.
            if (Screen.AllScreens.Length < nMonitorIndex)
                return 0;
            return nMonitorIndex;
        }
        public static int ReadMonitorIndex()
        {
            try
            {
                // A missing key converts to 0; a non-numeric value throws and is caught below.
                return Convert.ToInt32(ConfigurationManager.AppSettings.Get("WBMonitor"));
            }
            catch
            {
                return 0;
            }
        }

        public static int GetMonitorFromProcess()
        {
            Screen softwareBuild = Screen.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
            int index = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                // If no name matches, the index ends at AllScreens.Length.
                if (screen.DeviceName.CompareTo(softwareBuild.DeviceName) == 0)
                    break;
                ++index;
            }
            return index;
        }
    }
}
