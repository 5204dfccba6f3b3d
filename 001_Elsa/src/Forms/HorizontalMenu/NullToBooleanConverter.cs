/*
 * WPF value converter that maps any non-null value to true and null to false. Converting back is
 * not supported and throws.
 */
using System;
using System.Windows.Data;

namespace Elsa.Forms.HorizontalMenu
{
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
