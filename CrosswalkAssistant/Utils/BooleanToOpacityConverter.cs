/*
 * One-way Xamarin.Forms binding converters. A bool becomes opacity 1 or 0, and a string becomes
 * true when it holds non-whitespace text. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CrosswalkAssistant.Utils
{
    public class BooleanToOpacityConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
            => (bool) value ? 1d : 0d;

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

    }

    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
            => !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

    }
}
