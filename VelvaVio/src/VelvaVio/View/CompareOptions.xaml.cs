/*
 * Asks which comparison mode to use and records it in the public flags all or typeandInput, which
 * stay false unless chosen here; a click with a radio button checked sets one flag, sets
 * DialogResult true and closes.
 */
using System.Windows;


namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for CompareOptions.xaml
    /// </summary>
    public partial class CompareOptions : Window
    {
        public bool all = false;
        public bool typeandInput = false;

        public CompareOptions()
        {
            var startWindow = App.Instance;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With neither option checked, the click does nothing and the window stays open.
            if (allRB.IsChecked == true || typeandInputRB.IsChecked == true)
            {
                if(allRB.IsChecked == true)
                {
                    all = true;
                    this.DialogResult = true; 
                }
                else if (typeandInputRB.IsChecked == true)
                {
                    typeandInput = true;
                    this.DialogResult = true;
                }
                Close();
            }
        }
    }
}
