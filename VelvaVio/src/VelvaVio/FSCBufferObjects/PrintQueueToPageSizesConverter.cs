/*
 * Supplies a WPF binding with the page sizes a print queue supports. A PrintQueue value becomes
 * its PageMediaSizeCapability list and null becomes null. Conversion runs one way only;
 * ConvertBack always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Globalization;
using System.Windows.Data;

namespace VelvaVio.FSCBufferObjects
{
    public class PrintQueueToPageSizesConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value != null)
                {
                    // A non-null value that is not a PrintQueue makes this cast throw
                    // InvalidCastException.
                    PrintQueue printQueue = (PrintQueue)value;
                    PrintCapabilities printCapabilities = printQueue.GetPrintCapabilities();
                    return printCapabilities.PageMediaSizeCapability;
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

}
