using VelvaVio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for SerialMonitorScreen.xaml
    /// </summary>
    public partial class SerialMonitorScreen : Window
    {
        private SerialMonitorVM myVM; // serial monitor view model for this view

        public SerialMonitorScreen()
        {
            InitializeComponent();
            myVM = new SerialMonitorVM();
        }

        // returns the display text box of the View
        public RichTextBox DisplayWindow
        {
            get
            {
                // _displayWindow is the RichTextBox declared in XAML; the setter only replaces
                // this field, not the control shown in the window.
                return this._displayWindow as RichTextBox;
            }
            set
            {
                this._displayWindow = value;
            }
        }
    }
}
