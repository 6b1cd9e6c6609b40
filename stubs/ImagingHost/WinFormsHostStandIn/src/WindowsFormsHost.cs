// Stand-in for WPF's WindowsFormsIntegration (Mono has no WPF): Windows Forms windows shown from a
// WPF program get their keyboard input through the WPF message loop once this is enabled. Here the
// Windows Forms windows run on their own message loop, so there is nothing to enable.
namespace System.Windows.Forms.Integration
{
    public class WindowsFormsHost
    {
        public static void EnableWindowsFormsInterop()
        {
        }
    }
}
