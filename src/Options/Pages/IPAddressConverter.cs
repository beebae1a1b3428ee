namespace DirectConnect.Options.Pages
{
    using System;
    using System.Net;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Shows an IPAddress as text and reads it back; text that is no address leaves the value as
    /// it was.
    /// </summary>
    public sealed class IPAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IPAddress address;
            return IPAddress.TryParse((string)value, out address) ? address : DependencyProperty.UnsetValue;
        }
    }
}
