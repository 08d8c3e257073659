/*
 * Hosts the main ribbon window of the drawing editor and connects its buttons, keyboard commands
 * and node/page tree to the shared NodeManager taken from App.Instance, which owns every node and
 * its canvas pages. NodeTree mirrors the manager's Nodes dictionary: one NodeTreeItem per node,
 * with PageNum -1, and one child item per page. Delete, rename and the reorderPages overloads
 * change the tree items and then renumber the manager's NodePages dictionaries and page titles to
 * match the tree order. Open, save, print, compare, upload and download are passed on to the
 * manager, most of them after the Backstage menu is closed. Window geometry is kept in application
 * settings between Loaded and OnClosing.
 */
using DraveZa.Libraries.Constants;
using Fluent;
using GongSolutions.Wpf.DragDrop;
using Xceed.Wpf.AvalonDock.Layout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa.View.Resources;
using GongSolutions.Wpf;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows.Media.Effects;
using System.Management;
using Path = System.IO.Path;
using Xceed.Wpf.AvalonDock;
using DraveZa.View.DesignerCanvas;
using DraveZa.View.PopUpBlocks;
using DraveZa.Libraries;
using DraveZa.Ethernet;
using DraveZa.View;

namespace DraveZa
{
  /// <summary>
  /// Interaction logic for TestWindow.xaml
  /// </summary>
  public partial class TestWindow : RibbonWindow
  {
        #region MyRegion

        /// <summary>
        /// Status text shown in the status bar. The setter raises no change event, so changeStatus
        /// also writes StatusTB.Text itself to make the new text visible.
        /// </summary>
        public string StatusString
        {
            get
            {
                return statusString;
            }
            set
            {
              if (value != statusString)
                statusString = value;
            }
        }
        /// <summary>
        /// Backing field for StatusString. It is null until changeStatus is first called.
        /// </summary>
        private string statusString;


