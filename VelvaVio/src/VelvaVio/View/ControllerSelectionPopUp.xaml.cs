/*
 * Shows a dialog listing the controller types from `ControllerType`, one entry per distinct
 * numeric value, in a dictionary that is bound through `DataContext`. The combo box selection is
 * turned back into a `ControllerType` in `SelectedController`. OK closes with `DialogResult` true.
 * Cancel closes without setting it, so `ShowDialog` returns false and the caller should read
 * `SelectedController` only after a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DraveZa_Library;


namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for ControllerSelectionPopUp.xaml
    /// </summary>
    public partial class ControllerSelectionPopUp : Window
    {

        public Dictionary<int, string> ConnectionTypes { get; set; }

        public ControllerType SelectedController { get; set; }

        public ControllerSelectionPopUp()
        {
            // The owner is set before `InitializeComponent` so that `CenterOwner` can place the
            // dialog over the main window.
            Owner = App.Instance.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            ConnectionTypes = new Dictionary<int, string>();
            DataContext = this;

            foreach (ControllerType item in Enum.GetValues(typeof(ControllerType)))
            {
                // Names sharing one value (PCCIV, PCC and PC4 are the PCC4) give one entry.
                ConnectionTypes[(int)item] = item.ToString();
            }
        }

        
        private void onOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting `DialogResult` to true makes `ShowDialog` return true, which tells the
            // caller to take `SelectedController`.
            DialogResult = true;
            Close();

        }

        private void onCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void connectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox combo = (System.Windows.Controls.ComboBox)sender;

            // Each combo item is a `KeyValuePair` from `ConnectionTypes`, so the key is the enum's
            // numeric value.
            KeyValuePair<int, string> val = (KeyValuePair<int, string>) combo.SelectedItem;
            
            ControllerType parsedController;

            // The key's number is parsed as a numeric string, so for example key 2 becomes the
            // `ControllerType` member whose value is 2.
            if (Enum.TryParse(val.Key.ToString(), out parsedController))
            {
                SelectedController = parsedController;
            }

        }


    }
}
