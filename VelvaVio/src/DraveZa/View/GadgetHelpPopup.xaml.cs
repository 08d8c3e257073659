/*
 * Popup that reports that no port of the named item was found. Its button opens DriverFix.pdf from
 * the Docs folder under the application's base directory through the shell, then closes the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;

namespace DraveZa.View
{
    /// <summary>
    /// GadgetHelpPopup.xaml の相互作用ロジック
    /// </summary>
    public partial class GadgetHelpPopup : Window
    {
        // PDF保存フォルダー名
        private const string _sPDFFolder = "Docs";
        public GadgetHelpPopup(string name)
        {
            InitializeComponent();
            mainlabel.Content = "No Port of " + name + " could be found.";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //PDFを開く
            string path = Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory);
            // The base directory usually ends with a separator, so GetDirectoryName returns that
            // same folder without it; for example, C:\app\ becomes C:\app, and the format adds the
            // separator back.
            Process.Start(String.Format("{0}\\{1}", path, _sPDFFolder) + "\\DriverFix.pdf");
            this.Close();
        }
    }
}