        /// <summary>
        /// Decides whether the factory-only ribbon buttons are shown. The constructor reads it
        /// once, right after InitializeComponent, so setting it later does not change their
        /// visibility.
        /// </summary>
        public bool FactoryMode
        {
            get
            {
                return factoryMode;
            }
            set
            {
                if (value != factoryMode)
                    factoryMode = value;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this already holds the
        /// application flag. The constructor then assigns the same value again through the
        /// property.
        /// </summary>
        private bool factoryMode = App.Instance.factoryMode;

        #endregion

        #region
        /// <summary>
        /// Shared manager from App.Instance. Nodes maps a node number to a Node, and each Node's
        /// NodePages maps a 1-based page number to its DesignerCanvas. Every tree operation in this
        /// window indexes these two dictionaries by a NodeTreeItem's NodeNum and PageNum, so those
        /// numbers must match existing keys.
        /// </summary>
        private NodeManager thisNodeManager;
        //Commands

  
        public bool readyToAdd { get; set; }
        #endregion

        public TestWindow()
    {
            // The flag is read before InitializeComponent because the branch below needs the
            // factory buttons that InitializeComponent creates.
            FactoryMode = App.Instance.factoryMode;
            InitializeComponent();
            if(FactoryMode)
            {
                factoryGenFiles.Visibility = Visibility.Visible;
                factoryGenSerialNumber.Visibility = Visibility.Visible;
            }
            else
            {
                factoryGenFiles.Visibility = Visibility.Collapsed;
                factoryGenSerialNumber.Visibility = Visibility.Collapsed;
            }
            // Must be assigned before the command bindings below, because their CanExecute
            // handlers are methods of this manager instance.
            thisNodeManager = App.Instance.thisNodeManager;
            
            // Print, Save and SaveAs take their enabled state from the manager. Open and OpenPCC3
            // have no CanExecute handler, so they are always enabled. CompareFiles uses
            // compare_Enabled in this class.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, Print_Executed, thisNodeManager.Print_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAs_Executed, thisNodeManager.Save_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, Save_Executed, thisNodeManager.Save_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, Open_Executed));
            CommandBindings.Add(new CommandBinding(OpenPCC3, OpenPCC3_Executed));
            CommandBindings.Add(new CommandBinding(CompareFiles, compare_Executed, compare_Enabled));

            // The saved geometry and any start-up file are applied in the Loaded handler, so the
            // window and its controls already exist when the file is opened.
            Loaded += basic_settup_Loaded;
            // ApplicationCommands.Save is a static, process-wide command, so this gesture is added
            // to the shared command each time a TestWindow is constructed.
            ApplicationCommands.Save.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            // These handlers copy the typed block numbers into the manager.
            // updateNextBlockandIncrement sets the same text boxes from code, so it fires them
            // too.
            nextBlockNumber.TextChanged += new TextChangedEventHandler(nextblocknum_textchanged);
            blockIncrement.TextChanged += new TextChangedEventHandler(blockIncrement_textchanged);
            // The tree's context menu offers Delete and Rename. The right-button handler selects
            // the item under the cursor first, because both menu actions work on
            // NodeTree.SelectedItem.
            NodeTree.ContextMenu = makeTreeContextMenu();
            NodeTree.MouseRightButtonDown += treeView1_MouseRightButtonDown;
        }

        /// <summary>
        /// Custom routed commands, shared by all instances. The constructor binds them to
        /// OpenPCC3_Executed and to compare_Executed/compare_Enabled.
        /// </summary>
        public static RoutedCommand OpenPCC3 = new RoutedCommand();
        public static RoutedCommand CompareFiles = new RoutedCommand();
 

        /// <summary>
        /// Restores the window position and size saved by OnClosing. It then opens a file if a
        /// start-up path was stored in the application properties under "ArbitraryArgName".
        /// </summary>
        private void basic_settup_Loaded(object sender, RoutedEventArgs e)
        {
            //Window size remembering        
            System.Drawing.Point tmppos = DraveZa.Properties.Settings.Default.WindowLocation;
            // Position and size come from System.Drawing settings values. They are applied
            // unchanged, without checking that they still fall on a visible screen.
            Left = tmppos.X;
            Top = tmppos.Y;

            System.Drawing.Size tmpSize = DraveZa.Properties.Settings.Default.WindowSize;
            Width = tmpSize.Width;
            Height = tmpSize.Height;

            //check for startup arguments for opening the application for a specific file.
            if (Application.Current.Properties["ArbitraryArgName"] != null)
            {
                // The property value is turned into a string and handed to the manager's Open as a
                // file path.
                string filepath = Application.Current.Properties["ArbitraryArgName"].ToString();
                thisNodeManager.Open(filepath);
            }
        }

        /// <summary>
        /// Builds a Fluent context menu with a Delete item and a Rename item. Both read
        /// NodeTree.SelectedItem when clicked, not the item that was right-clicked.
        /// </summary>
        private Fluent.ContextMenu makeTreeContextMenu()
        {           
            Fluent.ContextMenu cm = new Fluent.ContextMenu();
            Fluent.MenuItem delete = new Fluent.MenuItem();
            delete.Header = "Delete";
            delete.Click += mDelete_Click;
            cm.Items.Add(delete);

            Fluent.MenuItem rename = new Fluent.MenuItem();
            rename.Header = "Rename";
            rename.Click += mRename_Click;
            cm.Items.Add(rename);
            return cm;
 

        }

        /// <summary>
        /// Renames a page. Node items carry PageNum -1, so the PageNum &gt; 0 check makes Rename do
        /// nothing for them.
        /// </summary>
        private void mRename_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is cast directly to NodeTreeItem, which assumes the tree contains only
            // NodeTreeItem objects.
            NodeTreeItem tmp = (NodeTreeItem)NodeTree.SelectedItem;
            if(tmp != null && tmp.PageNum > 0)
            {
                RenameScreen screen = new RenameScreen();
                // ShowDialog returns a nullable bool, so comparing with true treats both Cancel
                // and a closed dialog as "no rename".
                if(screen.ShowDialog() == true)
                {
                    // The tree header and the canvas model title are both set to the typed text.
                    // The reorder passes later overwrite any title that contains "Page" with "Page
                    // N".
                    tmp.Header = screen.Comment.Text;
                    thisNodeManager.Nodes[tmp.NodeNum].NodePages[tmp.PageNum].canVMod.Title= screen.Comment.Text;
                }
            }

        }

        /// <summary>
        /// Deletes a page (PageNum &gt;= 0) or a whole node. For a node, its number is taken from
        /// the tree item's NodeNum, so the header text does not matter. Afterwards
        /// the remaining pages are renumbered to the tree order.
        /// </summary>
        private void mDelete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no tree item is selected. Otherwise the header is shown in a
            // Yes/No confirmation first.
            NodeTreeItem tmp = (NodeTreeItem)NodeTree.SelectedItem;
            if (tmp != null)
            {
                MessageBoxResult deleteResult = MessageBox.Show("Do you really want to delete " + tmp.Header + "?", "Delete Confirmation", MessageBoxButton.YesNo);
                if(deleteResult == MessageBoxResult.Yes)
                {
                    if (tmp.PageNum >=0)
                    {
                        // The canvas is looked up before the tree item is removed. This uses the
                        // item's current NodeNum and PageNum, which must still be valid keys in
                        // the manager.
                        DraveZa.View.DesignerCanvas.DesignerCanvas tmpc = thisNodeManager.Nodes[tmp.NodeNum].NodePages[tmp.PageNum];
                        ((NodeTreeItem)tmp.Parent).Items.Remove(tmp);
                        // Removes the page from the manager after it has been taken out of its
                        // parent node's Items.
                        thisNodeManager.deleteCanvas(tmpc);
                    }
                    else
                    {
                        // A node item (PageNum -1) is a top-level tree entry, so it is removed
                        // from NodeTree.Items directly instead of from a parent.
                        NodeTree.Items.Remove(tmp);
                        int nodenum = tmp.NodeNum;
                        Node tnode = thisNodeManager.Nodes[nodenum];
                        thisNodeManager.deleteNode(tnode);                       
                    }
                    // Closes the gap left by the deletion. For example, deleting page 2 of pages
                    // 1, 2, 3 leaves keys 1 and 3, which are renumbered to 1 and 2 in tree order.
                    matchPageOrderToTreeNodes();
                }
            }
        }

        /// <summary>
        /// Right-clicking does not select a TreeViewItem by default. This walks up the visual tree
        /// from the clicked element to the nearest NodeTreeItem and selects and focuses it, so the
        /// context menu acts on the clicked entry.
        /// </summary>
        private void treeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tvi = new NodeTreeItem(-1,-1);

