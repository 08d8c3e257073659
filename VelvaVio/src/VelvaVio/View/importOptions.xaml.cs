/*
 * Asks whether to import inputs or parameters and exposes the answer through the public flags,
 * with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using DraveZa_Library;

namespace VelvaVio.View
{
    public partial class ImportOptions : Window
    {
        public bool inputs = false;
        public bool parameters = false;
        public ImportOptions()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With neither radio button checked the click does nothing and the window stays open;
            // parameters wins if both are checked.
            if(paramsRB.IsChecked == true || inprb.IsChecked == true)
            {
                if (paramsRB.IsChecked == true)
                {
                    parameters = true;
                    DialogResult = true;
                }
                else if (inprb.IsChecked == true)
                {
                    inputs = true;
                    DialogResult = true;
                }
                Close();
            }
        }
    }
}
