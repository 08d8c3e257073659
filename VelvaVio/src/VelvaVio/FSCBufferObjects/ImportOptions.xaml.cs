/*
 * Offers a choice between importing as parameters or as inputs. The caller shows the window
 * modally and, once DialogResult is true, reads the two public flags, of which at most one is set.
 */
using System.Windows;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for ImportOptions.xaml
    /// </summary>
    public partial class ImportOptions : Window
    {
        public bool inputs = false;
        public bool parameters = false;

        public ImportOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With neither radio button checked, the click does nothing and the window stays open. If
        /// both report checked, parameters wins.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (paramsRB.IsChecked == true || inprb.IsChecked == true)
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
