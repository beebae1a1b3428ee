namespace DirectConnect
{
    using System;
    using System.Windows.Data;

    using Pritebex.DCWlan;

    /// <summary>
    /// Wraps each connected DCDevice in a new view model when bound, so every conversion yields a
    /// fresh instance.
    /// </summary>
    public sealed class DCDeviceViewModelCreationConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new DCDeviceViewModel((DCDevice) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
