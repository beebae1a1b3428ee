/*
 * Code-behind for the tray window. The constructor wires the context menu to the window's name
 * scope and DataContext. Popup anchors the window near the tray. PopupDeviceProperties finds a
 * listed device by MAC address and runs its properties command.
 */
using System;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using DirectConnect.Properties;

using Pritebex.DCWlan;
using Pritebex.Toolkit;
using Pritebex.Toolkit.Controls;
using System.Net.NetworkInformation;


namespace DirectConnect
{
    /// <summary>
    /// Interaction logic for TrayView.xaml
    /// </summary>
    public partial class TrayView : TrayableWindow
    {
        public TrayView()
        {
            InitializeComponent();

            // A context menu lives outside the window's visual tree, so it shares the window's
            // name scope and binds its DataContext to the window's so that names and bindings
            // resolve.
            NameScope.SetNameScope(trayContextMenu, NameScope.GetNameScope(this));

            Binding binding = new Binding("DataContext") { Source = this };
            trayContextMenu.SetBinding(FrameworkElement.DataContextProperty, binding);
        }

        public void Popup()
        {
            // The anchor is the window's bottom centre. If that point falls outside the tray area,
            // grown by 18 above and below, the centre of the tray area is used instead.
            Point bindPoint = new Point()
            {
                X = Left + ActualWidth / 2,
                Y = Top + ActualHeight
            };

            Rect trayArea = SystemMeasurement.TrayArea;
            trayArea.Inflate(0, 18);

            if (!trayArea.Contains(bindPoint))
            {
                bindPoint.X = trayArea.Left + trayArea.Width / 2;
                bindPoint.Y = trayArea.Top + trayArea.Height / 2;
            }

            this.PopupAsync(bindPoint);
        }

        public bool PopupDeviceProperties(string deviceMacAddress)
        {
            if (string.IsNullOrEmpty(deviceMacAddress))
                return false;

            // PhysicalAddress.Parse throws on a malformed address instead of returning false.
            PhysicalAddress mac = PhysicalAddress.Parse(deviceMacAddress);
            DCDevice device = this.lbNetworkDevices.Items
                                    .Cast<DCDevice>()
                                    .FirstOrDefault(d => d.macAddress.Equals(mac));
            if (device == null)
                return false;

            // There is no container when the item has not been generated, for example when it is
            // virtualized, and then false is returned.
            var item = this.lbNetworkDevices.ItemContainerGenerator.ContainerFromItem(device) as ListBoxItem;
            if (item == null)
                return false;

            DCDeviceView deviceView = item.FindVisualChild<DCDeviceView>();
            if (deviceView == null)
                return false;

            DCDeviceViewModel deviceViewModel = deviceView.DataContext as DCDeviceViewModel;
            if (deviceViewModel == null)
                return false;

            var popupCommand = deviceViewModel.ShowPropertiesCommand;
            // False is also returned when the view model refuses the command.
            if (!popupCommand.CanExecute(null))
                return false;

            popupCommand.Execute(null);
            return true;
        }
    }
}
