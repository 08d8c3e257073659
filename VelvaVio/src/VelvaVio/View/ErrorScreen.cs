/*
 * Shows an error report in reportBlock, optionally under a large centred caption. The report text
 * is kept in a field so that Yes can save it to a user-chosen text file through
 * FileIO.WriteToTextFile, while No closes the window.
 */
using System;
using System.Windows;
using Microsoft.Win32; 

using DraveZa_Library;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for ErrorScreen.xaml
    /// </summary>
    public partial class ErrorScreen : Window
    {
        /// <summary>
        /// Holds the uncaptioned report so saving writes only the report, not the caption.
        /// </summary>
        String Report;

        public ErrorScreen(String report, String largeCaption)
        {
            this.Report = report;

            // reportBlock exists only after InitializeComponent, so the document is built
            // afterwards.
            InitializeComponent();

            // Only an empty caption selects the single-paragraph layout; any other caption becomes
            // a separate heading paragraph above the report.
            if (largeCaption != "")
            {
                System.Windows.Documents.Run run1 = new System.Windows.Documents.Run(largeCaption);
                System.Windows.Documents.Run run2 = new System.Windows.Documents.Run(report);

                // Create first Paragraph and add Run to Paragraph.
                System.Windows.Documents.Paragraph paragraph1 = new System.Windows.Documents.Paragraph(run1);
                // Font size 20 in device-independent units makes the caption stand out from the
                // report paragraph, which keeps the document's default size.
                paragraph1.FontSize = 20;
                paragraph1.TextAlignment = TextAlignment.Center;

                // Create second Paragraph and add Run to Paragraph.
                System.Windows.Documents.Paragraph paragraph2 = new System.Windows.Documents.Paragraph(run2);

                // Add Paragraph objects to FlowDocument
                System.Windows.Documents.FlowDocument flowDocument = new System.Windows.Documents.FlowDocument(paragraph1);
                flowDocument.Blocks.Add(paragraph2);
                reportBlock.Document = flowDocument;
            }
            else
            {
                System.Windows.Documents.FlowDocument flowDocument = 
                    new System.Windows.Documents.FlowDocument(
                        new System.Windows.Documents.Paragraph(
                            new System.Windows.Documents.Run(report)
                        )
                    ); 
                reportBlock.Document = flowDocument;
            }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
            
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as "do not save".
            if (saveFileDialog.ShowDialog() == true)
            {
                // The window stays open after saving, so the user still closes it with No.
                FileIO.WriteToTextFile(saveFileDialog.FileName, this.Report);
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }


}
