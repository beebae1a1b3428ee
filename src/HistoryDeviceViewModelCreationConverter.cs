/*
 * One-way binding converter that wraps each bound HistoryDevice in a new HistoryDeviceViewModel,
 * creating a fresh instance on every conversion. A null value throws ArgumentNullException, a
 * non-HistoryDevice value throws InvalidCastException, and ConvertBack is unsupported.
 */
namespace DirectConnect
{
    using System;
    using System.Windows.Data;

    using Pritebex.DCWlan;
    using Pritebex.Toolkit;

    public sealed class HistoryDeviceViewModelCreationConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new HistoryDeviceViewModel((HistoryDevice) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
