/*
 * A modal prompt centered over the start window. The titled constructor uses the title for both
 * the caption and the label, and OK closes the prompt with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;


namespace DraveZa.View
{
    public partial class RenameScreen : Window
    {
        public RenameScreen()
        {
            this.Owner = App.Instance.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

        }
        public RenameScreen(string title)
        {
            this.Owner = App.Instance.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = title;
            InitializeComponent();
            // Set after InitializeComponent because label1 exists only once the XAML is loaded.
            label1.Content = title + " :";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        

    }
}