            UIElement treeViewItem = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            // The loop stops either at a NodeTreeItem or when it runs out of parents. If it runs
            // out, parent is null and the current selection is kept.
            while (treeViewItem != null && !(treeViewItem is NodeTreeItem))
            {
                treeViewItem = VisualTreeHelper.GetParent(treeViewItem) as UIElement;
            }

            NodeTreeItem parent = treeViewItem as NodeTreeItem;

            if (parent != null)
            {
                parent.IsSelected = true;
                parent.Focus();
            }
        }

       
        /// <summary>
        /// Builds tree entries from the manager: one "PCC4" item per node, with one child per page
        /// headed by its canvas title.
        /// </summary>
        public void addNodesToTree()
        {
            foreach (int nodeNum in thisNodeManager.Nodes.Keys)
            {
                NodeTree.Items.Clear();

                NodeTreeItem tmpNode = new NodeTreeItem(nodeNum, -1);
                tmpNode.Header = "PCC4";

                // Page numbers are probed from 1 up to NodePages.Count, and ContainsKey skips
                // numbers that are missing. Only keys within that range are added, so the tree
                // expects pages numbered 1..Count. With keys {1, 3} and a count of 2, only page 1
                // is listed.
                for (int i = 1; i < thisNodeManager.Nodes[nodeNum].NodePages.Count +1; i++)
                {
                    if (thisNodeManager.Nodes[nodeNum].NodePages.ContainsKey(i))
                    {
                        NodeTreeItem tpage = new NodeTreeItem(nodeNum, i);
                        tpage.Header = thisNodeManager.Nodes[nodeNum].NodePages[i].canVMod.Title;
                        if (!tmpNode.Items.Contains(tpage))
                        {
                            tmpNode.Items.Add(tpage);
                        }
                    }
                }
                if (!NodeTree.Items.Contains(tmpNode))
                {
                    NodeTree.Items.Add(tmpNode);
                }
                // Expands the node and all of its pages so every page is visible in the tree.
                tmpNode.ExpandSubtree();
            }
            
        }

