// Stand-in for WPF's PresentationFramework (Mono has no WPF): the types that the modules name, so
// that their methods can be compiled and run under the host stand-in. There is no WPF application
// here: Application.Current stays null, and a step that needs the main window fails there.
using System;

namespace System.Windows
{
    public class Application
    {
        public static Application Current
        {
            get { return null; }
        }

        public Window MainWindow { get; set; }

        /// <summary>
        /// Loads a XAML view into its component; nothing is shown here, so the view stays empty.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }
    }

    public class Window
    {
        public event EventHandler Closed;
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
