/*
 * A tree view item that carries a node number and a page number. Double-clicking it asks the start
 * window to open a tab for that pair, unless the page number is negative.
 */
using System.Windows.Controls;

namespace DraveZa.View.Resources
{
    public class NodeTreeItem : TreeViewItem
    {
        public string Name { get; set; }
        public int NodeNum = 0;
        public int PageNum = 0;

        public NodeTreeItem(int node, int page)
        {
            NodeNum = node;
            PageNum = page;
        }

        protected override void OnPreviewMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {

            // A negative PageNum, for example -1, makes the double-click do nothing.
            if (PageNum >= 0)
            {
                NodeTreeItem nti = (NodeTreeItem)(object)this.Parent;
                App.Instance.StartWindow.openTab(this.NodeNum, this.PageNum);
            }
        }
    }
}
