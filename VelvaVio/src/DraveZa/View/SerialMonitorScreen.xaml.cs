/*
 * A window that creates its own SerialMonitorVM when constructed. It exposes DisplayWindow, a
 * read-write property that stores a RichTextBox reference in _displayWindow.
 */
using System.Windows;
using System.Windows.Controls;
using DraveZa.ViewModel;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for SerialMonitorScreen.xaml
    /// </summary>
    public partial class SerialMonitorScreen : Window
    {
        #region Private Properties
        private SerialMonitorVM myVM;

        #endregion
        public SerialMonitorScreen()
        {
            InitializeComponent();
            myVM = new SerialMonitorVM();
        }
        public RichTextBox DisplayWindow
        {
            set
            {
                _displayWindow = value;
            }
            get
            {
                return _displayWindow;

            }
        }

    }
}
