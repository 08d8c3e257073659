using System.Windows;
using System.Windows.Controls;
using DraveZa_Library;
using System.Management;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for writewarning.xaml
    /// 
    /// Launches a warning page before allowing the write to proceed.
    /// </summary>
    public partial class WriteWarning : Window
    {
        public WriteWarning()
        {
            InitializeComponent();

            // The steps the operator must carry out at the front panel before and after pressing
            // Yes. No is IsCancel, so it closes with DialogResult false.
            textBlock1.Text =
                "     Download Procedure(See Instruction Manual for details): \n\n" +
                "       From PCC-IV Front Panel Service Manual Menu:\n" +
                "           Press: Set All Outputs to S / M\n\n" +
                "       Click YES to proceed with Download.\n\n" +
                "       From PCC-IV Front Panel Service Manual Menu:\n" +
                "           Press: Set All Outputs to Auto\n" +
                "           Verify that there are no error messages.";
        }

        // user affirms that the procedure is okay to go
        private void button_Click(object sender, RoutedEventArgs e)
        {


            // user has done what they are supposed to do...right?
            this.DialogResult = true;   
            // true is the only result that lets the caller go ahead with the download.
            Close();
        }
    }
}
