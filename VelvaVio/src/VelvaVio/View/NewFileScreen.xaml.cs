/*
 * Dialog that creates a new node from the typed description and adds it to the application's
 * shared node manager; the caller reads newNodeBl, nodeNum or DialogResult afterwards.
 */
using VelvaVio.View;
using System.Windows;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for NewFileScreen.xaml
    /// </summary>
    public partial class NewFileScreen : Window
    {
        public int nodeNum { get; set; }
        PCCIV_NodeManager nodeManager;
        public bool newNodeBl = false;

        public NewFileScreen(PCCIV_NodeManager thisNodeManager)
        {
            Owner = App.Instance.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();

            nodeManager = thisNodeManager;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The node is built for and added to App.Instance.PCC4NodeManager, and its number is
            // set to 0 before nodeNum reads it back.
            var thisNode = new PCCIV_Node(App.Instance.PCC4NodeManager);
            thisNode.NodeNumber = 0;
            this.nodeNum = thisNode.NodeNumber;
            thisNode.Description = nodeDescription.Text;
            App.Instance.PCC4NodeManager.addNode(thisNode);
            newNodeBl = true;
            DialogResult = true;
            this.Close();
        }

    }
}
