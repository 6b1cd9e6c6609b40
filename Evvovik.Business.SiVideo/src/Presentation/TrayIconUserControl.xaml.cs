using System.Windows.Controls;

namespace Evvovik.Business.SiVideo.Presentation
{
    /// <summary>
    /// The module's icon in the host's tray: a camera symbol; the host runs the video on a click.
    /// </summary>
    public partial class TrayIconUserControl : UserControl
    {
        public TrayIconUserControl()
        {
            InitializeComponent();
        }
    }
}
