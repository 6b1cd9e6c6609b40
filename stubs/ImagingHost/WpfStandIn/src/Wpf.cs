// Stand-in for WPF's PresentationFramework (Mono has no WPF): the types that the modules name, so
// that their methods can be compiled and run under the host stand-in. The host makes one Application
// on its UI thread, with a main window that is never drawn (the modules only hook its Closed event
// and own their Windows Forms windows by its handle, which is zero here).
using System;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        /// <summary>
        /// The host's application, made on its UI thread; null before and after it runs.
        /// </summary>
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public Window MainWindow { get; set; }

        /// <summary>
        /// Ends the application as WPF does: its main window closes (Closed is raised).
        /// </summary>
        public void Shutdown()
        {
            if (MainWindow != null)
            {
                MainWindow.Close();
            }
            Current = null;
        }

        /// <summary>
        /// Loads a XAML view into its component; nothing is shown here, so the view stays empty.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }
    }

    public class Window : DispatcherObject
    {
        public event EventHandler Closed;

        public void Close()
        {
            var closed = Closed;
            if (closed != null)
            {
                closed(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Interop
{
    public class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        /// <summary>
        /// The window's native handle: zero, since the stand-in's windows have none.
        /// </summary>
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl
    {
    }

    public class ItemsControl
    {
    }

    public class ListBox
    {
    }
}
