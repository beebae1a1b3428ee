using System.Windows.Controls;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectSearchingView.xaml
    /// </summary>
    public partial class ConnectSearchingView : Page
    {
        public ConnectSearchingView()
        {
            InitializeComponent();
        }
    }
}
