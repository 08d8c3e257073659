using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace VelvaVio.View.Resources
{
    // a tree view for finding pages whose node config may be unknown to the user
    // each item in the tree view is a page node description...
    public class NodeTreeItem : TreeViewItem
    {
        
        public int NodeNum;
        public int PageNum;
        public ControllerType Controllertype;

        /// <summary>
        /// This hides the inherited FrameworkElement.Name; setting it does not change the element's
        /// name.
        /// </summary>
        public string Name
        {
            get;
            set;        // the name of the page is assumed based on its node configuration
        }
        public NodeTreeItem(int node, int page, ControllerType type)
        {
            NodeNum = node;
            PageNum = page;
            Controllertype = type;
        }



        // open up the tab this item points to when it is clicked twice
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // A negative PageNum means the item has no page, so a double-click opens nothing.
            if (PageNum >= 0)
            {
                App.Instance.StartWindow.OpenTab(NodeNum, PageNum); // open the tab in the tab control associated with this node and page number object
            }
        }
    }
}
