/*
 * Code-behind for the scanning page. Its device-type filter check box carries the filter in Tag: a
 * fixed filter string while checked and null while unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using DirectConnect;
using Pritebex.Toolkit;

namespace DirectConnect.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for ScanningView.xaml
    /// </summary>
    public partial class ScanningView : Page
    {
        /// <summary>
        /// Whatever reads the check box Tag sees this value only while the box is checked.
        /// </summary>
        private const string DEVICE_TYPES_FILTER = "DC_MediaDevice|DC_DirectDisplay";

        public ScanningView()
        {
            InitializeComponent();
        }

        private void CheckBoxDeviceTypesFilter_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            checkBox.Tag = DEVICE_TYPES_FILTER;
        }

        private void CheckBoxDeviceTypesFilter_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            checkBox.Tag = null;
        }
    }
}
