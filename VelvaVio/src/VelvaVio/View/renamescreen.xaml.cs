using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for RenameScreen.xaml
    /// </summary>
    public partial class RenameScreen : Window
    {
        // construct the window from xaml file
        public RenameScreen()
        {
            // CenterOwner relies on Owner being set before the window is shown; a null Owner
            // (StartWindow not a Window) leaves nothing to center on.
            this.Owner = App.Instance.StartWindow as Window; 
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            InitializeComponent();
        }

        // construct the window from xaml file
        public RenameScreen(string title)
        {
            this.Owner = App.Instance.StartWindow as Window;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            Title = title;  // the title of the window is the string name to be changed

            InitializeComponent();
            // label1 exists only after InitializeComponent, so this must stay after it.
            label1.Content = title + " :";  // the prompt the user sees on the window
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // provide a response to whether the operation was completed or canceled
            this.DialogResult = true;
            // Setting DialogResult throws unless the window was opened with ShowDialog, so callers
            // must show it modally.
            Close();
        }
    }
}
