using System;
using System.Windows;
using System.Windows.Controls;
using DraveZa_Library;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for serialnumform.xaml
    /// </summary>
    public partial class SerialNumForm : Window
    {
        public SerialNumForm()
        {
            InitializeComponent();
        }

        // Get the serial number for today...show it in the text box
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;

            // DateTime.Now is local time, so "today" is the local calendar date.
            this.SNEntry.Text = DingoOp.SerialNumberForDate(now); // the application creates a serial number for today's date
        }

        // Program the serial number into the PCC4 number
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The conversion runs before the try, so only failures from setSerialNumber reach the
            // message box below.
            uint newSN = DingoOp.GetSerialNumberUINT(this.SNEntry.Text);

            try
            {
                App.Instance.PCC4NodeManager.setSerialNumber(newSN); // attempt to set the serial number
            }
            catch (Exception ex) // set serial number will not work if the identifier is wrong
            {
                // Every exception type produces this same message.
                MessageBox.Show("Error Setting Serial Number!", "Set Serial Number", MessageBoxButton.OK);
            }
        }

        // does not do anything...then exits
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            
            Close();
        }
    }
}
