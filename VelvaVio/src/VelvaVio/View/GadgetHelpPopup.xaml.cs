/*
 * Tells the user that no port of the named gadget was found; the button opens DriverFix.pdf from
 * the Docs folder beside the application with the shell's default handler, then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for GadgetHelpPopup.xaml
    /// </summary>
    public partial class GadgetHelpPopup : Window
    {

        private const string _sPDFFolder = @"Docs";

        public GadgetHelpPopup(string name)
        {
            InitializeComponent();
            mainlabel.Content = "No Port of " + name + " could be found.";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // As BaseDirectory ends in a separator, GetDirectoryName returns the base directory
            // itself, without it.
            string binLocation = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string sPDF = string.Format(@"{0}\{1}", binLocation, _sPDFFolder);

            Process.Start(new ProcessStartInfo(sPDF + @"\" + "DriverFix.pdf") { UseShellExecute = true });

            Close();
        }
    }
}
