/*
 * Shows an About window with the product version from ApplicationResources, and opens the two
 * hyperlinks declared in its markup. The contact link is handed to the shell as-is. The user-guide
 * link is resolved against the executable folder and opened only if that file exists. Both
 * handlers mark the navigation handled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using VelvaVio.NewFileStructure.Common;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        
        public About()
        {
            InitializeComponent();
            // lblVersion exists only after InitializeComponent has built the markup, so this
            // assignment must follow it.
            lblVersion.Content = ApplicationResources.ProductVersion;
        }


        private void ContactUs_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute = true lets the operating system open the URI with its registered
            // handler, such as the default browser or mail client.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
           
            // Marking the event handled stops the Hyperlink from also trying to navigate by
            // itself.
            e.Handled = true;
        }

        private void UserGuide_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // If OriginalString is already rooted, Path.Combine returns it unchanged instead of
            // joining it to ExecutablePath.
            String start = Path.Combine(ApplicationResources.ExecutablePath, e.Uri.OriginalString); 

            if (File.Exists(start))
            {
                 System.Diagnostics.Process.Start(new ProcessStartInfo(start) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("File not found: " + start);
            }
            e.Handled = true;
        }
    }
}
