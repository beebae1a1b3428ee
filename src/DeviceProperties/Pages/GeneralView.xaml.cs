/*
 * Code-behind for the General properties page; construction only loads its XAML-defined content.
 */
using System.Windows.Controls;
using Pritebex.DCWlan;

namespace DirectConnect.DeviceProperties.Pages
{
    /// <summary>
    /// Interaction logic for GeneralView.xaml
    /// </summary>
    public partial class GeneralView : UserControl
    {
        public GeneralView()
        {
            InitializeComponent();
        }
    }
}
