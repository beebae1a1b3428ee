/*
 * Observable list of display device proxies that adds nothing to ObservableCollection.
 */
using System.Collections.ObjectModel;

namespace DirectConnect
{
    public class DCDisplayDeviceProxyCollection : ObservableCollection<IDCDisplayDeviceProxy>
    {
    }
}
