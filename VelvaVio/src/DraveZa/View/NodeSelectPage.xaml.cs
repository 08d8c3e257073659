/*
 * Shows the manager's nodes in a grid and hands back the one the user picks through SelectedNode
 * and a true DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DraveZa.ViewModel;

namespace DraveZa.View
{
    public partial class NodeSelectPage : Window
    {
        private NodeManager nodeManager;
        public Node SelectedNode;

        public NodeSelectPage(NodeManager thismanager)
        {
            App app = App.Instance;
            this.Owner = app.StartWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            nodeManager = thismanager;
            InitializeComponent();
            visNodesGrid.ItemsSource = nodeManager.Nodes;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected the click does nothing and the window stays open.
            if (visNodesGrid.SelectedItem != null)
            {
                // Each grid row is a KeyValuePair<int, Node> from nodeManager.Nodes, so any other
                // row type makes this unboxing cast throw.
                var item = (KeyValuePair<int, Node>)visNodesGrid.SelectedItem;
                SelectedNode = (Node)item.Value;
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
