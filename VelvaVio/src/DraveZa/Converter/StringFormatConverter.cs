/*
 * Formats a scaled integer as a decimal string. It emits one digit per power of ten, from
 * values[1] down to a computed lower bound, and places a point at the position given by values[3].
 * When values[2] reads "BIT", values[0] passes through unchanged.
 */
using System;
using System.Windows.Data;
using DraveZa.ComObjects;

namespace DraveZa.Converter
{
    /// <summary>
    /// A multi-value converter that formats a scaled integer value as a decimal string.
    /// </summary>
    public class StringFormatConverter : IMultiValueConverter
    {
        /// <summary>
        /// This method takes a value and formats it IOT display it in the DRAVEZA environment 
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[2].ToString() != "BIT")
            {
                Int64 value = System.Convert.ToInt64(values[0]);
                // These unboxing casts require boxed Int32 values, or they throw
                // InvalidCastException.
                Int32 maxDigits = (int)values[1];
                Int32 DecimalPosition = (int)values[3];
                // minDigits is the lowest power printed. When it would be zero or negative, it is
                // clamped to 0 and the point moves down one place. Example: value 1234, maxDigits
                // 3 and DecimalPosition 3 give minDigits 0 and point 2, so powers 3 down to 0
                // print as "1.234".
                int minDigits = maxDigits - DecimalPosition;
                if (minDigits <= 0)
                {
                    minDigits = 0;
                    DecimalPosition--;
                }
                if(minDigits > DecimalPosition)
                    DecimalPosition = minDigits;
                String tempstring = "";
                for (int i = maxDigits; i >= minDigits; i--)
                {
                    if (i == DecimalPosition && DecimalPosition != 0)
                    {
                        if (tempstring.Length == 0)
                        {
                            tempstring += "0";
                        }
                        tempstring += ".";
                    }
                    // Int64 division truncates toward zero, so every digit of a negative value
                    // comes out zero or negative.
                    Int64 currDigit = System.Convert.ToInt64(value / (System.Convert.ToInt64(Math.Pow(10, System.Convert.ToDouble(i)))));
                    if (currDigit < 0)
                    {
                        // The absolute value is appended, and a single minus sign is prefixed; -5
                        // with maxDigits 1 and DecimalPosition 1 gives "-5".
                        tempstring += Math.Abs(currDigit).ToString();
                        if (!tempstring.StartsWith("-"))
                        {
                            tempstring = "-" + tempstring;
                        }
                    }
                    else 
                    {
                        if ((tempstring.Length == 1) && (currDigit == 0) && (tempstring == "0")) //bypass leading zeros
                        {

                        }
                        else
                        {
                            // Leading zeros are dropped until a nonzero digit or the point is
                            // written. The ones place is the exception, so a zero value reaching i
                            // = 0 still prints "0".
                            if ((tempstring.Length == 0) && (currDigit == 0))
                            {
                                if (i == 0)
                                {
                                    tempstring += currDigit.ToString();
                                }
                            }
                            else
                            {
                                tempstring += currDigit.ToString();
                            }
                        }
                    }
                    // Subtracting the printed digit's share leaves only the lower places for the
                    // next pass.
                    value -= System.Convert.ToInt64(currDigit * Math.Pow(10, i));
                }
                return tempstring;
            }
            else
            {
                return values[0];
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value goes back unchanged in a one-element array, whatever targetTypes holds.
            object[] twoValues =
         {
            value,
         };
            return twoValues;
        }
    }
}
