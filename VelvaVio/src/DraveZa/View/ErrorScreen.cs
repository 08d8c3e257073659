/*
 * A window that shows an error report, optionally beneath a large centred caption, and lets the
 * user save the report text to a file or close the window.
 */
using DraveZa_Library;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Documents;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for ErrorScreen.xaml
    /// </summary>
    public partial class ErrorScreen : Window
    {
        /// <summary>
        /// Keeps the plain report text so Yes_Click saves it without the caption or formatting.
        /// </summary>
        private string Report;
        public ErrorScreen(string report , string largeCaption)
        {
            Report = report;
            InitializeComponent();
            // Only an exact empty string skips the caption. Any other caption becomes a 20-point
            // centred paragraph above the report.
            if (largeCaption != "")
            {
                Run large = new Run(largeCaption);
                Run normal = new Run(report);
                Paragraph start = new Paragraph(large);
                start.FontSize = 20;
                start.TextAlignment = TextAlignment.Center;
                Paragraph end = new Paragraph(normal);
                var doc = new FlowDocument(start);
                doc.Blocks.Add(end);
                this.reportBlock.Document = doc;
            }
            else
            {
                var doc = new FlowDocument(new Paragraph(new Run(report)));
                this.reportBlock.Document = doc;
            }
            
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog CD = new SaveFileDialog();
            CD.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
            // Only an explicit true from the dialog writes the file. The window stays open after
            // saving, and only No_Click closes it.
            bool? result = CD.ShowDialog();
            if (result == true)
            {
                FileIO.WriteToTextFile(CD.FileName, Report);
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
