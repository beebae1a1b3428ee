/*
 * Code-behind for a connection request popup built on TaskbarNotifyWindow. Construction only loads
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DCWlan = Pritebex.DCWlan;
using DirectConnect;
using Pritebex.Toolkit.Controls;

namespace DirectConnect.Wizard.Popups
{
    /// <summary>
    /// Interaction logic for ConnectionRequestView.xaml
    /// </summary>
    public partial class ConnectionRequestView : TaskbarNotifyWindow
    {
        public ConnectionRequestView()
        {
            InitializeComponent();
        }
    }
}
