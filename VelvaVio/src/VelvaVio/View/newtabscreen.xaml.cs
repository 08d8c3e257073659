/*
 * Runs a modal dialog for either a PCC4 or an FSC node manager, chosen by which constructor is
 * used. The user either reuses an existing node or creates a new one. Each handler switches on the
 * recorded device type to pick the matching manager and node class. Picking an existing node fills
 * SelectedNode or fscSelectedNode and clears newNodeBl. Creating a node adds it to the
 * application's manager, stores its number in nodeNum and sets newNodeBl. These public fields hold
 * the result once the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for newtabscreen.xaml
    /// </summary>
    public partial class NewTabScreen : Window
    {
        private PCCIV_NodeManager nodeManager;
        private FSCNodeManager fscNodeManager;
        public PCCIV_Node SelectedNode;
        public FSCNode fscSelectedNode;
        public bool newNodeBl;
        public int nodeNum { get; set; }
        /// <summary>
        /// Set only by the constructors, to PCC4 or FSC. It decides which manager field is used,
        /// and the other one stays null.
        /// </summary>
        private ControllerType thisDevice;

        public NewTabScreen(PCCIV_NodeManager thisNodeManager)
        {
            // Owner is set before the dialog is shown so that CenterOwner can place it over the
            // start window.
            this.Owner = App.Instance.StartWindow as Window;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();

            nodeManager = thisNodeManager;
            thisDevice = ControllerType.PCC4;
        }

        public NewTabScreen(FSCNodeManager thisNodeManager)
        {
            this.Owner = App.Instance.StartWindow as Window;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
            fscNodeManager = thisNodeManager;
            thisDevice = ControllerType.FSC;
        }

        // choose a new page from exisiting nodes
        private void newPageBt_Click(object sender, RoutedEventArgs e)
        {
            InitializeComponent();  // must do this for some reason to refresh the binding of the visual layout 

            switch(thisDevice)
            {
                case ControllerType.PCC4:
                    // The grid is bound to the manager's own Nodes collection, so its rows are the
                    // nodes that manager holds.
                    this.visNodesGrid.ItemsSource = nodeManager.Nodes;  // load up nodes for binding the data grid
                    break;
                case ControllerType.FSC:
                    this.visNodesGrid.ItemsSource = fscNodeManager.Nodes;  // load up nodes for binding the data grid
                    break;
            }
            
            
            // open a new grid list views
            var temp = this.Resources["newPageStoryboard"] as System.Windows.Media.Animation.Storyboard;
            temp.Begin();
        }

        // final step for choosing a new page from an exisiting node
        private void newPageOkBt_Click(object sender, RoutedEventArgs e)
        {
            if (this.visNodesGrid.SelectedItem != null) // when there is an item selected
            {
                switch (thisDevice)
                {
                    case ControllerType.PCC4:
                        // The cast assumes each grid row is a key/value entry from the manager's
                        // Nodes collection. Only the node value is kept.
                        var item = (KeyValuePair<int, PCCIV_Node>)this.visNodesGrid.SelectedItem;
                        this.SelectedNode = item.Value;
                        this.newNodeBl = false;
                        this.DialogResult = true;
                        break;
                    case ControllerType.FSC:
                        var fitem = (KeyValuePair<int, FSCNode>)this.visNodesGrid.SelectedItem;
                        this.fscSelectedNode = fitem.Value;
                        this.newNodeBl = false;
                        this.DialogResult = true;
                        break;
                    default:
                        break;
                }
                
                // Reached for every device type once a row is selected. In the default case
                // DialogResult is left unset, so the dialog closes as a cancel.
                this.Close();
            }
        }

        // choose a "New NODE" option (which leads to a new page)...upt to caller to treat it correctly
        private void newNodeBt_Click(object sender, RoutedEventArgs e)
        {
            var temp = this.Resources["newNodeStoryboard"] as System.Windows.Media.Animation.Storyboard;
            temp.Begin();
        }

        // choose a new node when in the "create new node" option selection
        private void newNodeOkBt_Click(object sender, RoutedEventArgs e)
        {
            switch (thisDevice)
            {
                case ControllerType.PCC4:
                    // An empty box is not an error: it falls to the else branch, and the node gets
                    // number 0.
                    if (this.nodeNumber.Text != "")
                    {
                        // Text that is not a valid short number leaves the dialog open.
                        short parsedNodeNumber;
                        // The accepted range is that of short, -32768 to 32767, so "40000" is
                        // rejected just as "12a" is.
                        if (!short.TryParse(this.nodeNumber.Text, out parsedNodeNumber))
                            return;
                        // The node goes to App.Instance.PCC4NodeManager, not through the
                        // nodeManager field passed to the constructor.
                        PCCIV_Node temp = new PCCIV_Node(App.Instance.PCC4NodeManager);
                        temp.NodeNumber = parsedNodeNumber;
                        this.nodeNum = temp.NodeNumber;
                        temp.Description = this.nodeDescription.Text;
                        App.Instance.PCC4NodeManager.addNode(temp);
                        // newNodeBl set to true marks the create path. On this path SelectedNode
                        // is never assigned, unlike on the existing-node path.
                        this.newNodeBl = true;
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        PCCIV_Node temp = new PCCIV_Node(App.Instance.PCC4NodeManager);
                        temp.NodeNumber = 0; // default node number is "0"
                        this.nodeNum = temp.NodeNumber;
                        temp.Description = this.nodeDescription.Text;
                        App.Instance.PCC4NodeManager.addNode(temp);
                        this.newNodeBl = true;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                case ControllerType.FSC:
                    if (this.nodeNumber.Text != "")
                    {
                        short parsedNodeNumber;
                        if (!short.TryParse(this.nodeNumber.Text, out parsedNodeNumber))
                            return;
                        // The FSC branch repeats the PCC4 steps with FSCNode, whose constructor
                        // takes no manager, and calls AddNode on the FSC manager.
                        FSCNode temp = new FSCNode();
                        temp.NodeNumber = parsedNodeNumber;
                        this.nodeNum = temp.NodeNumber;
                        temp.Description = this.nodeDescription.Text;
                        App.Instance.FSCNodeManager.AddNode(temp);
                        this.newNodeBl = true;
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        FSCNode temp = new FSCNode();
                        temp.NodeNumber = 0; // default node number is "0"
                        this.nodeNum = temp.NodeNumber;
                        temp.Description = this.nodeDescription.Text;
                        App.Instance.FSCNodeManager.AddNode(temp);
                        this.newNodeBl = true;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                // Unreachable through the two constructors, which set only PCC4 or FSC. If it were
                // reached, the dialog would close without a DialogResult, which ShowDialog reports
                // as false.
                default:
                    this.Close();
                    break;
            }
        }
    }
}
