/*
 * Window code-behind that only loads its XAML layout; the pages and data it shows reach it through
 * its DataContext.
 */
namespace DirectConnect
{
    using System.Windows;
    using System.Windows.Controls;

    using Pritebex.Toolkit;

    /// <summary>
    /// Interaction logic for DCDevicePropertiesWindow.xaml
    /// </summary>
    public partial class DCDevicePropertiesWindow : Window
    {
        public DCDevicePropertiesWindow()
        {
            InitializeComponent();
        }
    }
}
