/*
 * Modal dialog for choosing between two compare modes. The confirm button sets the public flag
 * that matches the checked radio button, sets DialogResult to true and closes. If neither button
 * is checked, a click does nothing and the dialog stays open.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for CompareOptions.xaml
    /// </summary>
    public partial class CompareOptions : Window
    {
        /// <summary>
        /// The caller reads these flags after the dialog returns. Each successful click sets
        /// exactly one of them to true.
        /// </summary>
        public bool all;
        public bool typeandInput;

        public CompareOptions()
        {
            App application = (App)App.Instance;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;     //画面中央に表示

            InitializeComponent();
        }

        /// <summary>
        /// 決定ボタン
        /// </summary>

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (allRB.IsChecked == true || typeandInputRB.IsChecked == true)
            {
                // The all option is tested first, so if both were somehow checked, only all would
                // be set.
                if (allRB.IsChecked == true)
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
