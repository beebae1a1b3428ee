namespace DirectConnect
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HistoryDeviceView.xaml
    /// </summary>
    public partial class HistoryDeviceView:UserControl
    {
        /// <summary>
        /// Plain view; its behaviour comes from the data context bound in XAML.
        /// </summary>
        public HistoryDeviceView()
        {
            InitializeComponent();
        }
    }
}
