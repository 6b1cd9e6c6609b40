/*
 * WPF view for the camera settings; it takes its bindings from the injected view model.
 */
using System.Windows.Controls;

namespace Evvovik.Business.SiVideo.Settings
{
    public partial class VideoConfigView : UserControl
    {
        #region constructors

        public VideoConfigView(VideoConfigViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        #endregion
    }
}
