/*
 * Code-behind for the connect setup page; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ConnectSetupView.xaml
    /// </summary>
    public partial class ConnectSetupView : Page
    {
        public ConnectSetupView()
        {
            InitializeComponent();
        }
    }
}
