/*
 * Passes a bound value through unchanged in both directions only when it is a FileViewModel; any
 * other value, null included, leaves the other side of the binding untouched.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Markup;
using System.Globalization;

namespace DraveZa
{
    class ActiveDocumentConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if(value is FileViewModel)
                return value;

            // Binding.DoNothing makes WPF skip this transfer rather than write null into the
            // target.
            return Binding.DoNothing;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is FileViewModel)
                return value;

            return Binding.DoNothing;
        }
    }
}
