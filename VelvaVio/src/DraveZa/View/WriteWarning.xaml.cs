/*
 * Modal warning that shows fixed download instructions and gives a true dialog result when its
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraveZa.View
{
	/// <summary>
	/// Interaction logic for WriteWarning.xaml
	/// </summary>
	public partial class WriteWarning : Window
	{
		public WriteWarning()
		{
			this.InitializeComponent();
		
			// Insert code required on object creation below this point.
            textBlock1.Text = "     Download Procedure(See Instruction Manual for details): \n\n       From PCC-IV Front Panel Service Manual Menu:\n           Press: Set All Outputs to S / M\n\n       Click YES to proceed with Download.\n\n       From PCC-IV Front Panel Service Manual Menu:\n           Press: Set All Outputs to Auto\n           Verify that there are no error messages.";
		}

        /// <summary>
        /// Setting DialogResult to true makes ShowDialog return true to the caller that opened this
        /// window.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
