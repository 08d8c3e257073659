/*
 * Multi-value converter that divides a raw value by a power of ten and formats it with a set
 * number of decimals. Values whose type binding is "bit" pass through untouched.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VelvaVio.Converter
{
    public class StringFormatConverter : IMultiValueConverter 
    { 
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values[2].ToString().ToLower() != "bit")
            {
                Double val = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
                Int32 exponent = System.Convert.ToInt32(values[1].ToString());
                Int32 Decimals = System.Convert.ToInt32(values[3].ToString());
                // values[1] is the exponent and values[3] is the decimal count. For example, 1234
                // with exponent 2 and 1 decimal gives 12.34, formatted as "12.3".
                Double result =  val / Math.Pow(10, exponent);
                return result.ToString(Decimals > 0 ? "0." + new string('0', Decimals): "0");
            }
            // The "bit" check ignores case, and the raw value is returned unformatted.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { value };
        }
    }
}
