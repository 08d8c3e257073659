/*
 * Lets the user pick one node from the manager's Nodes collection, shown in a grid whose rows are
 * int-to-FSCNode key/value pairs. The pick is stored in SelectedNode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for NodeSelectPage.xaml
    /// </summary>
    public partial class NodeSelectPage : Window
    {
        public FSCNode SelectedNode { get; set; }
        private FSCNodeManager _nodes;
        public NodeSelectPage(FSCNodeManager nodeManager)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _nodes = nodeManager;
            InitializeComponent();
            dgrdNodesGrid.ItemsSource = _nodes.Nodes;
        }


        /// <summary>
        /// With exactly one node, it picks that node and returns true without showing the window.
        /// Otherwise, even with zero nodes, it shows the dialog and returns its DialogResult, which
        /// is false when the window is closed without using the button.
        /// </summary>
        public bool? ShowDialogIfNeeded()
        {
            if (_nodes.Nodes.Count == 1)
            {
                SelectedNode = _nodes.Nodes.First().Value;
                return true;
            }

            ShowDialog();
            return DialogResult;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, the click is ignored and the window stays open.
            if (dgrdNodesGrid.SelectedItem != null)
            {
                KeyValuePair<int, FSCNode> selectedItem = (KeyValuePair<int, FSCNode>)dgrdNodesGrid.SelectedItem;

                SelectedNode = selectedItem.Value;
                DialogResult = true;
                Close();
            }
        }

    }
}
