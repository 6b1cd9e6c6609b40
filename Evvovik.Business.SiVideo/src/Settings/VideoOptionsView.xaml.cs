/*
 * Settings page for the video options, bound to the view model it is given.
 */
using System.Windows.Controls;

namespace Evvovik.Business.SiVideo.Settings
{
    public partial class VideoOptionsView : UserControl
    {
        public VideoOptionsView(VideoOptionsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