        /// <summary>
        /// Renumbers each node's pages to follow tree order. The manager's pages are sorted by
        /// their current key, and the i-th tree child gives the i-th sorted canvas page number i+1.
        /// The pairing is by position, not by the tree item's own PageNum, so it assumes the sorted
        /// key order already matches the tree order. Keys {1, 3, 4} become 1, 2, 3.
        /// </summary>
        public void matchPageOrderToTreeNodes()
        {
            //Step 1 get all the nodes in the tree view one by one.
            foreach(NodeTreeItem node in NodeTree.Items)
            {
                //Skip over any nodes that have not pages.
                if(node.Items.Count > 0)
                {
                    //Get the same node from the manager
                    List<DraveZa.View.DesignerCanvas.DesignerCanvas> pages = new List<DraveZa.View.DesignerCanvas.DesignerCanvas>();
                    // Keys are copied to a list and sorted, because Dictionary key order is not
                    // guaranteed to be numeric.
                    List<int> pagelist = thisNodeManager.Nodes[node.NodeNum].NodePages.Keys.ToList();
                    pagelist.Sort();
                    
                    foreach (int page in pagelist)
                    {
                        pages.Add((thisNodeManager.Nodes[node.NodeNum].NodePages[page]));
                    }
                    //reindex the pages based on the index
                    foreach(NodeTreeItem page in node.Items)
                    {
                        int newindex = node.Items.IndexOf(page) +1;
                        // pages has as many entries as the node has pages, so this index assumes
                        // the tree has no more children than the manager has canvases for that
                        // node.
                        pages[newindex-1].canVMod.Page = newindex;
                        page.PageNum = newindex;
                        // Only headers that contain "Page" anywhere are treated as default names
                        // and rewritten to the new number. Custom titles without that word are
                        // kept.
                        if (page.Header.ToString().Contains("Page"))
                        {
                            page.Header = "Page " + page.PageNum;
                            pages[newindex - 1].canVMod.Title = "Page " + page.PageNum;
                        }
                    }
                    //clear the nodemanages nodepages
                    thisNodeManager.Nodes[node.NodeNum].NodePages = new Dictionary<int, DraveZa.View.DesignerCanvas.DesignerCanvas>();
                    foreach(var page in pages)
                    {
                        // Each canvas goes back in under its own canVMod.Node and new Page. Add
                        // throws if two canvases end up with the same page number.
                        thisNodeManager.Nodes[page.canVMod.Node].NodePages.Add(page.canVMod.Page, page);
                    }
                }
            }
        }
        /// <summary>
        /// Renumbers pages from tree order in three passes: set each page number from its tree
        /// position, rebuild each node's dictionary under the new numbers, then rewrite default
        /// "Page N" titles. Unlike matchPageOrderToTreeNodes, each canvas is found through its tree
        /// item's own PageNum.
        /// </summary>
        public void reorderPages()
        {
            foreach (NodeTreeItem node in NodeTree.Items)
            {
                //Skip over any nodes that have not pages.
                if (node.Items.Count > 0)
                {
                    //reindex the pages based on the index
                    foreach (NodeTreeItem page in node.Items)
                    {
                        int newindex = node.Items.IndexOf(page) + 1;
                        // The canvas is looked up under its old key before PageNum changes. The
                        // dictionary is still keyed by the old numbers until the second pass.
                        thisNodeManager.Nodes[page.NodeNum].NodePages[page.PageNum].canVMod.Page = newindex;
                        page.PageNum = newindex;
                    }
                }
            }
            //get the numbers sorted
            foreach (NodeTreeItem node in NodeTree.Items)
            {
                //Skip over any nodes that have not pages.
                if (node.Items.Count > 0)
                {
                    List<DraveZa.View.DesignerCanvas.DesignerCanvas> pages = new List<DraveZa.View.DesignerCanvas.DesignerCanvas>();

                    // Gathers every canvas of the node, whose canVMod.Page values are already the
                    // new numbers, before the dictionary is replaced.
                    foreach (int page in thisNodeManager.Nodes[node.NodeNum].NodePages.Keys)
                    {
                        pages.Add((thisNodeManager.Nodes[node.NodeNum].NodePages[page]));
                    }
                    //clear the nodemanages nodepages
                    thisNodeManager.Nodes[node.NodeNum].NodePages = new Dictionary<int, DraveZa.View.DesignerCanvas.DesignerCanvas>();
                    foreach (var page in pages)
                    {
                        // The indexer is used instead of Add, so if two canvases share a page
                        // number the later one silently replaces the earlier one instead of
                        // throwing.
                        thisNodeManager.Nodes[page.canVMod.Node].NodePages[page.canVMod.Page] = page;
                    }
                }
            }
            //Update the welcome tabs and the tree names
            foreach (NodeTreeItem node in NodeTree.Items)
            {
                //Skip over any nodes that have not pages.
                if (node.Items.Count > 0)
                {
                    // Runs after the rebuild because it looks up canvases by the updated PageNum.
                    foreach (NodeTreeItem page in node.Items) //recorrect welcome tabs
                    {
                        if (page.Header.ToString().Contains("Page"))
                        {
                            page.Header = "Page " + page.PageNum;
                            thisNodeManager.Nodes[page.NodeNum].NodePages[page.PageNum].canVMod.Title = "Page " + page.PageNum;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Renumbers pages for a drag within one node, before the tree order itself changes. Pages
        /// between the old and new slots shift by one, and the moved page takes the freed number.
        /// Only the node whose Items contain targetItem, and only when it is moving's own node, is
        /// changed.
        /// </summary>
        public void reorderPages(NodeTreeItem moving, int tarindex, NodeTreeItem targetItem,RelativeInsertPosition position)
        {
            //lets find the parents
            foreach (NodeTreeItem node in NodeTree.Items)
            {
                // Finds the node that holds the drop target. Nodes without pages are skipped.
                if (node.Items.Count > 0 && node.Items.Contains(targetItem))
                {
                    // targetindex is zero-based, while page numbers start at 1, so the page at
                    // targetindex normally has number targetindex+1.
                    int targetindex = node.Items.IndexOf(targetItem);
                    //correct the other pages to the left of the moved page
                    if (position == RelativeInsertPosition.AfterTargetItem)
                    {
                        //Skip sections to make this as fast as possible.
                        if (targetindex + 1 + 1 != moving.PageNum)
                        {
                            //if the moving is inside the current node
                            if (node.NodeNum == moving.NodeNum)
                            {
                                // For a drop after the target: items below the target with a lower
                                // number than the moved page move up by one, and items at or above
                                // the target with a higher number move down by one. Moving page 4
                                // after page 1 (targetindex 0) changes pages 2 and 3 to 3 and 4,
                                // and the moved page becomes 2.
                                foreach (NodeTreeItem item in node.Items) //resort all the items  if the move is under, then all pages above the item should be renumbered up, with the latter in the order
                                {
                                    if (item.PageNum != moving.PageNum)
                                    {
                                        if (node.Items.IndexOf(item) > targetindex) // then its under the target
                                        {
                                            //if the page is before the move, then it should be placed below
                                            if (item.PageNum < moving.PageNum)
                                            {
                                                // The canvas is found under the item's current
                                                // number before that number is raised. Keys are
                                                // fixed later by rebuilding the dictionary.
                                                thisNodeManager.Nodes[item.NodeNum].NodePages[item.PageNum].canVMod.Page = item.PageNum + 1;
                                                item.PageNum = item.PageNum + 1;
                                            }
                                        }
                                        else
                                        {
                                            if (item.PageNum > moving.PageNum) //if its greater than the moving than its before the new spot.
                                            {
                                                thisNodeManager.Nodes[item.NodeNum].NodePages[item.PageNum].canVMod.Page = item.PageNum - 1;
                                                item.PageNum = item.PageNum - 1;
                                            }
                                        }
                                    }
                                }

                                //fix the moved page, The index starts at 0 but the Page starts as 1, so add 2
                                if (targetindex + 1 < moving.PageNum)
                                {
                                    thisNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetindex + 1 + 1;
                                    moving.PageNum = targetindex + 1 + 1;
                                }
                                else
                                {
                                    thisNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetindex + 1;
                                    moving.PageNum = targetindex + 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Skip sections to make this as fast as possible.
                        if (targetindex + 1 != moving.PageNum)
                        {
                            //if the moving is inside the current node
                            if (node.NodeNum == moving.NodeNum)
                            {
                                // Moving page 4 before page 2 (targetindex 1) raises pages 2 and 3
                                // to 3 and 4, and the branch below gives the moved page number 2.
                                foreach (NodeTreeItem item in node.Items) //resort all the items  if the move is under, then all pages above the item should be renumbered up, with the latter in the order
                                {
                                    if (item.PageNum != moving.PageNum)
                                    {
                                        if (node.Items.IndexOf(item) >= targetindex) // then its under the target
                                        {
                                            
                                            //if the page is before the move, then it should be placed below
                                            if (item.PageNum < moving.PageNum)
                                            {
                                                thisNodeManager.Nodes[item.NodeNum].NodePages[item.PageNum].canVMod.Page = item.PageNum + 1;
                                                item.PageNum = item.PageNum + 1;
                                            }
                                        }
                                        else
                                        {
                                            if (item.PageNum > moving.PageNum) //if its greater than the moving than its before the new spot.
                                            {
                                                thisNodeManager.Nodes[item.NodeNum].NodePages[item.PageNum].canVMod.Page = item.PageNum - 1;
                                                item.PageNum = item.PageNum - 1;
                                            }
                                        }
                                    }
                                }

                                //fix the moved page
                                if (targetindex + 1 < moving.PageNum)
                                {
                                    thisNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetindex + 1;
                                    moving.PageNum = targetindex + 1;
                                }
                                else
                                {
                                    thisNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetindex;
                                    moving.PageNum = targetindex;
                                }
                            }
                        }
                    }
                }
            }
            //get the numbers sorted

            List<DraveZa.View.DesignerCanvas.DesignerCanvas> pages = new List<DraveZa.View.DesignerCanvas.DesignerCanvas>();

            // Only moving's node is rebuilt, since that is the only node whose numbers can have
            // changed above.
            foreach (int page in thisNodeManager.Nodes[moving.NodeNum].NodePages.Keys)
            {
                pages.Add((thisNodeManager.Nodes[moving.NodeNum].NodePages[page]));
            }
            //clear the nodemanages nodepages
            thisNodeManager.Nodes[moving.NodeNum].NodePages = new Dictionary<int, DraveZa.View.DesignerCanvas.DesignerCanvas>();
            foreach (var page in pages)
            {
                // The indexer rebuilds the keys from the new canVMod.Page values. If two canvases
                // end up with the same number, the later one silently replaces the earlier.
                thisNodeManager.Nodes[page.canVMod.Node].NodePages[page.canVMod.Page] = page;
            }
            
			//Update the welcome tabs and the tree names
            foreach (NodeTreeItem node in NodeTree.Items)
            {
                //Skip over any nodes that have not pages.
                if (node.Items.Count > 0)
                {
                    foreach (NodeTreeItem page in node.Items) //recorrect welcome tabs
                    {
                        // Same rule as in the other passes: only headers that contain "Page" are
                        // renamed to match the new number.
                        if (page.Header.ToString().Contains("Page"))
                        {
                            page.Header = "Page " + page.PageNum;
                            thisNodeManager.Nodes[page.NodeNum].NodePages[page.PageNum].canVMod.Title = "Page " + page.PageNum;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the given page in a new document tab unless a tab for that node and page is
        /// already open. Unlike the int overload, it does not select an existing tab.
        /// </summary>
        public void openTab(string node, string page)
        {
            App tmpWindow = App.Instance;
            // Convert.ToInt16 throws on text that is not numeric or is outside -32768..32767. The
            // exception is not caught here.
            int nodenum = Convert.ToInt16(node);
            int pagenum = Convert.ToInt16(page);
            bool open = true;
            // Open tabs are found by scanning the StartWindow's CanvasPane and comparing each
            // document's node and page numbers.
            foreach(CanvasDocument doc in tmpWindow.StartWindow.CanvasPane.Children)
            {
                if (doc.NodeNumber == nodenum && doc.PageNumber == pagenum)
                    open = false;
            }
            //once verified that its not open, open it.
            if (open)
            {
                // The canvas must exist in the manager under these keys, otherwise the dictionary
                // lookup throws KeyNotFoundException.
                DraveZa.View.DesignerCanvas.DesignerCanvas tmpCanvas = thisNodeManager.Nodes[nodenum].NodePages[pagenum];
                CanvasDocument tmpDoc = thisNodeManager.addTab(tmpCanvas);
                // colorOffpages is called after each new tab is added, and the new tab is then
                // selected.
                thisNodeManager.colorOffpages();
                tmpDoc.IsSelected = true;

            }
        }
        /// <summary>
        /// Same as the string overload, but takes numbers directly and selects the tab if it is
        /// already open.
        /// </summary>
        public void openTab(int node, int page)
        {
            App tmpWindow = App.Instance;
            bool open = true;
            foreach (CanvasDocument doc in tmpWindow.StartWindow.CanvasPane.Children)
            {
                if (doc.NodeNumber == node && doc.PageNumber == page)
                {
                    open = false;
                    doc.IsSelected = true;
                }
            }
            //once verified that its not open, open it.
            if (open)
            {
                DraveZa.View.DesignerCanvas.DesignerCanvas tmpCanvas = thisNodeManager.Nodes[node].NodePages[page];
                CanvasDocument tmpDoc = thisNodeManager.addTab(tmpCanvas);
                thisNodeManager.colorOffpages();
                tmpDoc.IsSelected = true;

            }
        }

        #region CommandBindings
        /// <summary>
        /// Closes the Backstage, calls NodeManager.PreloadTabs on this window's CanvasPane, and
        /// then hands the command to the manager's Print.
        /// </summary>
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            closeBackstage();
            // PreloadTabs is static and is given this window's pane, not the manager instance.
            NodeManager.PreloadTabs(CanvasPane);
            thisNodeManager.Print(sender, e);
        }

        /// <summary>
        /// Ribbon click handler. It closes the Backstage and asks the manager for its report
        /// printout.
        /// </summary>
        private void PrintReport(object sender, RoutedEventArgs e)
        {
            closeBackstage();
            thisNodeManager.PrintReport();
        }

        /// <summary>
        /// Saves the window geometry, then asks about unsaved changes. The geometry is written even
        /// when the close is then cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            DraveZa.Properties.Settings.Default.WindowLocation = new System.Drawing.Point(Convert.ToInt32(Left), Convert.ToInt32(Top));
            if (WindowState == WindowState.Normal)
            {
                // Width and Height are read only in the Normal state. When maximized or minimized,
                // RestoreBounds supplies the normal size, so a maximized window reopens at its
                // previous normal size.
                DraveZa.Properties.Settings.Default.WindowSize = new System.Drawing.Size(Convert.ToInt32(Width), Convert.ToInt32(Height));
            }
            else
            {
                DraveZa.Properties.Settings.Default.WindowSize = new System.Drawing.Size(Convert.ToInt32(RestoreBounds.Size.Width), Convert.ToInt32(RestoreBounds.Size.Height));
            }
            // Settings.Save persists the location and size so basic_settup_Loaded can read them at
            // the next start.
            DraveZa.Properties.Settings.Default.Save();

            // Asks only when DrawFileInfo.ChangesMade is set. Yes saves, No closes without saving,
            // and Cancel sets e.Cancel so the window stays open.
            if (DrawFileInfo.ChangesMade == true)
            {
                MessageBoxResult result = MessageBox.Show(this, "You have not saved your changes.  Would you like to Save?",
                    "Changes not Saved", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    //set the filename to existing
                    thisNodeManager.Save(false, "");
                }
                else if (result == MessageBoxResult.No)
                {

                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
            // base.OnClosing runs last so the Closing event sees the final value of e.Cancel.
            base.OnClosing(e);
        }

        /// <summary>
        /// After the window has closed, shuts down any examiner session and then the whole
        /// application, so other open windows do not keep the process running.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();

            //This means you need to check for windows that are not using the Main window
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Closes the Fluent ribbon's Backstage menu if it is the ribbon's menu, so it is no longer
        /// open while the command runs.
        /// </summary>
        private void closeBackstage()
        {
            Backstage bs = myRibbon.Menu as Backstage;
            if (bs != null)
                bs.IsOpen = false;
        }

        /// <summary>
        /// Closes the Backstage and passes Save As to the manager. Whether it can run was decided
        /// by the manager's Save_Enabled.
        /// </summary>
        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            closeBackstage();
            thisNodeManager.SaveAs_Executed(sender, e);
        }
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            closeBackstage();
            thisNodeManager.Save_Executed(sender, e);
        }

        /// <summary>
        /// After opening, matchPageOrderToTreeNodes renumbers each node's pages to follow tree
        /// order.
        /// </summary>
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            closeBackstage();
            // If checkForExaminer reports a session, closeExandWW is called before the new file is
            // loaded.
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();
            thisNodeManager.Open_Executed(sender, e);
            matchPageOrderToTreeNodes();
        }
        /// <summary>
        /// Same order as Open_Executed, but the tree renumbering step is not done afterwards.
        /// </summary>
        private void OpenPCC3_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            closeBackstage();
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();
            thisNodeManager.OpenPCC3_Executed(sender, e);
        }
    /// <summary>
    /// Runs only when a Blockware version is set and at least one node has pages. It then builds a
    /// second NodeManager, stored on App.Instance, for the other file and compares the two
    /// managers.
    /// </summary>
    private void compare_Executed(object Sender, ExecutedRoutedEventArgs e)
    {
      if(DrawFileInfo.BlockwareVersion != null && thisNodeManager.Nodes.Count >0)
      {
        bool hasPages = false;
        // The loop does not stop at the first node with pages; it only records whether any node
        // has one.
        foreach(int node in thisNodeManager.Nodes.Keys)
        {
          if (thisNodeManager.Nodes[node].NodePages.Count > 0)
            hasPages = true;
        }
        if (hasPages)
        {
          // A new manager replaces any earlier compare manager each time the command runs.
          App.Instance.compareNodeManager = new NodeManager();
          App.Instance.compareNodeManager.OpenCompare();
          Compare.Compare2files(thisNodeManager, App.Instance.compareNodeManager);
        }
      }
    }
    /// <summary>
    /// Enables Compare whenever the manager has any node. The stricter page and version checks
    /// happen in compare_Executed.
    /// </summary>
    internal void compare_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      if (thisNodeManager.Nodes.Count > 0)
        e.CanExecute = true;
      else
        e.CanExecute = false;
    }
    #endregion

    #region Util
    /// <summary>
    /// Starts a new drawing. With unsaved changes it asks Yes/No/Cancel; without them it goes
    /// straight to the Blockware version prompt. A reset clears the manager, the file name and the
    /// dates, then adds one empty tab.
    /// </summary>
    private void New_PCC4_Click(object sender, RoutedEventArgs e)
        {
            closeBackstage();
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();
            if (DrawFileInfo.ChangesMade == true)
            {
                MessageBoxResult result = MessageBox.Show(this, "You have not saved your changes.  Would you like to Save?",
                    "Changes not Saved", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    //set the filename to existing
                    thisNodeManager.Save(false, "");

                    //Prompt button for Block Ware version selection... based on this date.
                    if (thisNodeManager.openBlockwareVersion()) //if you select the Canvas as the BW drawing then we need to skip all the rest
                    {
                        thisNodeManager.cleanupNodeManager();
                        DrawFileInfo.ChangesMade = false;
                        DrawFileInfo.FileName = null;

                        // The made and revised dates are both set to today's date, formatted as a
                        // short date in the current culture.
                        DateTime tmpDate = DateTime.Now.Date;
                        DrawFileInfo.MadeOnDate = tmpDate.ToShortDateString();
                        DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                        // With FileName null, the title bar shows only "PCC4-Draw".
                        changeTitleBar();
                        //Add one canvas and open it up.
                        thisNodeManager.addTab();
                    }
                    else
                    {
                        DrawFileInfo.ChangesMade = true;
                            changeStatus("");
                    }
                }

                else if (result == MessageBoxResult.No)
                {
                    //No save changes, so start a new file 
                    //Prompt button for Block Ware version selection... based on this date.
                    thisNodeManager.openBlockwareVersion();
                    thisNodeManager.cleanupNodeManager();
                    DrawFileInfo.ChangesMade = false;
                    DrawFileInfo.FileName = null;

                    DateTime tmpDate = DateTime.Now.Date;
                    DrawFileInfo.MadeOnDate = tmpDate.ToShortDateString();
                    DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                    changeTitleBar();
                    //Add one canvas and open it up.
                    thisNodeManager.addTab();
                }

                else if (result == MessageBoxResult.Cancel)
                {
                    // Cancel leaves the current drawing as it is, sets ChangesMade to true and
                    // clears the status text.
                    DrawFileInfo.ChangesMade = true;
                    changeStatus("");
                }
            }
            else
            {
                //No save changes, so start a new file 
                //prompt for the blockwarve du
                if (thisNodeManager.openBlockwareVersion())
                {
                    thisNodeManager.cleanupNodeManager();
                    DrawFileInfo.FileName = null;

                    DateTime tmpDate = DateTime.Now.Date;
                    DrawFileInfo.MadeOnDate = tmpDate.ToShortDateString();
                    DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                    changeTitleBar();
                    //Add one canvas and open it up.
                    thisNodeManager.addTab();
                }
                else
                {
                    DrawFileInfo.ChangesMade = true;
                    changeStatus("");
                }
            }
        }
        /// <summary>
        /// Factory-only ribbon action, shown only in factory mode. It closes the Backstage and
        /// calls the manager's generateStuff.
        /// </summary>
        private void GenBlockDef_Click(object sender, RoutedEventArgs e)
        {
            closeBackstage();
            thisNodeManager.generateStuff();
        }

        /// <summary>
        /// Opens the serial-number form without a modal dialog, so the main window stays usable.
        /// </summary>
        private void GenSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            closeBackstage();
            SerialNumForm form = new SerialNumForm();
            form.Show();
        }
        private void upload_Click(object sender, RoutedEventArgs e)
        {
            //Close VmodFile temporarily so ww can write the file
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();
            // Called only after any examiner session has been closed above.
            thisNodeManager.uploadCurrentConfig();
        }

        private void download_Click(object sender, RoutedEventArgs e)
        {
            //Close VmodFile temporarily so ww can write the file
            if (thisNodeManager.checkForExaminer())
                thisNodeManager.closeExandWW();
            thisNodeManager.downloadConfig();
        }
        #endregion

        private void toggleLiveValues_Click(object sender, RoutedEventArgs e)
        {
            // Passes the live-values toggle to the manager's enterExamineMode.
            thisNodeManager.enterExamineMode();
        }

        private void toggleConnMerge_Click(object sender, RoutedEventArgs e)
        {
            // Passes the connector merge toggle to the manager.
            thisNodeManager.togglecloseOffpagesMode();
        }

        private void openPanelSettings_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.openPanelSettings();

        }
    private void openModbusSettings_Click(object sender, RoutedEventArgs e)
    {
      thisNodeManager.openModbusSettings();
    }
    private void runErrorCheck_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.runErrorCheck();
        }

        

        private void exportOitTag_Click(object sender, RoutedEventArgs e)
        {
            thisNodeManager.exportOitTags();
        }

        #region StatusBar & TitleBar data
        /// <summary>
        /// Puts only the file name, without its folder, after "PCC4-Draw : ". With no file name the
        /// title is just "PCC4-Draw".
        /// </summary>
        public void changeTitleBar()
        {
            if(DrawFileInfo.FileName != null)
            {
                string file = Path.GetFileName(DrawFileInfo.FileName);
                this.Title = "PCC4-Draw : " + file;
            }
            else
                this.Title = "PCC4-Draw";
        }

        /// <summary>
        /// Updates both the property and the status bar text block, because the property alone does
        /// not refresh the UI.
        /// </summary>
        public void changeStatus(string status)
        {
            StatusString = status;
            StatusTB.Text = status;
        }

        /// <summary>
        /// Setting nextBlockNumber first fires its handler with the new next value and the old
        /// increment. Setting blockIncrement then fires again with both new values, so the manager
        /// ends up with the pair that was passed in.
        /// </summary>
        public void updateNextBlockandIncrement(int next, int incr)
        {
            nextBlockNumber.Text = next.ToString();
            blockIncrement.Text = incr.ToString();
        }

        /// <summary>
        /// Parses both boxes on each edit. Text that is empty, not numeric or out of range throws,
        /// and the exception is swallowed, so a half-typed value leaves the manager unchanged.
        /// </summary>
        private void blockIncrement_textchanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The next block number is parsed with ToUInt16 here, so values above 65535 or
                // below 0 are rejected. The other handler uses ToInt32.
                thisNodeManager.updateNextblockandIncrement(Convert.ToUInt16(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Accepts only non-negative numbers. For a negative entry the box is reset to the viewed
        /// node's nextBlocknum. Setting Text raises TextChanged again, so this handler runs a
        /// second time with the restored value and passes it to the manager.
        /// </summary>
        private void nextblocknum_textchanged(object sender, TextChangedEventArgs e)
        {
            //block number is used by # block, NextBlock.cs, and NodeManager.cs
            try
            {
                if (Convert.ToInt32(nextBlockNumber.Text) >= 0)
                {
                    thisNodeManager.updateNextblockandIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                }
                else
                    nextBlockNumber.Text = thisNodeManager.CurrentlyviewedNode.nextBlocknum.ToString();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Points the ribbon buttons and key bindings at the newly selected page's canvas. Routed
        /// commands such as copy and paste then act on that page, whatever control has keyboard
        /// focus.
        /// </summary>
        public void updateCommandBindings(CanvasDocument newSelected)
        {
            DraveZa.View.DesignerCanvas.DesignerCanvas tmp = newSelected.thisCanvas;

            buttonPaste.CommandTarget = tmp;
            pasteKey.CommandTarget = tmp;

            buttonCopy.CommandTarget = tmp;
            copyKey.CommandTarget = tmp;

            buttonCut.CommandTarget = tmp;
            cutKey.CommandTarget = tmp;

            buttonDelete.CommandTarget = tmp;
            delKey.CommandTarget = tmp;

            buttonAL.CommandTarget = tmp;
            buttonHC.CommandTarget = tmp;

            buttonAR.CommandTarget = tmp;
            buttonAT.CommandTarget = tmp;

            buttonVC.CommandTarget = tmp;
            buttonAB.CommandTarget = tmp;

            buttonDH.CommandTarget = tmp;
            buttonDV.CommandTarget = tmp;

            buttonGP.CommandTarget = tmp;
            buttonUG.CommandTarget = tmp;
            buttonBF.CommandTarget = tmp;

            buttonBTF.CommandTarget = tmp;
            buttonSB.CommandTarget = tmp;
            buttonSTB.CommandTarget = tmp;
        }

        /// <summary>
        /// Finds the selected document in CanvasPane. If more than one reports IsSelected, the last
        /// one in child order wins. When none is selected, nothing is updated.
        /// </summary>
        public void Document_selectionChanged(object sender, EventArgs e)
        {
            //Need to find the selected one
            CanvasDocument tmp = null;
            foreach (CanvasDocument newSelected in CanvasPane.Children)
            {
                if (newSelected.IsSelected == true)
                {
                    tmp = (CanvasDocument)newSelected;
                }
            }
            if (tmp != null)
            {
                // The manager is told which page is now being viewed before the command targets
                // are moved to its canvas.
                thisNodeManager.updateViewed(tmp);

                updateCommandBindings(tmp);
            }
        }
        #endregion

        /// <summary>
        /// Each click opens a new, non-modal FindandReplace window that works on the shared
        /// manager.
        /// </summary>
        private void buttonFind_Click(object sender, RoutedEventArgs e)
        {
             FindandReplace searching = new FindandReplace(thisNodeManager);
             searching.Show();
        }

        private void findAllBlocks(object sender, RoutedEventArgs e)
        {
            // The window is shown before the search is started, so the results appear in a visible
            // window.
            FindandReplace searching = new FindandReplace(thisNodeManager);
            searching.Show();
            searching.FindAllBlocksClicked();
        }

        private void findAllTags(object sender, RoutedEventArgs e)
        {
            FindandReplace searching = new FindandReplace(thisNodeManager);
            searching.Show();
            searching.FindAllTagsClicked();
        }
        private void buttonNewTab_Click(object sender, RoutedEventArgs e)
        {
            // Adds a new page tab through the manager.
            thisNodeManager.addTab();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // The About page needs node data, so it opens only when the manager holds at least one
            // node, and is shown modally.
            if (thisNodeManager.Nodes.Count > 0)
            {
                AboutPage about = new AboutPage(thisNodeManager);
                about.ShowDialog();
            }

        }

        /// <summary>
        /// Opens the editor's About dialog modally. It takes no manager data, so it works even with
        /// no file open.
        /// </summary>
        private void Draw_About_Click(object sender, RoutedEventArgs e)
        {
            DrawAboutPage about = new DrawAboutPage();
            about.ShowDialog();
        }

    }
}
