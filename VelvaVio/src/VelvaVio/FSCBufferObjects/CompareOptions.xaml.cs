/*
 * Asks the user to pick a comparison mode from two radio buttons. Clicking the button sets the
 * public flag that matches the checked one, sets DialogResult to true and closes the window. If
 * neither is checked, the click does nothing and the window stays open.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for CompareOptions.xaml
    /// </summary>
    public partial class CompareOptions : Window
    {
        /// <summary>
        /// Both flags start false. The else-if below sets at most one of them per click, so after
        /// ShowDialog returns true the caller reads whichever one is true.
        /// </summary>
        public bool typeandInput;
        public bool all;

        public CompareOptions()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (allRB.IsChecked == true || typeandInputRB.IsChecked == true)
            {
                if (allRB.IsChecked == true)
                {
                    this.all = true;
                    this.DialogResult = true;
                }
                else if (typeandInputRB.IsChecked == true)
                {
                    this.typeandInput = true;
                    this.DialogResult = true;
                }
                this.Close();
            }
        }
    }
}
