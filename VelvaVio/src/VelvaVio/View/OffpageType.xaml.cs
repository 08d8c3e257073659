using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View
{
    /// <summary>
    /// Window for selecting whether user wants to create a new datatag or a new offpage connector
    /// </summary>
    public partial class OffpageType : Window
    {
        public bool isOffpage;
        public string name = "";
        public OffpageType()
        {
            InitializeComponent();
            // isOffpage is still false while the constructor runs, so Data Tag is always
            // pre-checked.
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
            // IsChecked is a nullable bool. Anything other than Data Tag being checked counts as
            // an off-page connector.
            if (dataTagRB.IsChecked == true)
            {
                isOffpage = false;
            }
            else
            {
                isOffpage = true;
            }
            // The name is taken as typed, and it may be empty.
            name = textBox.Text;
            this.DialogResult = true;
            this.Close();
        }
    }
}
