/*
 * A modal dialog that either picks an existing node or creates a new one, and reports the outcome
 * through public fields once DialogResult is true. The new-page path fills the grid from
 * nodeManager.Nodes and takes the selected entry into SelectedNode. The new-node path builds a
 * Node, registers it with App.Instance.thisNodeManager and records its number in nodeNum.
 * newNodeBl tells the caller which of the two paths closed the dialog.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DraveZa.ViewModel;
using DraveZa.View.DesignerCanvas;

namespace DraveZa.View
{
    public partial class NewTabScreen : Window
    {
        #region Private Properties
        NodeManager nodeManager;
        #endregion


        public NewTabScreen(NodeManager thisNodeManager)
        {
            // Owner is set before the window is shown so that CenterOwner can center it over the
            // start window.
            this.Owner = App.Instance.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.nodeManager = thisNodeManager;

        }
        public int nodeNum { get; set; }
        private void newPageBt_Click(object sender, RoutedEventArgs e)
        {
            InitializeComponent();
            visNodesGrid.ItemsSource = nodeManager.Nodes;

            ((Storyboard)this.Resources["newPageStoryboard"]).Begin();
        }

        private void newPageOkBt_Click(object sender, RoutedEventArgs e)
        {
            if (visNodesGrid.SelectedItem != null)
            {
                // The grid's items are key/value pairs because it is bound to nodeManager.Nodes,
                // so the node is taken from Value.
                KeyValuePair<int, Node> keypair = (KeyValuePair<int, Node>)visNodesGrid.SelectedItem;
                SelectedNode = keypair.Value;
                // False tells the caller to read SelectedNode rather than nodeNum.
                newNodeBl = false;
                
                this.DialogResult = true;
                Close();
            }
        }

        private void newNodeBt_Click(object sender, RoutedEventArgs e)
        {
            ((Storyboard)this.Resources["newNodeStoryboard"]).Begin();
        }

        public bool newNodeBl;
        private void newNodeOkBt_Click(object sender, RoutedEventArgs e)
        {
            // An empty node number creates node 0; any other text that is not a valid
            // short number leaves the dialog open.
            if (nodeNumber.Text != "")
            {
                short parsedNodeNumber;
                if (!short.TryParse(nodeNumber.Text, out parsedNodeNumber))
                    return;
                Node node = new Node(App.Instance.thisNodeManager);
                node.NodeNumber = parsedNodeNumber;
                // nodeNum is read back from the node, so the caller sees the number that was
                // actually stored.
                nodeNum = node.NodeNumber;
                node.Description = nodeDescription.Text;
                App.Instance.thisNodeManager.addNode(node);

                newNodeBl = true;
                this.DialogResult = true;
                Close();
            }
            else
            {
                Node node = new Node(App.Instance.thisNodeManager);
                node.NodeNumber = 0;
                nodeNum = node.NodeNumber;
                node.Description = nodeDescription.Text;
                App.Instance.thisNodeManager.addNode(node);

                newNodeBl = true;
                this.DialogResult = true;
                Close();
            }
        }

        public Node SelectedNode;
    }
}
