/*
 * Dialog listing the node manager's nodes in a grid; OK hands the chosen node back through
 * SelectedNode and sets DialogResult to true.
 */
using System.Collections.Generic;
using System.Windows;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for NodeSelectPage.xaml
    /// </summary>
    public partial class NodeSelectPage : Window
    {
        PCCIV_NodeManager nodeManager;
        public PCCIV_Node SelectedNode;

        public NodeSelectPage(PCCIV_NodeManager thismanager)
        {

            var application = App.Instance;

            Owner = application.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            nodeManager = thismanager;

            InitializeComponent();

            // Rows are key/value pairs from nodeManager.Nodes, which is why Button_Click casts
            // SelectedItem to KeyValuePair<int, PCCIV_Node>.
            visNodesGrid.ItemsSource = nodeManager.Nodes;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected the click does nothing and the window stays open; SelectedNode
            // is assigned only on this path.
            if (visNodesGrid.SelectedItem != null)
            {
                KeyValuePair<int, PCCIV_Node> selectedOne = (KeyValuePair<int, PCCIV_Node>)visNodesGrid.SelectedItem;
                this.SelectedNode = selectedOne.Value;
                DialogResult = true;
                this.Close();
            }
        }

    }
}
