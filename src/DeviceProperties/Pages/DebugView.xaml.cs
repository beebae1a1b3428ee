using System.Windows.Controls;

namespace DirectConnect.DeviceProperties.Pages
{
    /// <summary>
    /// Interaction logic for DebugView.xaml
    /// </summary>
    public partial class DebugView : UserControl
    {
        public DebugView()
        {
            // Builds the elements declared in DebugView.xaml; DebugViewModel names this type in
            // its registration.
            InitializeComponent();
        }
    }
}
