using System.Windows;

namespace BelviLia
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Builds the named elements from the XAML; progress1 and currentTxt are null until
        /// InitializeComponent has run.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
