/*
 * Runs the main drawing window. It sends ribbon, backstage, keyboard and tree events to the view
 * model's PCC4 and FSC node managers, and it keeps the node tree and each node's page dictionary
 * in step. It also talks to connected FSC hardware for live values, reads and writes. Most
 * handlers first find the selected CanvasDocument in CanvasPane and then branch on its canvas's
 * TargetController, so the active tab decides which manager acts. MatchPageOrderToTreeNodes and
 * ReorderPages renumber pages from the tree's order and rebuild NodePages under the new numbers,
 * while Highlight and ClearSelectedHighlight recolor items across every canvas of the App-level
 * managers. Window placement persists in user settings, and closing offers to save before the
 * application shuts down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using Microsoft.Win32;
using VelvaVio.FSCBufferObjects;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using System.Threading;
using VelvaVio.ViewModel;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using DesignerCanvas = VelvaVio.View.DesignerCanvas;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using VelvaVio.NewFileStructure.Connections;
using VelvaVio.NewFileStructure.Common;
using VelvaVio.View.Resources;
using NodeSelectPage = VelvaVio.FSCBufferObjects.NodeSelectPage;
using System.Xml.Linq;
using GongSolutions.Wpf.DragDrop;
using BelviLia;
using Fluent;
using ZoomAndPan;
using System.Printing;

namespace VelvaVio
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : RibbonWindow
    {
        /// <summary>
        /// Lets OpenTab(int, int) queue OpenT on the dispatcher with its two int arguments, through
        /// Dispatcher.BeginInvoke's delegate-plus-arguments overload.
        /// </summary>
        public delegate void openTabDel(int node, int page);


        /// <summary>
        /// Casts DataContext on every access. It is null until the constructor assigns the view
        /// model, and it throws InvalidCastException if DataContext is ever replaced by another
        /// type.
        /// </summary>
        private MainViewModel ViewModel => (MainViewModel)DataContext;

        public TestWindow()
        {
            InitializeComponent();

            // The view model copies the node managers the App made before this window.
            DataContext = new MainViewModel();
            // Must come after DataContext is set, because LoadRequiredFiles reads
            // ViewModel.FSCNodeManager. If the load fails, a message box appears and construction
            // carries on.
            LoadRequiredFiles();

            // Collapsed rather than Hidden, so outside factory mode the factory backstage tab
            // takes no space at all.
            btiFactory.Visibility = App.Instance.IsFactoryMode ? Visibility.Visible : Visibility.Collapsed;

            // Opening/Save/SaveAs
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, PrintShortcut_Executed));
            // Open and Print only open the backstage on the matching tab. Save and SaveAs go
            // straight to the view model without any backstage.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveShortcut_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAsShortcut_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenShortcut_Executed));

            // Undo and Redo act on the one stack kept on App.Instance, so they step through
            // actions from every tab, not only the visible one.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, UndoShortcut_Executed));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, RedoShortcut_Executed));
            // Ctrl+F opens Find, as the Find button does.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, Find_Click));

            // Increment next Block Number whenever a new block is added to a page
            nextBlockNumber.TextChanged += NextBlockNumber_TextChanged;
            // Each box's handler reads both boxes, so a change to either one sends the current
            // next-number and increment pair to the selected tab's manager.
            blockIncrement.TextChanged += BlockIncrement_TextChanged;
            // The menu is built once and shared by every tree item. Its Delete and Rename handlers
            // act on NodeTree.SelectedItem, which the right-click handler sets before the menu
            // opens.
            NodeTree.ContextMenu = BuildNodeTreeContextMenu();
            NodeTree.MouseRightButtonDown += NodeTree_MouseRightButtonDown;

            // Picking an error row highlights its item on the drawing. When the grid loses focus,
            // every highlight is reset again.
            errorGrid.SelectedCellsChanged += ErrorGrid_SelectedCellsChanged;
            errorGrid.LostFocus += ErrorGrid_LostFocus;
            // Window placement and any file named on the command line wait for Loaded, after the
            // view model and the required files are in place.
            Loaded += TestWindow_Loaded;
        }

        /// <summary>
        /// DrawFileInfo.FileName takes precedence over GlobalVariables.FileName. With neither set,
        /// the title is plain "VelvaVio". The window title and the status bar show the view
        /// model's Title and Status.
        /// </summary>
        public void ChangeTitleBar()
        {
            // Path.GetFileName keeps the extension, so a DrawFileInfo.FileName of
            // C:\jobs\site.pfsc gives the title "site.pfsc" followed by the fixed suffix.
            if (DrawFileInfo.FileName != null)
            {
                ViewModel.Title = Path.GetFileName(DrawFileInfo.FileName) + " - VelvaVio";
            }
            else if (GlobalVariables.FileName != null)
            {
                ViewModel.Title = Path.GetFileName(GlobalVariables.FileName) + " - VelvaVio";
            }
            else
            {
                ViewModel.Title = "VelvaVio";
            }
        }

        public void ChangeStatus(string status)
        {
            ViewModel.Status = status;
        }

        /// <summary>
        /// Each Text assignment raises TextChanged at once. The first raises
        /// NextBlockNumber_TextChanged while blockIncrement still holds its old text, so the
        /// manager briefly gets the new next-number with the old increment. The second assignment
        /// then sends the final pair.
        /// </summary>
        public void UpdateNextBlockandIncrement(int next, int incr)
        {
            nextBlockNumber.Text = next.ToString();
            blockIncrement.Text = incr.ToString();
        }

        /// <summary>
        /// Rebuilds the whole tree, PCC4 nodes first and then FSC nodes. Each node item has PageNum
        /// -1, and each page item carries its page key. The handlers tell nodes from pages by the
        /// sign of PageNum.
        /// </summary>
        public void AddNodesToTree()
        {
            NodeTree.Items.Clear();

            if (ViewModel.PCC44NodeManager != null)
            {
                foreach (int Nodenum in ViewModel.PCC44NodeManager.Nodes.Keys)
                {
                    // PageNum -1 marks a node-level item. Delete_Click treats PageNum >= 0 as a
                    // page, and Rename_Click only renames PageNum > 0.
                    NodeTreeItem NodeItem = new NodeTreeItem(Nodenum, -1, ControllerType.PCC4);
                    NodeItem.Header = "PCC4";
                    // Only keys 1 through NodePages.Count are probed, so the listing relies on
                    // pages numbered contiguously from 1. With keys {1,2,5}, Count is 3, so pages
                    // 1 and 2 are listed and page 5 never appears.
                    for (int key = 1; key < ViewModel.PCC44NodeManager.Nodes[Nodenum].NodePages.Count + 1; key++)
                    {
                        if (ViewModel.PCC44NodeManager.Nodes[Nodenum].NodePages.ContainsKey(key))
                        {
                            NodeTreeItem PageItem = new NodeTreeItem(Nodenum, key, ControllerType.PCC4);
                            PageItem.Header = ViewModel.PCC44NodeManager.Nodes[Nodenum].NodePages[key].canVMod.Title;
                            if (!NodeItem.Items.Contains(PageItem))//We could simplify this looking at the number of keys in the canvasses vs the keys in the nodetree component
                            {
                                NodeItem.Items.Add(PageItem);
                            }
                        }
                    }

                    if (!NodeTree.Items.Contains(NodeItem))
                    {
                        NodeTree.Items.Add(NodeItem);
                    }

                    // Expands the node so that all its page items show without a click.
                    NodeItem.ExpandSubtree();
                }

            }

            if (ViewModel.FSCNodeManager != null)
            {
                foreach (int Nodenum in ViewModel.FSCNodeManager.Nodes.Keys)
                {
                    NodeTreeItem NodeItem = new NodeTreeItem(Nodenum, -1, ControllerType.FSC);
                    // Delete_Click reads the FSC node number back out of this header, so the
                    // prefix and number written here have to keep this exact form.
                    NodeItem.Header = "FSC_Node " + Nodenum.ToString();
                    for (int key = 1; key < ViewModel.FSCNodeManager.Nodes[Nodenum].NodePages.Count + 1; key++)
                    {
                        if (ViewModel.FSCNodeManager.Nodes[Nodenum].NodePages.ContainsKey(key))
                        {
                            NodeTreeItem PageItem = new NodeTreeItem(Nodenum, key, ControllerType.FSC);
                            PageItem.Header = ViewModel.FSCNodeManager.Nodes[Nodenum].NodePages[key].canVMod.Title;
                            if (!NodeItem.Items.Contains(PageItem))//We could simplify this looking at the number of keys in the canvasses vs the keys in the nodetree component
                            {
                                NodeItem.Items.Add(PageItem);
                            }
                        }
                    }

                    if (!NodeTree.Items.Contains(NodeItem))
                    {
                        NodeTree.Items.Add(NodeItem);
                    }

                    NodeItem.ExpandSubtree();
                }
            }
        }

        /// <summary>
        /// Makes page numbers follow the tree. The n-th page item under a node, counting from 1,
        /// becomes page n in both its NodeTreeItem and its canvas's canVMod.Page. The node's
        /// NodePages is then rebuilt under those numbers. Callers run this after an open or a
        /// delete, so pages end up numbered 1..Count again.
        /// </summary>
        public void MatchPageOrderToTreeNodes()
        {
            if (this.ViewModel.PCC44NodeManager != null)
            {
                if (this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
                {
                    foreach (NodeTreeItem nodes in NodeTree.Items)
                    {
                        if (nodes.Items.Count > 0)
                        {
                            List<DesignerCanvas.DesignerCanvas> nodeList = new List<DesignerCanvas.DesignerCanvas>();
                            // Canvases are paired with tree items by position, not by identity:
                            // the i-th smallest page key goes with the i-th page item. With keys
                            // {2,5,9} and three page items, canvas 2 becomes page 1, canvas 5
                            // becomes page 2 and canvas 9 becomes page 3.
                            List<int> PageKeys = this.ViewModel.PCC44NodeManager.Nodes[nodes.NodeNum].NodePages.Keys.ToList();
                            PageKeys.Sort();
                            foreach (int key in PageKeys)
                            {
                                nodeList.Add(this.ViewModel.PCC44NodeManager.Nodes[nodes.NodeNum].NodePages[key]);
                            }

                            foreach (NodeTreeItem pages in nodes.Items)
                            {
                                int targetI = nodes.Items.IndexOf(pages) + 1;
                                nodeList[targetI - 1].canVMod.Page = targetI;
                                pages.PageNum = targetI;

                                // Only headers that still contain "Page" are rewritten. A page
                                // renamed to a custom title keeps that title in both the tree and
                                // the canvas, and only its number changes.
                                if (pages.Header.ToString().Contains("Page"))
                                {
                                    pages.Header = "Page " + pages.PageNum.ToString();
                                    nodeList[targetI - 1].canVMod.Title = "Page " + pages.PageNum.ToString();
                                }

                            }

                            // A fresh dictionary is filled instead of re-keying the old one in
                            // place, so a new number cannot clash with an old key still present.
                            // For example, when pages 1 and 2 trade places, both keys are free
                            // again in the new dictionary.
                            this.ViewModel.PCC44NodeManager.Nodes[nodes.NodeNum].NodePages = new Dictionary<int, DesignerCanvas.DesignerCanvas>();
                            foreach (DesignerCanvas.DesignerCanvas canvas in nodeList)
                            {
                                // Each canvas is stored under its own canVMod.Node and its new
                                // canVMod.Page. Dictionary.Add throws if two canvases end up with
                                // the same page number.
                                this.ViewModel.PCC44NodeManager.Nodes[canvas.canVMod.Node].NodePages.Add(canvas.canVMod.Page, canvas);
                            }
                        }
                    }
                }
            }

            if (this.ViewModel.FSCNodeManager != null)
            {
                if (this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                {
                    foreach (NodeTreeItem nodes in this.NodeTree.Items)
                    {
                        if (nodes.Items.Count > 0)
                        {
                            List<DesignerCanvas.DesignerCanvas> nodeList = new List<DesignerCanvas.DesignerCanvas>();
                            List<int> PageKeys = this.ViewModel.FSCNodeManager.Nodes[nodes.NodeNum].NodePages.Keys.ToList();
                            PageKeys.Sort();
                            foreach (int key in PageKeys)
                            {
                                nodeList.Add(this.ViewModel.FSCNodeManager.Nodes[nodes.NodeNum].NodePages[key]);
                            }

                            foreach (NodeTreeItem pages in nodes.Items)
                            {
                                int targetI = nodes.Items.IndexOf(pages) + 1;
                                // Unlike the PCC4 branch, a tree item with no canvas at its
                                // position is skipped here. It keeps its old PageNum, and the list
                                // is never read past its end.
                                if (nodeList.Count > targetI - 1)
                                {
                                    nodeList[targetI - 1].canVMod.Page = targetI;
                                    pages.PageNum = targetI;
                                    if (pages.Header.ToString().Contains("Page"))
                                    {
                                        pages.Header = "Page " + pages.PageNum.ToString();
                                        nodeList[targetI - 1].canVMod.Title = "Page " + pages.PageNum.ToString();
                                    }
                                }
                            }

                            // As in the PCC4 branch, the node gets a new dictionary, filled from
                            // the renumbered canvases so that old and new keys cannot collide.
                            this.ViewModel.FSCNodeManager.Nodes[nodes.NodeNum].NodePages = new Dictionary<int, DesignerCanvas.DesignerCanvas>();
                            foreach (DesignerCanvas.DesignerCanvas canvas in nodeList)
                            {
                                this.ViewModel.FSCNodeManager.Nodes[canvas.canVMod.Node].NodePages.Add(canvas.canVMod.Page, canvas);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers pages after a tree drag and drop. The other pages of the dragged page's node
        /// shift by one to close the old gap and open the new one, and the dragged page takes the
        /// slot beside targetItem. Then the dragged page's node dictionary is re-keyed and the
        /// "Page" headers are rewritten. Moves between different nodes change no numbers. Lookups
        /// run against the old NodePages keys until the rebuild, which works because each item is
        /// looked up by its number before that number changes.
        /// </summary>
        public void ReorderPages(NodeTreeItem moving, int tarindex, NodeTreeItem targetItem, RelativeInsertPosition position)
        {
            if (this.ViewModel.PCC44NodeManager != null)
            {
                if (this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
                {
                    foreach (NodeTreeItem nodes in NodeTree.Items)
                    {
                        if (nodes.Items.Count > 0)
                        {
                            if (nodes.Items.Contains(targetItem))
                            {
                                // targetI is the zero-based position of the drop target in its
                                // node. When the tree still matches the numbering, it holds page
                                // targetI + 1.
                                int targetI = nodes.Items.IndexOf(targetItem);
                                // Worked trace, pages 1 to 5, moving page 2 after page 4 (targetI
                                // 3): items at index 3 or below that are numbered above 2 drop by
                                // one (3→2, 4→3), page 5 stays put, and since 4 < 2 is false, page
                                // 2 becomes 4. The final order is 1, old 3, old 4, old 2, 5.
                                if (position == RelativeInsertPosition.AfterTargetItem)
                                {
                                    //we're moving the item, target I is a zero based index of where the target item will actually fall
                                    if (targetI + 1 + 1 != moving.PageNum && nodes.NodeNum == moving.NodeNum)
                                    {
                                        //move the pagenum on all the nodes falling between the two
                                        foreach (NodeTreeItem nodeitem in nodes.Items)
                                        {

                                            //except for the moving item, the actual item is also moving so that needs to be excluded
                                            if (nodeitem.PageNum != moving.PageNum)
                                            {
                                                // Items after the drop point that sit below the
                                                // moving page move up one. Moving page 4 after page
                                                // 1 (targetI 0) turns pages 2 and 3 into 3 and 4 and
                                                // leaves page 5 alone.
                                                if (nodes.Items.IndexOf(nodeitem) > targetI)
                                                {
                                                    if (nodeitem.PageNum < moving.PageNum)
                                                    {
                                                        this.ViewModel.PCC44NodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum + 1;
                                                        nodeitem.PageNum = nodeitem.PageNum + 1;
                                                    }
                                                    else
                                                    {

                                                    }
                                                }
                                                else
                                                {
                                                    // Items at or before the drop point that sit above
                                                    // the moving page move down one, which closes the
                                                    // gap the moving page leaves behind.
                                                    if (nodeitem.PageNum > moving.PageNum)
                                                    {
                                                        this.ViewModel.PCC44NodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum - 1;
                                                        nodeitem.PageNum = nodeitem.PageNum - 1;

                                                    }
                                                }

                                            }

                                        }
                                        //finally set the moving pagenumber to the correct value
                                        if (targetI + 1 < moving.PageNum)
                                        {
                                            // The page moves toward the front, so it takes the
                                            // slot right after the target. In the
                                            // page-4-after-page-1 trace it becomes page 2.
                                            this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1 + 1;
                                            moving.PageNum = targetI + 1 + 1;
                                        }
                                        else
                                        {
                                            // The page moves toward the back. The target has
                                            // already shifted down one, so the slot after it is
                                            // targetI + 1.
                                            this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1;
                                            moving.PageNum = targetI + 1;
                                        }


                                    }
                                    else
                                    {
                                        //do nothing, we're trying to move the item after itself or 1 before itself which doesn't actually move it
                                    }
                                }
                                else
                                {
                                    //BeforeTargetItem
                                    if (targetI + 1 != moving.PageNum && nodes.NodeNum == moving.NodeNum)
                                    {
                                        //move the pagenum on all the nodes falling between the two
                                        foreach (NodeTreeItem nodeitem in nodes.Items)
                                        {
                                            // Before-target trace, moving page 4 before page 2
                                            // (targetI 1): items from index 1 onward that sit
                                            // below 4 move up (2→3, 3→4), and the moving page
                                            // takes targetI + 1 = 2.
                                            if (nodeitem.PageNum != moving.PageNum)//except for the moving item, it's already accounted for
                                            {
                                                //shift every node up or down by 1, excluding the moving node
                                                if (nodes.Items.IndexOf(nodeitem) >= targetI)
                                                {
                                                    if (nodeitem.PageNum < moving.PageNum)
                                                    {
                                                        this.ViewModel.PCC44NodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum + 1;
                                                        nodeitem.PageNum = nodeitem.PageNum + 1;
                                                    }
                                                    else
                                                    {

                                                    }
                                                }
                                                else
                                                {
                                                    if (nodeitem.PageNum > moving.PageNum)
                                                    {
                                                        this.ViewModel.PCC44NodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum - 1;
                                                        nodeitem.PageNum = nodeitem.PageNum - 1;
                                                    }
                                                }

                                            }

                                        }

                                        //finally set the moving pagenumber to the correct value
                                        if (targetI + 1 < moving.PageNum)
                                        {
                                            // Moving toward the front: the moving page takes the
                                            // target's old number, targetI + 1.
                                            this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1;
                                            moving.PageNum = targetI + 1;
                                        }
                                        else
                                        {
                                            // Moving toward the back: the target has shifted down
                                            // one, so the moving page lands just before it, at
                                            // targetI. For example, page 2 moved before page 5
                                            // (targetI 4) becomes page 4.
                                            this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI;
                                            moving.PageNum = targetI;
                                        }
                                    }
                                    else
                                    {
                                        //do nothing, we're trying to move the item after itself or 1 before itself which doesn't actually move it
                                    }
                                }

                            }
                        }
                    }

                    //rebuild the page dictionary

                    List<DesignerCanvas.DesignerCanvas> nodeList = new List<DesignerCanvas.DesignerCanvas>();
                    // Only the moving page's node is re-keyed. Its canvases are collected and then
                    // stored under each one's updated canVMod.Page. Indexer assignment means that
                    // if two canvases share a number, only the one stored last remains.
                    foreach (int key in this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages.Keys)
                    {
                        nodeList.Add(this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages[key]);
                    }
                    this.ViewModel.PCC44NodeManager.Nodes[moving.NodeNum].NodePages = new Dictionary<int, DesignerCanvas.DesignerCanvas>();
                    foreach (DesignerCanvas.DesignerCanvas canvas in nodeList)
                    {
                        this.ViewModel.PCC44NodeManager.Nodes[canvas.canVMod.Node].NodePages[canvas.canVMod.Page] = canvas;
                    }

                    //fix all the headers
                    foreach (NodeTreeItem nodes in NodeTree.Items)
                    {
                        // Headers that contain "Page" are rewritten from each item's new PageNum,
                        // and the matching canvas title is set to the same text. This lookup uses
                        // the rebuilt dictionary, so it has to run after the re-keying above.
                        if (nodes.Items.Count > 0)
                        {
                            foreach (NodeTreeItem pages in nodes.Items)
                            {

                                if (pages.Header.ToString().Contains("Page"))
                                {
                                    pages.Header = "Page " + pages.PageNum.ToString();
                                    this.ViewModel.PCC44NodeManager.Nodes[pages.NodeNum].NodePages[pages.PageNum].canVMod.Title = "Page " + pages.PageNum.ToString();
                                }

                            }
                        }
                    }
                }

            }


            // Applies the same renumbering steps as the PCC4 branch to the FSC manager's pages.
            // The trace comments above hold here case for case.
            if(this.ViewModel.FSCNodeManager != null)
            {
                if(this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                {
                    foreach(NodeTreeItem nodes in NodeTree.Items)
                    {
                        if(nodes.Items.Count > 0)
                        {
                            if(nodes.Items.Contains(targetItem))
                            {
                                int targetI = nodes.Items.IndexOf(targetItem);
                                if(position == RelativeInsertPosition.AfterTargetItem)
                                {
                                    // targetI + 2 equal to the moving page means dropping right
                                    // after the page just before it, which leaves the order
                                    // unchanged. A moving item from another node also changes
                                    // nothing.
                                    if(targetI + 1 + 1 != moving.PageNum && nodes.NodeNum == moving.NodeNum)
                                    {
                                        foreach(NodeTreeItem nodeitem in nodes.Items)
                                        {
                                            if(nodeitem.PageNum != moving.PageNum)
                                            {
                                                if(nodes.Items.IndexOf(nodeitem) > targetI)
                                                {
                                                    if(nodeitem.PageNum < moving.PageNum)
                                                    {
                                                        this.ViewModel.FSCNodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum + 1;
                                                        nodeitem.PageNum = nodeitem.PageNum + 1;
                                                    }
                                                    else
                                                    {
                                                    
                                                    }
                                                }
                                                else
                                                {
                                                    if(nodeitem.PageNum > moving.PageNum)
                                                    {
                                                        this.ViewModel.FSCNodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum -1;
                                                        nodeitem.PageNum = nodeitem.PageNum - 1;
                                                    }
                                                }
                                            }
                                        }

                                        // Same rule as the PCC4 branch: a page moving toward the
                                        // front goes right after the target, and one moving toward
                                        // the back takes targetI + 1.
                                        if(targetI + 1 < moving.PageNum)
                                        {
                                            this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1+1;
                                            moving.PageNum = targetI + 1+1;
                                        }
                                        else
                                        {
                                            this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1;
                                            moving.PageNum = targetI + 1;
                                        }
                                        
                                    }
                                    else
                                    {
                                        //do nothing, we're trying to move the item after itself or 1 before itself which doesn't actually move it
                                    }
                                }
                                else
                                {
                                    //Before Target Item
                                    if(targetI + 1 != moving.PageNum && nodes.NodeNum == moving.NodeNum)
                                    {
                                        foreach(NodeTreeItem nodeitem in nodes.Items)
                                        {
                                            if(nodeitem.PageNum != moving.PageNum)
                                            {
                                                if(nodes.Items.IndexOf(nodeitem) >= targetI)
                                                {
                                                    if(nodeitem.PageNum < moving.PageNum)
                                                    {
                                                        this.ViewModel.FSCNodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum + 1;
                                                        nodeitem.PageNum = nodeitem.PageNum + 1;
                                                    }
                                                    else
                                                    {
                                                        
                                                    }
                                                }
                                                else
                                                {
                                                    if(nodeitem.PageNum > moving.PageNum)
                                                    {
                                                        this.ViewModel.FSCNodeManager.Nodes[nodeitem.NodeNum].NodePages[nodeitem.PageNum].canVMod.Page = nodeitem.PageNum - 1;
                                                        nodeitem.PageNum = nodeitem.PageNum - 1;
                                                    }
                                                }
                                            }
                                        }

                                        // The moving page takes targetI + 1 when it moves toward
                                        // the front, and targetI when it moves toward the back
                                        // past the shifted target.
                                        if(targetI+1 < moving.PageNum)
                                        {
                                            this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI + 1;
                                            moving.PageNum = targetI + 1;
                                        }
                                        else
                                        {
                                            this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages[moving.PageNum].canVMod.Page = targetI;
                                            moving.PageNum = targetI;
                                        }
                                    }
                                    else
                                    {
                                        //do nothing, we're trying to move the item after itself or 1 before itself which doesn't actually move it
                                    }
                                }
                            }
                        }
                    }

                    //rebuild the page dictionary

                    List<DesignerCanvas.DesignerCanvas> nodeList = new List<DesignerCanvas.DesignerCanvas>();
                    // Re-keys only the moving page's FSC node, with the same overwrite on equal
                    // numbers as in the PCC4 branch.
                    foreach(int key in this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages.Keys)
                    {
                        nodeList.Add(this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages[key]);
                    }
                    this.ViewModel.FSCNodeManager.Nodes[moving.NodeNum].NodePages = new Dictionary<int, DesignerCanvas.DesignerCanvas>();
                    foreach(DesignerCanvas.DesignerCanvas canvas in nodeList)
                    {
                        this.ViewModel.FSCNodeManager.Nodes[canvas.canVMod.Node].NodePages[canvas.canVMod.Page] = canvas;
                    }

                    //fix all the headers

                    foreach(NodeTreeItem nodes in NodeTree.Items)
                    {
                        if(nodes.Items.Count > 0)
                        {
                            foreach(NodeTreeItem pages in nodes.Items)
                            {
                                // As in the PCC4 branch, only default "Page" headers are
                                // renumbered, and the canvas title is kept equal to the tree
                                // header.
                                if(pages.Header.ToString().Contains("Page"))
                                {
                                    pages.Header = "Page " + pages.PageNum.ToString();
                                    this.ViewModel.FSCNodeManager.Nodes[pages.NodeNum].NodePages[pages.PageNum].canVMod.Title = "Page " + pages.PageNum.ToString();
                                }
                            }
                        }
                    }

                }

            }

            
            }

        /// <summary>
        /// Opens a tab for a node and page given as text, unless CanvasPane already holds a
        /// document for that pair. Convert.ToInt16 throws FormatException on text that is not a
        /// number and OverflowException outside -32768..32767.
        /// </summary>
        public void OpenTab(string node, string page)
        {
            App a = App.Instance;
            int num = Convert.ToInt16(node);
            int pagenum = Convert.ToInt16(page);

            bool opened = true;

            // Searches the StartWindow's pane held by App.Instance, not necessarily this
            // instance's CanvasPane. If a match is found, nothing is opened and the existing tab
            // is not selected.
            foreach(CanvasDocument c in a.StartWindow.CanvasPane.Children)
            {
                if (c.NodeNumber == num && c.PageNumber == pagenum)
                {
                    opened = false;
                }
            }

            if (opened)
            {
                // The two managers are checked separately, so a node and page present in both
                // would get a tab from each. Selecting the new tab brings it to the front.
                if (ViewModel.PCC44NodeManager != null && ViewModel.PCC44NodeManager.Nodes.ContainsKey(num) && ViewModel.PCC44NodeManager.Nodes[num].NodePages.ContainsKey(pagenum))
                {
                    DesignerCanvas.DesignerCanvas canv = ViewModel.PCC44NodeManager.Nodes[num].NodePages[pagenum];
                    var tab = ViewModel.PCC44NodeManager.addTab(canv);
                    ViewModel.PCC44NodeManager.colorOffpages();
                    tab.IsSelected = true;
                }

                if (ViewModel.FSCNodeManager != null && ViewModel.FSCNodeManager.Nodes.ContainsKey(num) && ViewModel.FSCNodeManager.Nodes[num].NodePages.ContainsKey(pagenum))
                {
                    DesignerCanvas.DesignerCanvas canv = ViewModel.FSCNodeManager.Nodes[num].NodePages[pagenum];
                    CanvasDocument tab = ViewModel.FSCNodeManager.AddTab(canv);
                    ViewModel.FSCNodeManager.ColorOffpages();
                    tab.IsSelected = true;
                }
            }

        }
        /// <summary>
        /// Queues OpenT on the tree's dispatcher at Normal priority and returns at once. The tab
        /// opens only after the current dispatcher work finishes, which keeps a caller inside
        /// another UI event from opening it mid-event.
        /// </summary>
        public void OpenTab(int node, int page)
        {
            NodeTree.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new openTabDel(OpenT), node, page);
        }

        /// <summary>
        /// Same lookup as the text overload, with one difference: a tab that is already open is
        /// selected instead of being left alone.
        /// </summary>
        private void OpenT(int node, int page)
        {
            App a = App.Instance;
            bool opened = true;

            foreach (CanvasDocument c in a.StartWindow.CanvasPane.Children)
            {
                if (c.NodeNumber == node && c.PageNumber == page)
                {
                    opened = false;
                    c.IsSelected = true;
                }
            }

            if (opened)
            {
                if (ViewModel.PCC44NodeManager != null && ViewModel.PCC44NodeManager.Nodes.ContainsKey(node) && ViewModel.PCC44NodeManager.Nodes[node].NodePages.ContainsKey(page))
                {
                    DesignerCanvas.DesignerCanvas canv = ViewModel.PCC44NodeManager.Nodes[node].NodePages[page];
                    var tab = ViewModel.PCC44NodeManager.addTab(canv);
                    ViewModel.PCC44NodeManager.colorOffpages();
                    tab.IsSelected = true;
                }

                if (ViewModel.FSCNodeManager != null && ViewModel.FSCNodeManager.Nodes.ContainsKey(node) && ViewModel.FSCNodeManager.Nodes[node].NodePages.ContainsKey(page))
                {
                    DesignerCanvas.DesignerCanvas canv = ViewModel.FSCNodeManager.Nodes[node].NodePages[page];
                    CanvasDocument tab = ViewModel.FSCNodeManager.AddTab(canv);
                    ViewModel.FSCNodeManager.ColorOffpages();
                    tab.IsSelected = true;
                }
            }
        }
        #region RightClickMenufunctions
        /// <summary>
        /// Builds the single Delete and Rename menu attached to the tree. Both items act on
        /// whatever NodeTree.SelectedItem is at click time.
        /// </summary>
        private Fluent.ContextMenu BuildNodeTreeContextMenu()
        {
            Fluent.ContextMenu nodetreecontext = new Fluent.ContextMenu();
            Fluent.MenuItem DeleteCommand = new Fluent.MenuItem();
            DeleteCommand.Header = "Delete";
            DeleteCommand.Click += Delete_Click;
            nodetreecontext.Items.Add(DeleteCommand);

            Fluent.MenuItem RenameCommand = new Fluent.MenuItem();
            RenameCommand.Header = "Rename";
            RenameCommand.Click += Rename_Click;
            nodetreecontext.Items.Add(RenameCommand);

            return nodetreecontext;
        }

        /// <summary>
        /// Clears only the tree's items and leaves both node managers and their pages as they are.
        /// </summary>
        void ClearNodeTree()
        {
            NodeTree.Items.Clear();
        }

        /// <summary>
        /// Renames a page item only. The PageNum &gt; 0 check excludes node items, whose PageNum is
        /// -1. The parent node item's Controllertype decides which manager's canvas title is
        /// changed, and the tree header and the canvas title both get the dialog's Comment text.
        /// </summary>
        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            NodeTreeItem selectedtreeitem = (NodeTreeItem)NodeTree.SelectedItem;
            if (selectedtreeitem != null)
            {
                
                // Node items are never renamed. The cast above throws if SelectedItem is not a
                // NodeTreeItem.
                if (selectedtreeitem.PageNum > 0)
                {
                    RenameScreen renamewindow = new RenameScreen();
                    if (renamewindow.ShowDialog() == true)
                    {
                        NodeTreeItem parent = (NodeTreeItem)selectedtreeitem.Parent;
                        if (parent.Controllertype == ControllerType.PCC4)
                            {

                                selectedtreeitem.Header = renamewindow.Comment.Text;
                                this.ViewModel.PCC44NodeManager.Nodes[selectedtreeitem.NodeNum].NodePages[selectedtreeitem.PageNum].canVMod.Title = renamewindow.Comment.Text;

                            }
                        
                        if (parent.Controllertype == ControllerType.FSC)
                            {
                                
                                selectedtreeitem.Header = renamewindow.Comment.Text;
                                this.ViewModel.FSCNodeManager.Nodes[selectedtreeitem.NodeNum].NodePages[selectedtreeitem.PageNum].canVMod.Title = renamewindow.Comment.Text;

                            }

                    }
                }
            }
        }
        /// <summary>
        /// Confirms and then deletes either a page or a whole node. A PageNum of 0 or more marks a
        /// page; -1 marks a node. The tree item is removed before the manager deletes the model,
        /// and each branch reruns that manager's check afterwards.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            NodeTreeItem selectedtreeitem = (NodeTreeItem)NodeTree.SelectedItem;
            if (selectedtreeitem != null)
            {
                string header = selectedtreeitem.Header?.ToString();
                MessageBoxResult result = MessageBox.Show("Do you really want to delete " + header + "?", "Delete Confirmation", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    if (selectedtreeitem.PageNum >= 0)
                    {
                        NodeTreeItem parent = (NodeTreeItem)selectedtreeitem.Parent;
                        // The parent is read before the removal so its Controllertype can still
                        // choose the manager afterwards.
                        parent.Items.Remove(selectedtreeitem);

                        if (parent.Controllertype == ControllerType.PCC4)
                        {
                            DesignerCanvas.DesignerCanvas deleteitem = this.ViewModel.PCC44NodeManager.Nodes[selectedtreeitem.NodeNum].NodePages[selectedtreeitem.PageNum];
                            // After the PCC4 canvas is deleted, the full error check runs, while
                            // the FSC branch below runs only the off-page check.
                            this.ViewModel.PCC44NodeManager.deleteCanvas(deleteitem);
                            this.ViewModel.PCC44NodeManager.runErrorCheck();
                        }

                        if (parent.Controllertype == ControllerType.FSC)
                        {
                            DesignerCanvas.DesignerCanvas deleteitem = this.ViewModel.FSCNodeManager.Nodes[selectedtreeitem.NodeNum].NodePages[selectedtreeitem.PageNum];
                            this.ViewModel.FSCNodeManager.DeleteCanvas(deleteitem);
                            this.ViewModel.FSCNodeManager.RunOffPageCheck();
                        }
                    }
                    else
                    {
                        NodeTree.Items.Remove(selectedtreeitem);
                        // The PCC4 node is found by the type and number its item was made with.
                        // The FSC node number is read back from the header text, so that header
                        // must keep the form written by AddNodesToTree. Convert.ToInt16 throws on
                        // anything else.
                        if (selectedtreeitem.Controllertype == ControllerType.PCC4)
                        {
                            PCCIV_Node node = this.ViewModel.PCC44NodeManager.Nodes[selectedtreeitem.NodeNum];
                            this.ViewModel.PCC44NodeManager.deleteNode(node);
                            this.ViewModel.PCC44NodeManager.runErrorCheck();
                        }
                        if (selectedtreeitem.Header.ToString().Contains("FSC_Node "))
                        {
                            int targetnode = Convert.ToInt16(selectedtreeitem.Header.ToString().Replace("FSC_Node ", ""));
                            FSCNode node = this.ViewModel.FSCNodeManager.Nodes[targetnode];
                            this.ViewModel.FSCNodeManager.DeleteNode(node);
                            this.ViewModel.FSCNodeManager.RunOffPageCheck();
                        }
                    }
                    // Renumbers the remaining pages by their tree order. Deleting page 2 of 4
                    // leaves items 1, 3 and 4, which become pages 1, 2 and 3.
                    MatchPageOrderToTreeNodes();
                }
            }
        }
        #endregion

        /// <summary>
        /// Walks up the visual tree from the clicked element to the first NodeTreeItem, then
        /// selects and focuses it. This is what lets the context menu's handlers act on the item
        /// under the mouse instead of the old selection. Right-clicking outside any item leaves the
        /// selection as it was.
        /// </summary>
        private void NodeTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
           
            //find the treeviewitem we're right clicking on 
            NodeTreeItem treeViewItem = new NodeTreeItem(-1, -1, ControllerType.PCC4);
            UIElement targetElement = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (targetElement != null)
            {
                if (targetElement is NodeTreeItem)
                {
                    treeViewItem = targetElement as NodeTreeItem;
                    break;
                }
                targetElement = VisualTreeHelper.GetParent(targetElement) as UIElement;
            }

            // After the loop, targetElement is either the found item or null, so this assignment
            // alone decides whether an item gets selected.
            treeViewItem = targetElement as NodeTreeItem;
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
            }
           
           
        }

        /// <summary>
        /// SelectedIndex is -1 when the grid has no selection, for example after its rows are
        /// cleared. Errors with no ErrorTarget select nothing on the drawing.
        /// </summary>
        public void ErrorGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (errorGrid.SelectedIndex != -1)
            {
                ErrorPoint ep = (ErrorPoint)errorGrid.SelectedItem;
                if (ep.ErrorTarget != null)
                {
                    Highlight(ep.ErrorTarget);
                }
            }
        }

        /// <summary>
        /// Resets all earlier highlights, then searches every canvas of both App-level managers for
        /// the given item. When it finds the item, it opens that page's tab, gives the item a
        /// yellow border and zooms the page's ZoomAndPanControl around it.
        /// </summary>
        private bool Highlight(DesignerItem itemtoFind)
        {
            bool found = false;

            ClearSelectedHighlight();
            //PCC4Nodes
            if (App.Instance.PCC4NodeManager != null)
            {

                foreach (int nodenum in App.Instance.PCC4NodeManager.Nodes.Keys)
                {
                    foreach (int pagenum in App.Instance.PCC4NodeManager.Nodes[nodenum].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas canvasItem = App.Instance.PCC4NodeManager.Nodes[nodenum].NodePages[pagenum];
                        foreach (DesignerItem item in canvasItem.Children.OfType<DesignerItem>())
                        {
                            if (item == itemtoFind)
                            {

                                //set the tab we're going to scroll to
                                App.Instance.StartWindow.OpenTab(nodenum.ToString(), pagenum.ToString());

                                // Depends on the canvas sitting in a Border whose parent is the
                                // ZoomAndPanControl. Any other layout makes these casts throw.
                                var scroller = (ZoomAndPanControl)((Border)canvasItem.Parent).Parent;

                                //highlight the item 
                                if (item.itemType == "Block")
                                {
                                    // Blocks hold a BlockVM as content, so the border is set
                                    // through the view model. Flags and connectors use a Border
                                    // directly.
                                    BlockVM blockVM = (BlockVM)item.Content;
                                    blockVM.BorderBrush = Brushes.Yellow;
                                    item.Content = blockVM;
                                }
                                if (item.itemType == "MultiTagFlag")
                                {
                                    // Multi-tag flags hold a Grid, and every Border inside it is
                                    // recolored. Other children are left as they are.
                                    foreach (var child in ((Grid)item.Content).Children)
                                    {
                                        if (child.GetType() == typeof(Border))
                                        {
                                            ((Border)child).BorderBrush = Brushes.Yellow;
                                        }
                                    }
                                }
                                if (item.itemType == "DataTagFlag")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                if (item.itemType == "OffPageConnector")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                //highlight the page and node tree with the corresponding node numbers
                                foreach (CanvasDocument cd in App.Instance.StartWindow.CanvasPane.Children)
                                {
                                    // Selects the document showing this canvas, matched by the
                                    // canvas's own node and page numbers.
                                    if (cd.NodeNumber == canvasItem.canVMod.Node && cd.PageNumber == canvasItem.canVMod.Page)
                                    {
                                        cd.IsSelected = true;
                                        //adjust canvas size to center it at the top & expand if needed
                                        double xat = Math.Max(Canvas.GetLeft(item) - 200, 0);
                                        // The zoom area runs 200 units beyond the item on each
                                        // side, clamped at 0 on the left and top, with the right
                                        // and bottom edges at least 300. An item at left 50, top
                                        // 500, 100 wide and 40 high gives the rectangle
                                        // (0,300)-(350,740).
                                        double xaw = Math.Max(Canvas.GetLeft(item) + item.ActualWidth + 200, 300);
                                        double yat = Math.Max(Canvas.GetTop(item) - 200, 0);
                                        double yaw = Math.Max(Canvas.GetTop(item) + item.ActualHeight + 200, 300);
                                        scroller.AnimatedZoomTo(new Rect(new Point(xat, yat), new Point(xaw, yaw)));
                                    }
                                }
                            }

                        }

                    }


                }

            }

            //FSC Nodes
            if (App.Instance.FSCNodeManager != null)
            {

                foreach (int nodenum in App.Instance.FSCNodeManager.Nodes.Keys)
                {
                    foreach (int pagenum in App.Instance.FSCNodeManager.Nodes[nodenum].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas canvasItem = App.Instance.FSCNodeManager.Nodes[nodenum].NodePages[pagenum];
                        foreach (DesignerItem item in canvasItem.Children.OfType<DesignerItem>())
                        {
                            if (item == itemtoFind)
                            {

                                //set the tab we're going to scroll to
                                App.Instance.StartWindow.OpenTab(nodenum.ToString(), pagenum.ToString());

                                // As in the PCC4 branch, this relies on the canvas → Border →
                                // ZoomAndPanControl nesting.
                                var scroller = (ZoomAndPanControl)((Border)canvasItem.Parent).Parent;

                                //highlight the item 
                                if (item.itemType == "Block")
                                {
                                    BlockVM blockVM = (BlockVM)item.Content;
                                    blockVM.BorderBrush = Brushes.Yellow;
                                    item.Content = blockVM;
                                }
                                if (item.itemType == "MultiTagFlag")
                                {
                                    foreach (var child in ((Grid)item.Content).Children)
                                    {
                                        if (child.GetType() == typeof(Border))
                                        {
                                            ((Border)child).BorderBrush = Brushes.Yellow;
                                        }
                                    }
                                }
                                if (item.itemType == "DataTagFlag")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                if (item.itemType == "OffPageConnector")
                                {
                                    Border content = (Border)item.Content;
                                    content.BorderBrush = Brushes.Yellow;
                                    item.Content = content;
                                }
                                //highlight the page and node tree with the corresponding node numbers
                                foreach (CanvasDocument cd in App.Instance.StartWindow.CanvasPane.Children)
                                {
                                    if (cd.NodeNumber == canvasItem.canVMod.Node && cd.PageNumber == canvasItem.canVMod.Page)
                                    {
                                        cd.IsSelected = true;
                                        //adjust canvas size to center it at the top & expand if needed
                                        double xat = Math.Max(Canvas.GetLeft(item) - 200, 0);
                                        // The FSC branch sizes the zoom area from Width and Height
                                        // rather than ActualWidth and ActualHeight, but uses the
                                        // same 200 margin and the same 0 and 300 clamps.
                                        double xaw = Math.Max(Canvas.GetLeft(item) + item.Width + 200, 300);
                                        double yat = Math.Max(Canvas.GetTop(item) - 200, 0);
                                        double yaw = Math.Max(Canvas.GetTop(item) + item.Height + 200, 300);
                                        scroller.AnimatedZoomTo(new Rect(new Point(xat, yat), new Point(xaw, yaw)));
                                    }
                                }
                            }

                        }

                    }


                }

            }
            return found;
        }

        /// <summary>
        /// Returns every item on every canvas of both App-level managers to its normal border.
        /// Blocks and connectors get their defaultBrush, data and alarm tags get their tag's brush,
        /// and multi-tag Borders get black. Items whose model reference is null are skipped. Every
        /// canvas is visited on each call, so the time grows with the size of the drawing.
        /// </summary>
        private void ClearSelectedHighlight()
        {
            //PCC4Nodes
            if (App.Instance.PCC4NodeManager != null)
            {

                foreach (int nodenum in App.Instance.PCC4NodeManager.Nodes.Keys)
                {
                    foreach (int pagenum in App.Instance.PCC4NodeManager.Nodes[nodenum].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas canvasItem = App.Instance.PCC4NodeManager.Nodes[nodenum].NodePages[pagenum];
                        if (canvasItem != null)
                        {
                            foreach (DesignerItem item in canvasItem.Children.OfType<DesignerItem>())
                            {
                                if (item != null)
                                {
                                    //restore the default border of the item
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockVM = (BlockVM)item.Content;
                                        if (blockVM != null)
                                        {
                                            blockVM.BorderBrush = blockVM.defaultBrush;
                                            item.Content = blockVM;
                                        }

                                    }
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        // Unlike the other kinds, multi-tag flags have no stored
                                        // brush here, so their borders always return to black.
                                        foreach (var child in ((Grid)item.Content).Children)
                                        {
                                            if (child.GetType() == typeof(Border))
                                            {
                                                ((Border)child).BorderBrush = Brushes.Black;
                                            }
                                        }
                                    }
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        Border content = (Border)item.Content;
                                        // A tag flag whose tag object is missing keeps whatever
                                        // border it has, since there is no brush to restore from.
                                        if (content != null && item.dt != null)
                                        {
                                            content.BorderBrush = item.dt.dataTagBrush;
                                            item.Content = content;
                                        }
                                    }
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        Border content = (Border)item.Content;
                                        if (content != null && item.at != null)
                                        {
                                            content.BorderBrush = item.at.alarmTagBrush;
                                            item.Content = content;
                                        }
                                    }
                                    if (item.itemType == "OffPageConnector")
                                    {
                                        Border content = (Border)item.Content;
                                        if (content != null && item.offscreenBlock != null)
                                        {
                                            content.BorderBrush = item.offscreenBlock.defaultBrush;
                                            item.Content = content;
                                        }
                                    }
                                }

                            }
                        }


                    }


                }

            }

            //FSC Nodes
            if (App.Instance.FSCNodeManager != null)
            {

                foreach (int nodenum in App.Instance.FSCNodeManager.Nodes.Keys)
                {
                    foreach (int pagenum in App.Instance.FSCNodeManager.Nodes[nodenum].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas canvasItem = App.Instance.FSCNodeManager.Nodes[nodenum].NodePages[pagenum];
                        if(canvasItem != null)
                        {
                            foreach (DesignerItem item in canvasItem.Children.OfType<DesignerItem>())
                            {
                                if(item != null)
                                {
                                    //restore the default border of the item
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockVM = (BlockVM)item.Content;
                                        if (blockVM != null)
                                        {
                                            blockVM.BorderBrush = blockVM.defaultBrush;
                                            item.Content = blockVM;
                                        }

                                    }
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        foreach (var child in ((Grid)item.Content).Children)
                                        {
                                            if (child.GetType() == typeof(Border))
                                            {
                                                ((Border)child).BorderBrush = Brushes.Black;
                                            }
                                        }
                                    }
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        Border content = (Border)item.Content;
                                        if (content != null && item.dt != null)
                                        {
                                            content.BorderBrush = item.dt.dataTagBrush;
                                            item.Content = content;
                                        }
                                    }
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        Border content = (Border)item.Content;
                                        if (content != null && item.at != null)
                                        {
                                            content.BorderBrush = item.at.alarmTagBrush;
                                            item.Content = content;
                                        }
                                    }
                                    if (item.itemType == "OffPageConnector")
                                    {
                                        Border content = (Border)item.Content;
                                        if (content != null && item.offscreenBlock != null)
                                        {
                                            content.BorderBrush = item.offscreenBlock.defaultBrush;
                                            item.Content = content;
                                        }
                                    }
                                }
                                
                            }
                        }
                        

                    }


                }

            }
        }
        #region High Level Functions

        /// <summary>
        /// If more than one document reports IsSelected, the last one in the pane wins. The
        /// matching manager is told which document is now viewed, and the edit commands are
        /// retargeted to its canvas. With no selected document, nothing changes.
        /// </summary>
        public void Document_selectionChanged(object sender, EventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null)
                {
                    this.ViewModel.PCC44NodeManager.updateViewed(doc);
                }

                if(doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null)
                {
                    this.ViewModel.FSCNodeManager.UpdateViewed(doc);
                }

                UpdateCommandBindings(doc);
            }
        }

        /// <summary>
        /// Restores the saved window position and size, then opens a file named on the command line
        /// if one is given. Any exception in either step shows one generic load message, and the
        /// window stays open.
        /// </summary>
        private void TestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Rectangle location settings
                System.Drawing.Point loc = VelvaVio.Properties.Settings.Default.WindowLocation;
                // The saved position is applied as stored.
                this.Left = loc.X;
                this.Top = loc.Y;

                //Window dimension settings
                System.Drawing.Size size = VelvaVio.Properties.Settings.Default.WindowSize;
                this.Width = size.Width;
                this.Height = size.Height;

                //Open arbitrary file from command line
                if (System.Windows.Application.Current.Properties["ArbitraryArgName"] != null)
                {
                    // Set elsewhere in the application's Properties under this key when the
                    // program is started with a path.
                    string arbitraryArgValue = System.Windows.Application.Current.Properties["ArbitraryArgName"].ToString();

                    // Extensions are compared exactly, so ".PCC4" in capitals matches no branch
                    // and the file is not opened.
                    string extension = Path.GetExtension(arbitraryArgValue);

                    //PCC4
                    if (extension == ".pcc4")
                    {
                        // The message box is tied to the token and is closed by cancelling it once
                        // the open has returned.
                        var loadingCanceller = new CancellationTokenSource();
                        AutoClosingMessageBox.Show("Please wait while the drawing is decompressed", "Opening PCC4 Drawing", loadingCanceller.Token);
                        ViewModel.OpenPCC4Drawing(arbitraryArgValue);
                        loadingCanceller.Cancel();
                    }
                    //FSC
                    else if (extension == ".pfscs" || extension == ".pfsc")
                    {
                        var loadingCanceller = new CancellationTokenSource();
                        AutoClosingMessageBox.Show("Please wait while the drawing is decompressed", "Opening FSC Drawing", loadingCanceller.Token);
                        ViewModel.OpenFSCDrawing(arbitraryArgValue);
                        loadingCanceller.Cancel();
                    }
                    else if(extension == ".pfscr")
                    {
                        // A restore file opens in its own FSCNodeView owned by this window. It is
                        // not merged into the drawing in the main window.
                        FSCNode node = this.ViewModel.OpenFSCBackup(arbitraryArgValue);
                        FSCNodeView nodeviewer = new FSCNodeView(node);
                        nodeviewer.Owner = this;
                        nodeviewer.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred loading VelvaVio", "Load Error");
            }
        }

        private void ErrorGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            ClearSelectedHighlight();
        }
        #endregion

        #region Backstage Functions
        private void OpenNewPCC4Drawing_Click(object sender, RoutedEventArgs e)
        {
            // Closes the backstage before the view model creates the drawing. The FSC handler
            // below does the same two steps in the other order.
            CloseBackstage();
            ViewModel.NewPCC4Drawing();
        }

        private void OpenNewFSCDrawing_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.NewFSCDrawing();
            CloseBackstage();
        }

        private void OpenPCC4Drawing_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            // The tree is cleared before the view model opens the file, and afterwards pages are
            // renumbered to follow the tree's order.
            ClearNodeTree();
            this.ViewModel.OpenPCC4Drawing();
            MatchPageOrderToTreeNodes();
        }

        private void OpenFSCDrawing_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            ClearNodeTree();
            this.ViewModel.OpenFSCDrawing();
            MatchPageOrderToTreeNodes();
        }
        
        private void OpenFSCBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                // Only .pfscr files are offered. Cancelling the dialog leaves the backstage open
                // and does nothing else.
                dialog.Filter = "Preferred Fuel System Controller Restore Files (*.pfscr)|*.pfscr";

                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    CloseBackstage();
                    // The backup opens in a separate FSCNodeView owned by this window. The open
                    // drawing's managers are not touched.
                    FSCNode CurrentNode = this.ViewModel.OpenFSCBackup(dialog.FileName);
                    FSCNodeView nodeviewer = new FSCNodeView(CurrentNode);
                    nodeviewer.Owner = this;
                    nodeviewer.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred opening the FSC node backup", "Open Backup Error");
            }
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFile();
            CloseBackstage();
        }

        private void SaveFileAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileAs();
            CloseBackstage();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            // PreloadTabs is given the tab pane before printing. PDF export below makes the same
            // call first.
            PrintClass.PreloadTabs(CanvasPane);
            this.ViewModel.PrintDrawing();
        }

        private void PrintReport_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            this.ViewModel.PrintDrawingReport();
        }

        private void ExportToPDF_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            PrintClass.PreloadTabs(CanvasPane);
            this.ViewModel.ExportDrawingToPDF();
        }

        /// <summary>
        /// As for an open, the tree is cleared first; the conversion's tabs rebuild it.
        /// </summary>
        private void ConvertPCC3ToPCC4_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            ClearNodeTree();
            // Attempt to Convert PCC3 Drawing to PCC 4
            this.ViewModel.ConvertPCC3ConfigurationToPCC4Drawing();
        }

        private void ExportFSCData_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ExportFSCConfigurationData();
        }

        private void ExportOITTags_Click(object sender, RoutedEventArgs e)
        {
            // Each manager that has nodes exports its own tags, so a drawing with both kinds
            // writes both. Only the FSC export asks for a file name here.
            if(this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
            {
                this.ViewModel.PCC44NodeManager.exportOitTags();
            }
            if(this.ViewModel.FSCNodeManager.Nodes.Count > 0)
            {
                string opensavename = "ExportedOITTagData";
                if(GlobalVariables.FileName != null)
                {
                    // With a loaded file of C:\jobs\plant.pfsc, the suggested name is "plant_OIT".
                    // With no file name set, the fixed default name is used.
                    opensavename = Path.GetFileNameWithoutExtension(GlobalVariables.FileName) + "_OIT";
                }
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    DefaultExt = ".csv",
                    Filter = "CSV Documents (.csv)|*.csv",
                    FileName = opensavename
                };

                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    this.ViewModel.FSCNodeManager.ExportTagData(dialog.FileName);
                }
            }
            
        }

        /// <summary>
        /// The chosen file loads into a second node manager, which is compared with the open drawing.
        /// </summary>
        private void ComparePCC4Drawing_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            PCCIV_NodeManager compareNodeManager = new PCCIV_NodeManager();
            compareNodeManager.OpenCompare();
            Compare.Compare2files(this.ViewModel.PCC44NodeManager, compareNodeManager);
        }

        private void CompareFSCDrawing_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            // A second FSC manager loads the chosen file through OpenCompare and is compared with
            // the drawing's manager.
            FSCNodeManager compareNodeManager = new FSCNodeManager();
            compareNodeManager.OpenCompare();
            FSCcompare.Compare2files(this.ViewModel.FSCNodeManager, compareNodeManager, false);
        }

        private void GeneratePCC4Files_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            this.ViewModel.GeneratePCC4Files();
        }

        private void GenerateSerialNumber_Click(object sender, RoutedEventArgs e)
        {
            CloseBackstage();
            this.ViewModel.GenerateSerialNumber();
        }

        #endregion

        #region Tab Event Handlers
        /// <summary>
        /// Adds a page to whichever manager owns the selected tab. With no selected tab, nothing is
        /// added.
        /// </summary>
        private void NewTab_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    this.ViewModel.PCC44NodeManager.addTab();
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    this.ViewModel.FSCNodeManager.AddTab();
                }
            }
        }
        #endregion

        #region Input Box Event Handlers

        /// <summary>
        /// Runs on every edit of the next-block box and sends the pair to the selected tab's
        /// manager. Text that does not parse, such as "" or "-", throws into the empty catch, so
        /// partial typing is ignored. A parsed negative value puts back the viewed node's current
        /// next number instead.
        /// </summary>
        private void NextBlockNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                CanvasDocument doc = null;
                foreach (CanvasDocument cd in CanvasPane.Children)
                {
                    if (cd.IsSelected)
                    {
                        doc = cd;
                    }
                }

                if (doc != null)
                {
                    if(doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                    {
                        // Parsing happens for both boxes here, so a bad increment also stops the
                        // update, through the same catch.
                        if (Convert.ToInt32(nextBlockNumber.Text) >= 0)
                        {
                            this.ViewModel.PCC44NodeManager.updateNextblockandIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                        }
                        else
                        {
                            // Writing Text raises this handler again with the restored value,
                            // which is not negative and so goes through the update branch.
                            this.nextBlockNumber.Text = this.ViewModel.PCC44NodeManager.CurrentlyviewedNode.nextBlocknum.ToString();
                        }
                    }
                    
                    if(doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                    {
                        if(Convert.ToInt32(nextBlockNumber.Text) >= 0)
                        {
                            this.ViewModel.FSCNodeManager.UpdateNextBlockAndIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                        }
                        else
                        {
                            this.nextBlockNumber.Text = this.ViewModel.FSCNodeManager.CurrentlyViewedNode.NextBlockNumber.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sends the pair to the selected tab's manager when the increment parses to 0 or more. A
        /// negative increment is not sent and not reverted; the box keeps it.
        /// </summary>
        private void BlockIncrement_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                CanvasDocument doc = null;
                foreach (CanvasDocument cd in CanvasPane.Children)
                {
                    if (cd.IsSelected)
                    {
                        doc = cd;
                    }
                }

                if (doc != null)
                {
                    if(doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                    {
                        if (Convert.ToInt32(blockIncrement.Text) >= 0)
                        {
                            this.ViewModel.PCC44NodeManager.updateNextblockandIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                        }
                    }
                    
                    if(doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                    {
                        if(Convert.ToInt32(blockIncrement.Text) >= 0)
                        {
                            this.ViewModel.FSCNodeManager.UpdateNextBlockAndIncrement(Convert.ToInt32(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
                        }
                    }

                }

                // This PCC4 update runs after the branches whatever tab is selected, and even with
                // no tab. The next number goes through Convert.ToUInt16, so values above 65535 or
                // below 0 throw into the catch.
                this.ViewModel.PCC44NodeManager.updateNextblockandIncrement(Convert.ToUInt16(nextBlockNumber.Text), Convert.ToInt32(blockIncrement.Text));
            }
            catch (Exception ex)
            {

            }
        }
        #endregion


        #region Toolbar Button Event Handlers
        /// <summary>
        /// Toggles the off-page connector close mode on the manager that owns the selected tab.
        /// </summary>
        private void ToggleOffpageRemover_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null)
            {
                this.ViewModel.PCC44NodeManager.togglecloseOffpagesMode();
            }

            if(doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null)
            {
                this.ViewModel.FSCNodeManager.ToggleCloseOffpagesMode();
            }
        }

        /// <summary>
        /// Toggles I/O terminal display on the manager that owns the selected tab.
        /// </summary>
        private void ToggleIOTerminals_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null)
            {
                this.ViewModel.PCC44NodeManager.toggleIOTerminal();
            }

            if(doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null)
            {
                this.ViewModel.FSCNodeManager.ToggleIOTerminal();
            }
        }

        private void OpenPanelSettings_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.OpenPanelSettings();
        }

        private void OpenModbusSettings_Click(object sender, RoutedEventArgs e)
        {
            // Always goes to the PCC4 manager, whatever tab is selected.
            this.ViewModel.PCC44NodeManager.openModbusSettings();
        }

        /// <summary>
        /// The RoutedEventArgs parameter lets the same method serve as the Ctrl+F command handler,
        /// because ExecutedRoutedEventArgs derives from RoutedEventArgs. Each call opens a new
        /// modeless FindandReplace bound to the selected tab's manager.
        /// </summary>
        private void Find_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.PCC44NodeManager);
                    search.Show();
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.FSCNodeManager);
                    search.Show();
                }
            }
        }

        /// <summary>
        /// Opens a new search window and starts its find-all-blocks search right away.
        /// FindAllTags_Click does the same for tags.
        /// </summary>
        private void FindAllBlocks_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.PCC44NodeManager);
                    search.Show();
                    search.FindAllBlocksClicked();
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.FSCNodeManager);
                    search.Show();
                    search.FindAllBlocksClicked();
                }
            }
        }

        private void FindAllTags_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.PCC44NodeManager);
                    search.Show();
                    search.FindAllTagsClicked();
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    FindandReplace search = new FindandReplace(this.ViewModel.FSCNodeManager);
                    search.Show();
                    search.FindAllTagsClicked();
                }
            }
        }

        
        /// <summary>
        /// Starts or stops live values. For a PCC4 tab, each click enters examine mode. For an FSC
        /// tab, a checked button connects to the first physical controller found and starts the
        /// examiner only if one drawing node's block-list CRC matches the controller's. Unchecking
        /// ends the examiner. Because this is async void, the try/catch here is the only place its
        /// exceptions are handled.
        /// </summary>
        private async void ToggleLiveValues_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Primitives.ToggleButton tb = (System.Windows.Controls.Primitives.ToggleButton)sender;
                CanvasDocument doc = null;
                foreach (CanvasDocument cd in CanvasPane.Children)
                {
                    if (cd.IsSelected)
                    {
                        doc = cd;
                    }
                }

                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null)
                {
                    this.ViewModel.PCC44NodeManager.enterExamineMode();
                }

                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                {
                    // Looks up the page shown in the tab; a missing node or page throws into the
                    // catch.
                    DesignerCanvas.DesignerCanvas currentCanvas = this.ViewModel.FSCNodeManager.Nodes[doc.NodeNumber].NodePages[doc.PageNumber];

                    if (tb.IsChecked == true)
                    {
                        // FSC1 hardware is probed before FSCB, so if both are present the FSC1
                        // controller is used.
                        if (FSC1Connection.PhysicalConnectionExists())
                        {
                            FSC1Connection connection = await FSC1Connection.CreateAsync();
                            // Builds an FSCConfiguration for every node and keeps the one whose
                            // block sequence CRC equals the controller's. SingleOrDefault throws
                            // if two nodes match, which ends in the error message, and returns
                            // null if none match.
                            if (this.ViewModel.FSCNodeManager.Nodes.Values.Select(node => new FSCConfiguration(this.ViewModel.FSCNodeManager.Nodes, node, Encoding.ASCII.GetBytes(this.ViewModel.FSCNodeManager.GetBlockwareName()), GlobalVariables.LoadedItemDef)).SingleOrDefault(fscConfiguration => fscConfiguration.BlockSequence.CRC == connection.BlockListCRC) != null)
                            {
                                // The examiner uses the node number reported by the controller.
                                // The true flag is used for FSC1 connections and false for FSCB.
                                FSCExaminer.StartExaminer(connection.NodeNumber, this.ViewModel.FSCNodeManager, true);
                                MessageBox.Show($"Successfully started live values viewing for node {connection.NodeNumber}", "Live Viewing Started", MessageBoxButton.OK);
                        }
                            else
                            {
                                MessageBox.Show("None of the nodes in this drawing are the same as the connected node", "Unable to Start Live Viewing", MessageBoxButton.OK);
                                // Unchecks the button so that its state shows live viewing did not
                                // start.
                                tb.IsChecked = false;
                        }
                    }
                        else if (FSCBConnection.PhysicalConnectionExists())
                        {
                            FSCBConnection connection = await FSCBConnection.CreateAsync();
                            // For FSCB the CRC is taken from ConfigurationInfo.BlockListCRC
                            // instead of BlockSequence, and it has the same one-match rule.
                            if (this.ViewModel.FSCNodeManager.Nodes.Values.Select(node => new FSCConfiguration(this.ViewModel.FSCNodeManager.Nodes, node, Encoding.ASCII.GetBytes(this.ViewModel.FSCNodeManager.GetBlockwareName()), GlobalVariables.LoadedItemDef)).SingleOrDefault(fscConfiguration => fscConfiguration.ConfigurationInfo.BlockListCRC == connection.BlockListCRC) != null)
                            {
                                FSCExaminer.StartExaminer(connection.NodeNumber, this.ViewModel.FSCNodeManager, false);
                                MessageBox.Show($"Successfully started live values viewing for node {connection.NodeNumber}", "Live Viewing Started", MessageBoxButton.OK);
                        }
                            else
                            {
                                MessageBox.Show("None of the nodes in this drawing are the same as the connected node", "Unable to Start Live Viewing", MessageBoxButton.OK);
                                tb.IsChecked = false;
                        }
                    }
                }
                    else
                    {
                        FSCExaminer.EndExaminer();
                }
            }
            }
            catch(Exception ex)
            {
                MessageBox.Show("An error occurred starting/ending live values examination", "Live Values Error");
            }
        }

        #endregion

        #region ribbonbuttons

        private void DrawingInformation_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc != null)
            {
                // The PCC4 information page is built around the manager, while the FSC page is
                // created with no arguments and shown modally over this window.
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null && this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
                {
                    AboutPage aboutPage = new AboutPage(this.ViewModel.PCC44NodeManager);
                    aboutPage.ShowDialog();
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                {
                    FSCDrawingInformationPage draw_info = new FSCDrawingInformationPage();
                    draw_info.Owner = this;
                    draw_info.ShowDialog();
                }
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }

        private void RunErrorCheck_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null && this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
            {
                this.ViewModel.PCC44NodeManager.runErrorCheck();
            }

            if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
            {
                // For FSC, a node is chosen first. The check runs only when the dialog returns
                // true, on the node it reports as selected.
                NodeSelectPage nodePage = new NodeSelectPage(this.ViewModel.FSCNodeManager);

                if (nodePage.ShowDialogIfNeeded() == true)
                {
                    FSCNode currentNode = nodePage.SelectedNode;
                    this.ViewModel.FSCNodeManager.RunErrorCheck(currentNode, false);
                }
            }
        }

        private void SelectBlockware_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            // Opens the blockware choice on the manager that owns the selected tab.
            if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null && this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
            {
                this.ViewModel.PCC44NodeManager.openBlockwareVersion();
            }
            if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
            {
                this.ViewModel.FSCNodeManager.OpenBlockwareVersion();
            }
        }

        private void SelectFirmware_Click(object sender, RoutedEventArgs e)
        {
            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }

            // For PCC4, this opens the same blockware choice as SelectBlockware_Click.
            if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4 && this.ViewModel.PCC44NodeManager != null && this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
            {
                this.ViewModel.PCC44NodeManager.openBlockwareVersion();
            }

            if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC && this.ViewModel.FSCNodeManager != null && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
            {
                // When blockware is already loaded, only the memory map is set. Otherwise the
                // blockware choice opens first.
                if (GlobalVariables.BlockwareVersion != null)
                {
                    this.ViewModel.FSCNodeManager.SetMemoryMap();
                }
                else
                {
                    this.ViewModel.FSCNodeManager.OpenBlockwareVersion();
                }
            }
        }

        /// <summary>
        /// Reads a configuration from a controller. The type comes from the selected tab, or from a
        /// selection popup when no tab is selected. PCC4 downloads into its manager. An FSC read is
        /// shown in a separate FSCNodeView and is not merged into the drawing. The finally block
        /// closes the progress popup even if it was never shown.
        /// </summary>
        private async void Read_Click(object sender, RoutedEventArgs e)
        {
            PopUpProgress progressReporter = new PopUpProgress(100);
            progressReporter.Title = "Reading from FSC";

            CanvasDocument doc = null;
            foreach (CanvasDocument cd in CanvasPane.Children)
            {
                if (cd.IsSelected)
                {
                    doc = cd;
                }
            }
            ControllerType CT;
            bool valid = false;
            try
            {
                // A selected tab sets the controller type directly, and the popup is asked only
                // when there is no selected tab.
                if (doc != null && doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    CT = ControllerType.PCC4;
                    valid = true;
                }
                
                else if (doc != null && doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    CT = ControllerType.FSC;
                    valid = true;
                }
                else
                {
                    ControllerSelectionPopUp contRead = new ControllerSelectionPopUp();
                    //        0 = PCC4
                    //        1 = FSC
                    valid = contRead.ShowDialog() == true;
                    // Enum.TryParse accepts either a member name or a number string, so the
                    // popup's selection maps to ControllerType whichever form it takes. Cancelling
                    // the popup leaves valid false, so nothing is read.
                    Enum.TryParse(contRead.SelectedController.ToString(), out CT);
                   
                }

                if (valid)
                {
                    switch (CT)
                    {
                        case ControllerType.PCC4:
                            // Any running examiner is closed before the download.
                            if (ViewModel.PCC44NodeManager.checkForExaminer())
                            {
                                this.ViewModel.PCC44NodeManager.closeExandWW();
                            }
                            this.ViewModel.PCC44NodeManager.downloadConfig();
                            break;
                        case ControllerType.FSC:
                            FSCConfiguration currentwindow = null;
                            // FSC1Connection is probed before FSCB, so with both present the first
                            // is read.
                            if (FSC1Connection.PhysicalConnectionExists())
                            {
                                // The progress popup appears only once a physical connection has
                                // been found.
                                progressReporter.Show();
                                currentwindow = await FSCController.ReadConfiguration(this.ViewModel.FSCNodeManager,progressReporter);   
                            }
                            else if (FSCBConnection.PhysicalConnectionExists())
                            {
                                progressReporter.Show();
                                currentwindow = await FSCBController.ReadConfiguration(this.ViewModel.FSCNodeManager,progressReporter);
                            }
                            else
                            {
                                MessageBox.Show("Error occurred attempting to detect physical connection", "Physical Connection Error", MessageBoxButton.OK);
                            }

                            if (currentwindow != null)
                            {
                                // A successful read opens in its own node view.
                                FSCNode node = new FSCNode(currentwindow);
                                FSCNodeView nodeview = new FSCNodeView(node);
                                nodeview.Show();
                            }

                            break;
                        default:
                            // Reached when the parsed value is neither PCC4 nor FSC.
                            MessageBox.Show("Error occurred while attempting to match the controller to a controller type of " + CT.ToString(), "Read could not be completed", MessageBoxButton.OK);
                            break;
                    }
                }
                
                
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error occurred reading from controller", "Read Error", MessageBoxButton.OK);
            }
            finally
            {
                progressReporter.Close();
            }
            
            
        }

        /// <summary>
        /// Writes the selected tab's configuration to its controller. For PCC4 the manager uploads
        /// directly, after closing any examiner. For FSC a chain of checks must all pass before any
        /// hardware is touched, and a failed step shows the error checker's report. Early returns
        /// still run the finally block, which closes the progress popup. Any exception ends in the
        /// generic write error.
        /// </summary>
        private async void Write_Click(object sender, RoutedEventArgs e)
        {
            PopUpProgress progressReporter = new PopUpProgress(100);
            progressReporter.Title = "Writing FSC Blockware";
            try
            {
                CanvasDocument doc = null;
                foreach (CanvasDocument cd in CanvasPane.Children)
                {
                    if (cd.IsSelected)
                    {
                        doc = cd;
                    }
                }

                if (doc.thisCanvas.canVMod.TargetController == ControllerType.PCC4)
                {
                    if(this.ViewModel.PCC44NodeManager != null && this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
                    {
                        if (this.ViewModel.PCC44NodeManager.checkForExaminer())
                        {
                            this.ViewModel.PCC44NodeManager.closeExandWW();
                        }
                        this.ViewModel.PCC44NodeManager.uploadCurrentConfig();
                    }
                }
                if (doc.thisCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    if(this.ViewModel.FSCNodeManager != null && this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                    {
                        // One error checker gathers findings from every step below, so the report
                        // shown at the end covers all of them.
                        FSCErrorChecker errorChecker = new FSCErrorChecker(this.ViewModel.FSCNodeManager.Nodes, this.ViewModel.FSCNodeManager.MDBList);
                        NodeSelectPage nodepage = new NodeSelectPage(this.ViewModel.FSCNodeManager);
                        if (nodepage.ShowDialogIfNeeded() == true)
                        {
                            FSCNode nodeToWrite = nodepage.SelectedNode;

                            // Without a loaded item definition, the write stops silently after the
                            // node is chosen.
                            if (GlobalVariables.LoadedItemDef != null)
                            {
                                FSCItemSet itemSet = GlobalVariables.LoadedItemDef;
                                // The header, C and CSV files are generated before any check, so
                                // they are written even when the write itself stops later.
                                itemSet.generateHeaderFile();
                                itemSet.generateCFile();
                                itemSet.generateCSVBlockInfo();
                                // Counts every child on every page of the node, including items
                                // that are not blocks. Only a node with no children at all stops
                                // here.
                                int totalblocks = 0;
                                if (nodeToWrite.NodePages.Count > 0)
                                {
                                    foreach (int key in nodeToWrite.NodePages.Keys)
                                    {
                                        totalblocks += nodeToWrite.NodePages[key].Children.Count;
                                    }
                                }

                                if (totalblocks > 0)
                                {
                                    // Off-page connections across all canvases have to resolve
                                    // before storage is checked.
                                    if (this.ViewModel.FSCNodeManager.OffpageConnectors.ResolveOffpageConnections(this.ViewModel.FSCNodeManager.ExistingCanvas, errorChecker))
                                    {

                                        // Both the total and the retentive block storage must fit
                                        // their global limits. If either is exceeded, the else
                                        // branch records the storage details in the report.
                                        if (nodeToWrite.GetBlockStorageTotal() <= GlobalVariables.MAX_BLOCK_STORAGE && nodeToWrite.GetBlockRetentiveStorageTotal() <= GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE)
                                        {
                                            byte[] BlockwareName = Encoding.ASCII.GetBytes(this.ViewModel.FSCNodeManager.GetBlockwareName());

                                            if (this.ViewModel.FSCNodeManager.CheckBlockVersions(nodeToWrite, itemSet, errorChecker))
                                            {
                                                // The blockware definitions are built only after the
                                                // block versions match the item set, and the
                                                // pre-write check then runs against them.
                                                var blockwareBuffer = this.ViewModel.FSCNodeManager.GetBlockwareDefinitions(nodeToWrite, itemSet);
                                                errorChecker.PreWriteErrorCheck(false, blockwareBuffer);
                                                errorChecker.OpenCheck(nodeToWrite, null, false, false);
                                                if (errorChecker.CheckStatus())
                                                {
                                                    // This runs once the status check passes. Its
                                                    // findings feed CheckReport below, which decides
                                                    // whether to ask before writing.
                                                    errorChecker.GlobalIDCheck();


                                                    // FSC1 is probed before FSCB, the same order used
                                                    // for reading and live values.
                                                    if (FSC1Connection.PhysicalConnectionExists())
                                                    {
                                                        MessageBoxResult okcontinue = MessageBoxResult.Yes;
                                                        // CheckReport returns false when errors were
                                                        // reported. The user can still go on with the write,
                                                        // and a No answer ends it quietly.
                                                        if (!errorChecker.CheckReport(""))
                                                        {
                                                            okcontinue = MessageBox.Show("Due to the errors reported, would you like to continue with the write?", "Continue Write", MessageBoxButton.YesNo);
                                                        }
                                                        if (okcontinue == MessageBoxResult.Yes)
                                                        {
                                                            FSC1Connection connection = await FSC1Connection.CreateAsync();
                                                            // The connection is refused while an SD card is
                                                            // present, or when the connected controller's node
                                                            // number differs from the chosen node's.
                                                            if (connection.IsSDCardPresent)
                                                            {
                                                                MessageBox.Show("Please remove the SD card before attempting to write", "Error SD Card Detected", MessageBoxButton.OK);
                                                                return;
                                                            }
                                                            else if (connection.NodeNumber != nodeToWrite.NodeNumber)
                                                            {
                                                                MessageBox.Show($"The node you're attempting to write to, node {connection.NodeNumber}, does not match the node number of the drawing you've selected, node {nodeToWrite.NodeNumber}", "Error Node Number Mismatch", MessageBoxButton.OK);
                                                                return;
                                                            }

                                                            var fscConfiguration = new FSCConfiguration(this.ViewModel.FSCNodeManager.Nodes, nodeToWrite, BlockwareName, GlobalVariables.LoadedItemDef);
                                                            progressReporter.Show();
                                                            // The FSC1 path writes through FSCController, while
                                                            // the FSCB path below uses
                                                            // FSCBController.WriteFSCBBlockware.
                                                            await FSCController.WriteConfiguration(fscConfiguration, progressReporter);
                                                            MessageBox.Show("Write Complete", "Informational", MessageBoxButton.OK);

                                                        }

                                                    }
                                                    else if (FSCBConnection.PhysicalConnectionExists())
                                                    {
                                                        MessageBoxResult okcontinue = MessageBoxResult.Yes;
                                                        if (!errorChecker.CheckReport(""))
                                                        {
                                                            okcontinue = MessageBox.Show("Due to the errors reported, would you like to continue with the write?", "Continue Write", MessageBoxButton.YesNo);
                                                        }
                                                        if (okcontinue == MessageBoxResult.Yes)
                                                        {
                                                            FSCBConnection connection = await FSCBConnection.CreateAsync();
                                                            if (connection.IsSDCardPresent)
                                                            {
                                                                MessageBox.Show("Please remove the SD card before attempting to write", "Error SD Card Detected", MessageBoxButton.OK);
                                                                return;
                                                            }
                                                            else if (connection.NodeNumber != nodeToWrite.NodeNumber)
                                                            {
                                                                MessageBox.Show($"The node you're attempting to write to, node {connection.NodeNumber}, does not match the node number of the drawing you've selected, node {nodeToWrite.NodeNumber}", "Error Node Number Mismatch", MessageBoxButton.OK);
                                                                return;
                                                            }

                                                            var fscConfiguration = new FSCConfiguration(this.ViewModel.FSCNodeManager.Nodes, nodeToWrite, BlockwareName, GlobalVariables.LoadedItemDef);
                                                            progressReporter.Show();
                                                            await FSCBController.WriteFSCBBlockware(fscConfiguration, progressReporter);
                                                            MessageBox.Show("Write Complete", "Informational", MessageBoxButton.OK);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // A failed status check shows the gathered report
                                                    // and stops the write.
                                                    errorChecker.CheckReport("");
                                                }
                                            }
                                            else
                                            {
                                                errorChecker.CheckReport("");
                                            }
                                        }
                                        else
                                        {
                                            // Adds the storage details to the checker and runs the
                                            // open check before the report is shown.
                                            nodeToWrite.CheckBlockStorage(errorChecker, true);
                                            errorChecker.OpenCheck(nodeToWrite, null, false, false);
                                            errorChecker.CheckReport("");
                                        }
                                    }
                                    else
                                    {
                                        errorChecker.CheckReport("");
                                    }
                                }
                                else
                                {
                                    // Reached when the chosen node has no items. The generated C
                                    // and H files still exist.
                                    MessageBox.Show("No data to send down, C and H files generated", "I don't even...", MessageBoxButton.OK);
                                }
                            }
                        }
                    }
                    
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("An error occurred writing the blockware to the controller", "Write Error", MessageBoxButton.OK);
            }
            finally
            {
                progressReporter.Close();
            }
        }
        #endregion

        #region Shortcut Methods

        /// <summary>
        /// Opens the backstage on its Open tab. This does nothing if the File menu is not a
        /// Backstage.
        /// </summary>
        private void OpenShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Backstage bs = rbnFile.Menu as Backstage;
            if (bs != null)
            {
                bs.IsOpen = true;
                btcRibbonMenuTabControl.SelectedItem = btiOpen;
            }
        }

        private void PrintShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Backstage bs = rbnFile.Menu as Backstage;
            if (bs != null)
            {
                bs.IsOpen = true;
                btcRibbonMenuTabControl.SelectedItem = btiPrint;
            }
        }

        private void SaveShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFile();
        }

        private void SaveAsShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileAs();
        }

        private void UndoShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App app = App.Instance;
            // UndoRedoIndex points one past the last applied action. Undo steps it back, then
            // undoes the action at the new index: with actions 0..2 applied, the index goes from 3
            // to 2 and action 2 is undone. At index 0 there is nothing to undo.
            if (app.UndoRedoIndex > 0)
            {
                app.UndoRedoIndex--;
                app.UndoRedoStack[app.UndoRedoIndex].undoAction();
            }
        }

        private void RedoShortcut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App app = App.Instance;
            // Redo applies the action at the current index if one is stored there, and passes the
            // index by ref so applyAction can move it. This requires UndoRedoIndex to be a field.
            // At the end of the stack the key is absent and nothing happens.
            if (app.UndoRedoStack.ContainsKey(app.UndoRedoIndex))
            {
                app.UndoRedoStack[app.UndoRedoIndex].applyAction(ref app.UndoRedoIndex);
            }
        }

        #endregion

        #region Backstage Methods

        private void SaveFile()
        {
            ViewModel.SaveFile();
        }

        private void SaveFileAs()
        {
            ViewModel.SaveFileAs();
        }

        private void CloseBackstage()
        {
            Backstage bs = rbnFile.Menu as Backstage;
            if (bs != null)
            {
                bs.IsOpen = false;
            }
        }
        #endregion

        #region command bindings
        /// <summary>
        /// Points the paste, copy, cut and delete buttons and keys, plus the other listed ribbon
        /// buttons, at the selected tab's canvas. Their routed commands then reach that canvas
        /// whatever has keyboard focus. This runs each time the selected document changes.
        /// </summary>
        private void UpdateCommandBindings(CanvasDocument newSelected)
        {
            DesignerCanvas.DesignerCanvas canvas = newSelected.thisCanvas;
            buttonPaste.CommandTarget = canvas;
            pasteKey.CommandTarget = canvas;

            buttonCopy.CommandTarget = canvas;
            copyKey.CommandTarget = canvas;

            buttonCut.CommandTarget = canvas;
            cutKey.CommandTarget = canvas;

            buttonDelete.CommandTarget = canvas;
            delKey.CommandTarget = canvas;

            buttonAL.CommandTarget = canvas;
            buttonHC.CommandTarget = canvas;
            buttonAR.CommandTarget = canvas;
            buttonAT.CommandTarget = canvas;
            buttonVC.CommandTarget = canvas;
            buttonAB.CommandTarget = canvas;
            buttonDH.CommandTarget = canvas;
            buttonDV.CommandTarget = canvas;
            buttonGP.CommandTarget = canvas;
            buttonUG.CommandTarget = canvas;
            buttonBF.CommandTarget = canvas;
            buttonBTF.CommandTarget = canvas;
            buttonSB.CommandTarget = canvas;
            buttonSTB.CommandTarget = canvas;

        }
        #endregion

        /// <summary>
        /// Loads the FSC support files into the view model's FSC manager. Any failure becomes one
        /// message box, and the window still opens.
        /// </summary>
        private void LoadRequiredFiles()
        {
            try
            {
                FileHandler.LoadRequiredFSCFiles(this.ViewModel.FSCNodeManager);
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error occurred loading some of the required files", "Required files error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Copies one node from another FSC file into the open drawing under a new node number. The
        /// file is unzipped to XML, and its nodes are read into a temporary manager so the user can
        /// pick one. The picked node's canvases are retargeted to the new number and opened into
        /// the existing manager, after which the tree, title blocks, off-pages and the manager's
        /// MDBList are refreshed. Any failure shows one message, and the finally block closes the
        /// progress popup.
        /// </summary>
        private void AppendNode_Click(object sender, RoutedEventArgs e)
        {
            // The popup is made with 5 steps, matching the Update calls from 1.0 to 5.0 below.
            PopUpProgress progress = new PopUpProgress(5);
            progress.Show();

            try
            {
                XElement newFile = null;
                FSCNodeManager ExistingNodes = this.ViewModel.FSCNodeManager;
                FSCNodeManager NewFile = new FSCNodeManager();

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Fuel System Controller Files (*.pfsc/*.pfscs)|*.pfsc;*.pfscs;|All Files (*.*)|*.*";

                bool? result = dialog.ShowDialog();
                // Cancelling returns at once; the finally block still closes the progress popup.
                if (result != true)
                {
                    return;
                }

                //check that the file being opened is compressed as expected
                if (FileHandler.HasFileSignature(dialog.FileName, FileSignatures.GZIP.Item1, FileSignatures.GZIP.Item2))
                {
                    // Only files that start with the GZIP signature are loaded. For any other file
                    // newFile stays null, and the next line throws into the catch.
                    using (FileStream fileStream = File.Open(dialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                    using (GZipStream compressionStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    {
                        newFile = XElement.Load(compressionStream);
                    }
                }

                progress.Update(1.0, "Reading Itemdef");

                string itemDefString = newFile.Element("FSCItemDef").Value;
                string memMap = newFile.Element("FSCMemMap")?.Value;
                // A file with no memory map element loads with "1" as the map.
                NewFile.OpenBlockwareVersion(itemDefString, memMap ?? "1");

                progress.Update(2.0, "Building Source Nodes");

                List<XElement> nodes = newFile.Elements("Nodes").Elements("Node").ToList();
                foreach (XElement nodeElement in nodes)
                {
                    FSCNode opencurrent = new FSCNode();
                    opencurrent.NodeNumber = Convert.ToInt32(nodeElement.Element("NodeNumber").Value);
                    opencurrent.Description = nodeElement.Element("Description").Value;
                    // Missing NextBlockNum and BlockIncrement elements default to 4 and 1 here and
                    // for the destination node.
                    opencurrent.NextBlockNumber = Convert.ToInt32(nodeElement.Element("NextBlockNum")?.Value ?? "4");
                    opencurrent.NextBlockincrement = Convert.ToInt32(nodeElement.Element("BlockIncrement")?.Value ?? "1");
                    NewFile.AddNode(opencurrent);
                }

                NodeSelectPage nodepage = new NodeSelectPage(NewFile);
                nodepage.ShowDialog();
                // The selection is read after the dialog closes. If no node was picked,
                // SelectedNode is null and the throw lands in the catch.
                int selectedNodeNumber = nodepage.SelectedNode.NodeNumber;

                progress.Update(3.0, "Building Destination Node");

                // The new number is one above the highest existing node number, or 0 when there
                // are none. With existing nodes 1 and 3, the appended node becomes 4.
                int newNodeNumber = ExistingNodes.Nodes.Count > 0 ? Convert.ToInt32(ExistingNodes.Nodes.Values.Max(node => node.NodeNumber)) + 1 : 0;
                // Single requires exactly one Node element with the picked number, so a file with
                // duplicate node numbers throws here.
                XElement sourceNode = nodes.Where(node => node.Element("NodeNumber").Value == selectedNodeNumber.ToString()).Single();
                FSCNode destinationnode = new FSCNode();
                destinationnode.NodeNumber = newNodeNumber;
                destinationnode.Description = sourceNode.Element("Description").Value;
                destinationnode.NextBlockNumber = Convert.ToInt32(sourceNode.Element("NextBlockNum")?.Value ?? "4"); 
                destinationnode.NextBlockincrement = Convert.ToInt32(sourceNode.Element("BlockIncrement")?.Value ?? "1"); 
                ExistingNodes.AddNode(destinationnode);
                progress.Update(4.0, "Appending Node");
                if (ExistingNodes.Nodes.Count > 0)
                {
                    // Canvases are matched to the node through their PCCIV_Node element. Their
                    // node numbers are rewritten in the XML before opening, so each page loads
                    // under the destination node.
                    List<XElement> targetCanvases = newFile.Elements("Canvases").Elements("Canvas").Where(canvas => canvas.Element("PCCIV_Node").Value == selectedNodeNumber.ToString()).ToList();

                    //set the node as the one we're using in our current file
                    targetCanvases.ForEach(canvas => canvas.Element("PCCIV_Node").Value = destinationnode.NodeNumber.ToString());
                    foreach (XElement page in targetCanvases)
                    {
                        DesignerCanvas.DesignerCanvas dc = new DesignerCanvas.DesignerCanvas(ExistingNodes);
                        dc.canVMod.Open(page, dc, ControllerType.FSC);
                        // A tab is added only for canvases that the manager accepts.
                        if (ExistingNodes.AddCanvas(dc))
                        {
                            ExistingNodes.AddTab(dc);
                        }
                    }
                }

                progress.Update(5.0, "Updating UI");

                // The tree is rebuilt on the StartWindow held by App.Instance so the appended node
                // and its pages appear.
                App.Instance.StartWindow.AddNodesToTree();

                foreach (DesignerCanvas.DesignerCanvas dc in ExistingNodes.ExistingCanvas)
                {
                    foreach (DesignerItem ditem in dc.Children.OfType<DesignerItem>())
                    {
                        // Every canvas in the drawing has its title blocks restored, not only the
                        // appended ones.
                        if (ditem.itemType == "TitleBlock")
                        {
                            TitleBlock Tb = (TitleBlock)ditem.Content;
                            Tb.restoreNodePage();
                        }
                    }
                }
                // Off-page links are resolved and colored across the whole drawing before the
                // quick check runs.
                ExistingNodes.ResolveOffpages();
                ExistingNodes.ColorOffpages();
                ExistingNodes.QuickCheck();
                foreach (DesignerCanvas.DesignerCanvas canv in ExistingNodes.ExistingCanvas)
                {
                    canv.canVMod.fixAdjornerInheritance(canv);
                    ExistingNodes.MDBList.addCanvas(canv);
                }
                // Every canvas is registered with MDBList before the duplicate check runs over the
                // whole list.
                ExistingNodes.MDBList.checkForDuplicates();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not append the selected node to the file open in velvavio", "Append Node Error", MessageBoxButton.OK);
            }
            finally
            {
                progress?.Close();
            }
        }

        /// <summary>
        /// Saves the window placement first and only then asks about unsaved changes. A close that
        /// the user cancels has therefore still stored the placement.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            //Remember the window location and size
            VelvaVio.Properties.Settings.Default.WindowLocation = new System.Drawing.Point(Convert.ToInt32(this.Left), Convert.ToInt32(this.Top));
            // A maximized or minimized window stores its RestoreBounds size, so the next start
            // opens at the normal-state size. Convert.ToInt32 rounds the double values to the
            // nearest whole number.
            if (this.WindowState == WindowState.Normal)
            {
                VelvaVio.Properties.Settings.Default.WindowSize = new System.Drawing.Size(Convert.ToInt32(this.Width), Convert.ToInt32(this.Height));
            }
            else
            {
                VelvaVio.Properties.Settings.Default.WindowSize = new System.Drawing.Size(Convert.ToInt32(this.RestoreBounds.Size.Width), Convert.ToInt32(this.RestoreBounds.Size.Height));
            }
            // Settings are written to disk now, before the save prompt can cancel the close.
            VelvaVio.Properties.Settings.Default.Save();

            //Remember to save the nodemanagers if changes were made and they'd like to save it
            if (DrawFileInfo.ChangesMade)
            {
                // Yes saves each manager that has nodes, and No closes without saving.
                MessageBoxResult result = MessageBox.Show(this, "You have not saved your changes.  Would you like to Save?", "Changes not Saved", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                        if (this.ViewModel.PCC44NodeManager.Nodes.Count > 0)
                        {
                            ViewModel.PCC44NodeManager.Save(false, string.Empty);
                        }

                        if(this.ViewModel.FSCNodeManager.Nodes.Count > 0)
                        {
                            this.ViewModel.FSCNodeManager.Save(false, string.Empty);
                        }
                    
                }
                else if (result == MessageBoxResult.No)
                {

                  
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    // Cancel keeps the window open. Nothing has been saved except the window
                    // placement.
                    e.Cancel = true;
                }
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {        
            base.OnClosed(e);
            // Closes any running PCC4 examiner before the application is shut down.
            if(this.ViewModel.PCC44NodeManager.checkForExaminer())
            {
                this.ViewModel.PCC44NodeManager.closeExandWW();
            }
            //This will also close the Window
            System.Windows.Application.Current.Shutdown();
        }
    }
}
