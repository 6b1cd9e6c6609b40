/*
 * Settings page view that sets its view model as data context before the XAML loads, so bindings
 * resolve against it when the page is built.
 */
using System.Windows.Controls;

namespace Evvovik.SivisionConnect
{
    /// <summary>
    /// Interaction logic for SivisionConnectConfigView.xaml
    /// </summary>
    public partial class SivisionConnectConfigView : UserControl
    {
        public SivisionConnectConfigView(SivisionConnectConfigViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
