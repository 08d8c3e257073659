/*
 * Creates a node from the typed description, adds it to the application's shared NodeManager, and
 * reports success through newNodeBl and DialogResult.
 */
using DraveZa.ViewModel;

using System.Windows;
using System.Windows.Controls;

using DraveZa.View.DesignerCanvas;

namespace DraveZa.View
{
    public partial class NewFileScreen : Window
    {
        NodeManager nodeManager;
        public int nodeNum { get; set; }
        public bool newNodeBl;
        public NewFileScreen(NodeManager thisNodeManager)
        {
            this.Owner = App.Instance.StartWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
            nodeManager = thisNodeManager;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The node is built and stored through App.Instance.thisNodeManager, not through the
            // nodeManager field passed to the constructor.
            Node newnode = new Node(App.Instance.thisNodeManager);
            newnode.NodeNumber = 0;
            // nodeNum takes the value read just after it is set to 0, before addNode runs.
            nodeNum = newnode.NodeNumber;
            newnode.Description = nodeDescription.Text;

            App.Instance.thisNodeManager.addNode(newnode);

            newNodeBl = true;
            this.DialogResult = true;
            this.Close();
        }
    }
}
