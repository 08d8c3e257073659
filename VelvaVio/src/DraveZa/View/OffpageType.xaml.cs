/*
 * Small dialog that asks whether an item is an off-page connector or a data tag, and for its name;
 * after OK the caller reads isOffpage and name.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for OffpageType.xaml
    /// </summary>
    public partial class OffpageType : Window
    {
        public bool isOffpage;
        public string name = "";
        public OffpageType()
        {
            InitializeComponent();
            // isOffpage still holds its default false when the constructor runs, so the data-tag
            // option starts checked.
            if (!isOffpage)
            {
                dataTagRB.IsChecked = true;
            }
            else
            {
                offpageRB.IsChecked = true;
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            if (dataTagRB.IsChecked == true)
            {
                isOffpage = false;
            }
            else
            {
                isOffpage = true;
            }
            name = textBox.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}
