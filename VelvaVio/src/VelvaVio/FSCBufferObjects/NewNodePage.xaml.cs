/*
 * Creates an FSC node from the typed number and description and registers it with the
 * application's node manager. It keeps the number in nodeNum so the caller can read it after
 * ShowDialog returns true.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for NewNodePage.xaml
    /// </summary>
    public partial class NewNodePage : Window
    {
        public NewNodePage()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        /// <summary>
        /// Set only when a node is created; it stays 0 if the window is closed any other way.
        /// </summary>
        public int nodeNum { get; set; }

        public string[] Com1Baud = new string[] { "2400", "9600", "19200", "38400", "57600" };
        public string[] Com1Parity = new string[] { "None", "Odd", "Even" };
        public string[] Com1Mode = new string[] { "RTU", "ASCII" };


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Empty text creates node 0 instead of refusing. Any other text goes through
            // short.TryParse; text that is not a number from -32768 to 32767 leaves the
            // dialog open.
            if (nodeNumber.Text != "")
            {
                short parsedNumber;
                if (!short.TryParse(nodeNumber.Text, out parsedNumber))
                {
                    MessageBox.Show(this, "Node number must be a whole number from -32768 to 32767.");
                    return;
                }
                // The node is added to the manager before DialogResult is set, so it is already
                // registered when the caller's ShowDialog returns.
                var app = App.Instance;
                var fscNode = new FSCNode();
                fscNode.NodeNumber = parsedNumber;
                // Copied from the node after assignment, so it holds the parsed value: text 12
                // gives 12.
                nodeNum = fscNode.NodeNumber;
                fscNode.Description = nodeDescription.Text;
                app.FSCNodeManager.AddNode(fscNode);

                // Setting DialogResult makes the caller's ShowDialog return true.
                DialogResult = true;
                Close();
            }
            else
            {
                var app = App.Instance;
                var fscNode = new FSCNode();
                fscNode.NodeNumber = 0;
                nodeNum = fscNode.NodeNumber;
                fscNode.Description = nodeDescription.Text;
                app.FSCNodeManager.AddNode(fscNode);

                DialogResult = true;
                Close();
            }
        }  
    }
}
