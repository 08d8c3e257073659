/*
 * Holds one drawing page's state and carries out each edit to it: items are dropped, numbered and
 * given connectors built from per-shape templates, connections join them and can be split by
 * junction dots or off-page pairs, and deleted items take their connections and held Modbus
 * addresses with them. Save writes the page to XML through saveItem, saveConnection and saveTag.
 * Open and Paste both read through read, which takes items first, then connections resolved by
 * item ID and connector name, then dependent connections by ID. canMod holds the page's values and
 * lists, while the node manager chosen by the constructor supplies block numbering, off-page
 * groups and the Modbus list. dc.Openning stays true while read runs, and AddConnToCanvas skips
 * its geometry update while it is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using DraveZa_Library;
using VelvaVio.FSCBufferObjects;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View.Resources;
using VelvaVio.ViewModel.Base;

namespace VelvaVio.ViewModel.DesignerCanvasVM
{
    /// <summary>
    /// The state of one drawing page (node, page, title, description, the controller and node
    /// manager it belongs to, its connections) and what is done to it: items and connections
    /// added, inserted and deleted, the title block, junctions, and the page read from and
    /// written to the drawing file.
    /// <para>
    /// The page XML is the one the PCC3 conversion writes: Canvas with PCCIV_Node, Page,
    /// Description, DesignerItems/DesignerItem and Connections/Connection. A connection names
    /// its ends by item ID and connector name ("Left", "Right", "Left2", ...).
    /// </para>
    /// </summary>
    public class DesignerCanvasVM : ViewModelBase
    {
        /// <summary>
        /// Backing store for Node, Page, the title, Description and the three lists; the properties
        /// below read and write straight through to it.
        /// </summary>
        private DesignerCanvasModel canMod = new DesignerCanvasModel();

        /// <summary>
        /// Each constructor sets only one of these two; members that need the node manager test
        /// pcc4NMtoUse for null and otherwise use fscNMtoUse.
        /// </summary>
        public PCCIV_NodeManager pcc4NMtoUse;
        public FSCNodeManager fscNMtoUse;

        /// <summary>
        /// The page this view model belongs to; set by the page.
        /// </summary>
        internal DesignerCanvas canvas;

        /// <summary>
        /// Passed to changeTextBlock to lay out block text, and overwritten by Open with the
        /// controller the page is opened for.
        /// </summary>
        public ControllerType TargetController { get; set; }

        /// <summary>
        /// A PCC4 page: fscNMtoUse stays null, so block numbering, off-page groups and the Modbus
        /// list all come from this manager.
        /// </summary>
        public DesignerCanvasVM(PCCIV_NodeManager nmToUse)
        {
            pcc4NMtoUse = nmToUse;
            TargetController = ControllerType.PCC4;
        }

        /// <summary>
        /// An FSC page: blocks are numbered through their VisualBlock form, and the other services
        /// come from this manager.
        /// </summary>
        public DesignerCanvasVM(FSCNodeManager nmToUse)
        {
            fscNMtoUse = nmToUse;
            TargetController = ControllerType.FSC;
        }

        #region state

        /// <summary>
        /// The Modbus address list of the drawing this page belongs to.
        /// </summary>
        public ModbusList MDBUSLINK
        {
            // The PCC4 manager's list when one is set, otherwise the FSC manager's.
            get { return pcc4NMtoUse != null ? pcc4NMtoUse.MDBList : fscNMtoUse.MDBList; }
        }

        /// <summary>
        /// Indexes the node manager's Nodes in numberBlock, so it must be set before any block on
        /// the page is numbered.
        /// </summary>
        public int Node
        {
            get { return canMod.Node; }
            set
            {
                canMod.Node = value;
                RaisePropertyChanged("Node");
            }
        }

        /// <summary>
        /// Title is raised too, because the default title is built from the page number: with no
        /// title set, setting Page to 4 changes Title to "Page 4".
        /// </summary>
        public int Page
        {
            get { return canMod.Page; }
            set
            {
                canMod.Page = value;
                RaisePropertyChanged("Page");
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// "Page n" until the page is given a title of its own.
        /// </summary>
        public string Title
        {
            // canMod.title stays null until a title is set, and Save writes a Title element only
            // when it is not null.
            get { return canMod.title ?? "Page " + Page; }
            set
            {
                canMod.title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Written by Save and read back by Open as the page's Description element.
        /// </summary>
        public string Description
        {
            get { return canMod.Description; }
            set { canMod.Description = value; }
        }

        /// <summary>
        /// Every connection on the page; AddConnToCanvas and readConnection add to it, and
        /// DeleteConnection removes from it.
        /// </summary>
        public ObservableCollection<Connection> ConnectionsLt
        {
            get { return canMod.Connections; }
        }

        /// <summary>
        /// DeleteConnection removes a connection from this list as well as from ConnectionsLt.
        /// </summary>
        public ObservableCollection<Connection> CurrViewConnectionsLt
        {
            get { return canMod.CurrViewConnections; }
        }

        /// <summary>
        /// DeleteDesignerItem removes the item from this list as well as from the page's children.
        /// </summary>
        public ObservableCollection<DesignerItem> CurrViewDItemsLt
        {
            get { return canMod.CurrViewDItems; }
        }

        #endregion

        #region items

        /// <summary>
        /// Every page carries one title block, fixed at its lower right corner.
        /// </summary>
        public void addFixedTitleBlock(DesignerCanvas dc)
        {
            // A page that already has a title block is left as it is, so calling this twice adds
            // only one.
            if (dc.Children.OfType<DesignerItem>().Any(i => i.itemType == "TitleBlock"))
            {
                return;
            }
            // The title block is given this view model so it can show the page's values.
            TitleBlock titleBlock = new TitleBlock(this);
            DesignerItem item = new DesignerItem("")
            {
                itemType = "TitleBlock",
                IsNonBlock = true,
                Content = titleBlock,
                Width = 700,
                Height = 150
            };
            // Places the block 20 in from the right and bottom edges: on a 1600 by 1000 page its
            // corner lands at 880, 830.
            Canvas.SetLeft(item, dc.Width - item.Width - 20);
            Canvas.SetTop(item, dc.Height - item.Height - 20);
            dc.Children.Add(item);
            // Drawn once the item is among the page's children.
            titleBlock.redrawTitleBlock(this);
        }

        public void addItemtoCanvas(DesignerItem item, DesignerCanvas dc)
        {
            // An item already on the page keeps its z-order and is not added twice, but its
            // connectors are still prepared.
            if (!dc.Children.Contains(item))
            {
                // Stacks the new item above those present by using the child count as its z-index:
                // with 12 children it gets 12.
                Canvas.SetZIndex(item, dc.Children.Count);
                dc.Children.Add(item);
            }
            // Runs after the add because prepareConnectors finds the page through the item's
            // Parent to list its connectors.
            prepareConnectors(item);
        }

        public void BringToFront(DesignerCanvas dc, DesignerItem item)
        {
            // The highest z-index among all children, or 0 on an empty page; the item goes one
            // above that, so children at 3, 7 and 5 put it at 8.
            int top = dc.Children.OfType<UIElement>().Select(Canvas.GetZIndex).DefaultIfEmpty(0).Max();
            Canvas.SetZIndex(item, top + 1);
        }

        /// <summary>
        /// Removes an item with every connection on its connectors, and lets go of its off-page
        /// group and of the Modbus addresses its tags held.
        /// </summary>
        public void DeleteDesignerItem(DesignerItem item, DesignerCanvas dc)
        {
            // Connections are removed first, while the item's connectors can still be listed
            // through the page.
            List<Connector> connectors = new List<Connector>();
            dc.GetConnectors(item, connectors);
            foreach (Connector connector in connectors)
            {
                // The list is copied with ToList, so removing connections during the loop does not
                // change what is being enumerated.
                foreach (Connection connection in connector.conVMod.ConnectionsLt.ToList())
                {
                    DeleteConnection(connection, dc);
                }
            }
            // The item is taken out of its off-page group only while it is still one of that
            // group's members.
            if (item.offscreenBlock != null && item.offscreenBlock.theseOffpages.Contains(item))
            {
                item.offscreenBlock.removeItem(item);
            }
            // Each register address mapped to this item is freed; the addresses are collected with
            // ToList first so the collection is not changed while it is enumerated.
            foreach (int address in MDBUSLINK.usedRegs.Where(r => r.Value == item).Select(r => r.Key).ToList())
            {
                MDBUSLINK.usedRegs.Remove(address);
            }
            // Coils are freed the same way as registers.
            foreach (int address in MDBUSLINK.usedCoils.Where(c => c.Value == item).Select(c => c.Key).ToList())
            {
                MDBUSLINK.usedCoils.Remove(address);
            }
            // The item leaves the selection before it leaves the page.
            dc.SelectionService.RemoveFromSelection(item);
            CurrViewDItemsLt.Remove(item);
            dc.Children.Remove(item);
        }

        /// <summary>
        /// Drops an item onto the page as it comes from the palette. A block gets its own copy of
        /// the palette block's inputs and outputs and the node's next block number.
        /// </summary>
        internal DesignerItem createDroppedItem(DragObject dragObject, Point position, DesignerCanvas dc)
        {
            // The palette entry carries its content as XAML text, and each drop parses it afresh,
            // so every dropped item gets its own content object.
            object content = XamlReader.Load(XmlReader.Create(new StringReader(dragObject.Xaml)));
            DesignerItem item = new DesignerItem("");
            item.Content = content;
            // An item counts as a block when its content is a BlockVM; any other content is a
            // plain drawing element.
            BlockVM block = content as BlockVM;
            if (block != null)
            {
                item.itemType = "Block";
                // Ties the block to its item's ID.
                block.UniqueID = item.ID;
                // The lists are copies with each entry cloned, so editing this block's inputs and
                // outputs leaves the palette's lists unchanged.
                block.Inputs = cloneItems(dragObject.Inputs);
                block.Outputs = cloneItems(dragObject.Outputs);
                // Sized to match the cloned lists: a block with 3 inputs and 2 outputs gets arrays
                // of 3 and 2.
                block.occupiedInp = new int[block.Inputs.Count];
                block.occupiedOut = new int[block.Outputs.Count];
                // false, because a fresh drop has no number of its own to keep.
                numberBlock(block, dc, false);
                // The block lays out its text for the target controller, and the size it returns
                // becomes the item's size.
                Size size = block.changeTextBlock(TargetController);
                item.Width = size.Width;
                item.Height = size.Height;
            }
            else
            {
                // The type is the first element name found in the content, or null when no element
                // has one.
                item.itemType = nameOf(content as FrameworkElement);
                item.IsNonBlock = true;
                // Sized only when the palette gives a size; otherwise the item keeps the size it
                // starts with.
                if (dragObject.DesiredSize.HasValue)
                {
                    item.Width = dragObject.DesiredSize.Value.Width;
                    item.Height = dragObject.DesiredSize.Value.Height;
                }
            }
            // An unset (NaN) size counts as 0, which places such an item with its corner at the
            // drop point.
            double width = double.IsNaN(item.Width) ? 0 : item.Width;
            double height = double.IsNaN(item.Height) ? 0 : item.Height;
            // Centres the item on the drop point, clamped to the page: a 100-wide item dropped at
            // X 30 would start at -20 and is put at 0.
            Canvas.SetLeft(item, Math.Max(0, position.X - width / 2));
            Canvas.SetTop(item, Math.Max(0, position.Y - height / 2));
            return item;
        }

        /// <summary>
        /// Returns an empty list for null input, so callers can always take Count and size their
        /// arrays from it.
        /// </summary>
        private static List<BlockItem> cloneItems(List<BlockItem> items)
        {
            List<BlockItem> copies = new List<BlockItem>();
            if (items != null)
            {
                foreach (BlockItem item in items)
                {
                    // Each item's Clone result is cast back to BlockItem.
                    copies.Add((BlockItem)item.Clone());
                }
            }
            return copies;
        }

        /// <summary>
        /// Gives a block the next number of its node, as the node's block list hands them out. A
        /// pasted PCC4 block keeps its number while no block of the node holds it.
        /// </summary>
        private void numberBlock(BlockVM block, DesignerCanvas dc, bool paste)
        {
            // The PCC4 node's block list numbers the BlockVM itself.
            if (pcc4NMtoUse != null)
            {
                pcc4NMtoUse.Nodes[Node].blockNum.addBlock(block, dc, paste);
            }
            else
            {
                // FSC numbering needs the block's FSC form built from the loaded item definitions;
                // the number that form receives is then copied back to the BlockVM.
                VisualBlock visualBlock = BlockVMtoVisualBlockConverter(block, BelviLia.GlobalVariables.LoadedItemDef);
                // A block that the loaded item set does not know gets no number here.
                if (visualBlock != null)
                {
                    fscNMtoUse.Nodes[Node].BlockNumberList.AddBlock(visualBlock, dc);
                    block.blockNumber = visualBlock.blockNumber;
                    block.addNum = visualBlock.addNum;
                }
            }
        }

        /// <summary>
        /// Non-block items are named by their content: the first element name in it, as in
        /// Border Name="DataTagFlag".
        /// </summary>
        private static string nameOf(FrameworkElement element)
        {
            // Walks the logical tree depth first: the element's own name wins, then each child's
            // subtree in turn.
            if (element == null)
            {
                return null;
            }
            if (!String.IsNullOrEmpty(element.Name))
            {
                return element.Name;
            }
            // Only FrameworkElement children are searched; text and other logical children are
            // passed over.
            foreach (FrameworkElement child in LogicalTreeHelper.GetChildren(element).OfType<FrameworkElement>())
            {
                string name = nameOf(child);
                if (name != null)
                {
                    return name;
                }
            }
            return null;
        }

        /// <summary>
        /// Junction dots stay on the page with their connections; only their visibility changes.
        /// </summary>
        public void hideAdjoiners(DesignerCanvas dc)
        {
            foreach (DesignerItem item in dc.Children.OfType<DesignerItem>().Where(i => i.itemType == "AdjoinerDot"))
            {
                item.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Makes the dots that hideAdjoiners hid visible again.
        /// </summary>
        public void showAdjoiners(DesignerCanvas dc)
        {
            foreach (DesignerItem item in dc.Children.OfType<DesignerItem>().Where(i => i.itemType == "AdjoinerDot"))
            {
                item.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region connectors

        /// <summary>
        /// Parsed templates shared by every page and keyed by shape: "dot", "flag", or
        /// inputs:outputs for blocks, so a block with 2 inputs and 1 output uses "2:1".
        /// </summary>
        private static Dictionary<string, ControlTemplate> connectorTemplates = new Dictionary<string, ControlTemplate>();

        /// <summary>
        /// The connectors of an item, as a template for its PART_ConnectorDecorator. A block has
        /// one connector on the left per input (Left1, Left2, ...) and one on the right per output
        /// (Right1, ...); a junction one on each side; tags and off-page connectors Left and
        /// Right; anything else none.
        /// </summary>
        private static ControlTemplate connectorTemplate(DesignerItem item)
        {
            string key;
            string connectors;
            BlockVM block = item.Content as BlockVM;
            if (item.itemType == "Block" && block != null)
            {
                // Every block gets at least one connector on each side: 0 inputs and 3 outputs
                // give the key "1:3".
                int inputs = Math.Max(1, block.Inputs.Count);
                int outputs = Math.Max(1, block.Outputs.Count);
                key = inputs + ":" + outputs;
                // Connectors stack in one column on each edge, and their names are numbered from
                // 1, so findConnector can fall back by stripping the digits.
                connectors = "<UniformGrid Columns=\"1\" HorizontalAlignment=\"Left\" Margin=\"-4,0,0,0\">"
                    + String.Concat(Enumerable.Range(1, inputs).Select(i => "<s:Connector x:Name=\"Left" + i + "\"/>"))
                    + "</UniformGrid><UniformGrid Columns=\"1\" HorizontalAlignment=\"Right\" Margin=\"0,0,-4,0\">"
                    + String.Concat(Enumerable.Range(1, outputs).Select(i => "<s:Connector x:Name=\"Right" + i + "\"/>"))
                    + "</UniformGrid>";
            }
            else if (item.itemType == "AdjoinerDot")
            {
                key = "dot";
                connectors = "<s:Connector x:Name=\"Left\" HorizontalAlignment=\"Left\" Margin=\"-4,0,0,0\"/>"
                    + "<s:Connector x:Name=\"Top\" VerticalAlignment=\"Top\" Margin=\"0,-4,0,0\"/>"
                    + "<s:Connector x:Name=\"Right\" HorizontalAlignment=\"Right\" Margin=\"0,0,-4,0\"/>"
                    + "<s:Connector x:Name=\"Bottom\" VerticalAlignment=\"Bottom\" Margin=\"0,0,0,-4\"/>";
            }
            else if (item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag" || item.itemType == "MultiTagFlag" || item.itemType == "OffPageConnector")
            {
                // Tags and off-page connectors share one two-sided template.
                key = "flag";
                connectors = "<s:Connector x:Name=\"Left\" HorizontalAlignment=\"Left\" Margin=\"-4,0,0,0\"/>"
                    + "<s:Connector x:Name=\"Right\" HorizontalAlignment=\"Right\" Margin=\"0,0,-4,0\"/>";
            }
            else
            {
                // Items of other types get no template, and prepareConnectors then leaves their
                // decorator's template as it is.
                return null;
            }
            // Each template is parsed once per key and then reused; the s prefix maps to the
            // namespace of Connector so the XAML can create connectors.
            if (!connectorTemplates.ContainsKey(key))
            {
                connectorTemplates[key] = (ControlTemplate)XamlReader.Parse(
                    "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" "
                    + "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" "
                    + "xmlns:s=\"clr-namespace:VelvaVio.View.DesignerCanvas;assembly=VelvaVio\"><Grid>"
                    + connectors + "</Grid></ControlTemplate>");
            }
            return connectorTemplates[key];
        }

        /// <summary>
        /// Builds the item's template and connectors now, so connections can be tied to them
        /// before the page is shown, and gives each connector the side its name says.
        /// </summary>
        private void prepareConnectors(DesignerItem item)
        {
            // The template is applied now rather than when the item is first shown, so
            // PART_ConnectorDecorator can be found.
            item.ApplyTemplate();
            Control decorator = item.Template == null ? null : item.Template.FindName("PART_ConnectorDecorator", item) as Control;
            if (decorator != null)
            {
                ControlTemplate template = connectorTemplate(item);
                // Assigned only when it differs, so connectors already in place are not rebuilt.
                if (template != null && decorator.Template != template)
                {
                    decorator.Template = template;
                }
                // Builds the connectors from the decorator's template straight away.
                decorator.ApplyTemplate();
            }
            List<Connector> connectors = new List<Connector>();
            // Connectors are listed through the page, so an item not yet on a page gets its
            // template but no orientations.
            DesignerCanvas dc = item.Parent as DesignerCanvas;
            if (dc != null)
            {
                dc.GetConnectors(item, connectors);
            }
            foreach (Connector connector in connectors)
            {
                // Matches by name prefix: Left and Left1 become Left, Right3 becomes Right, and
                // Top and Bottom follow their names; a name with none of these prefixes keeps its
                // orientation.
                foreach (ConnectorOrientation side in new[] { ConnectorOrientation.Left, ConnectorOrientation.Top, ConnectorOrientation.Right, ConnectorOrientation.Bottom })
                {
                    if (connector.Name.StartsWith(side.ToString()))
                    {
                        connector.OrientationCO = side;
                    }
                }
            }
        }

        /// <summary>
        /// The connector of an item with this name. A name past the item's connectors (Left9 on a
        /// block of four inputs) falls back to the last connector on that side.
        /// </summary>
        private static Connector findConnector(DesignerItem item, string name, DesignerCanvas dc)
        {
            // An exact name match comes first.
            List<Connector> connectors = new List<Connector>();
            dc.GetConnectors(item, connectors);
            Connector found = connectors.FirstOrDefault(c => c.Name == name);
            if (found == null && !String.IsNullOrEmpty(name))
            {
                // Stripping trailing digits gives the side. Left9 on a four-input block becomes
                // Left, and the last connector starting with Left in GetConnectors' order is
                // taken. An unnumbered Left on a block matches that way too.
                string side = name.TrimEnd("0123456789".ToCharArray());
                found = connectors.LastOrDefault(c => c.Name.StartsWith(side));
            }
            return found;
        }

        /// <summary>
        /// Puts the branch connectors of a connection on its connector decorator, each where its
        /// position says.
        /// </summary>
        public void setConnectionConnectorDecoratorTemplate(Connection conn)
        {
            // Templates are applied so that PART_ConnectorDec and its PART_BranchCanvas can be
            // looked up; if either is missing, the call does nothing.
            conn.ApplyTemplate();
            Control decorator = conn.Template == null ? null : conn.Template.FindName("PART_ConnectorDec", conn) as Control;
            if (decorator == null)
            {
                return;
            }
            decorator.ApplyTemplate();
            Canvas branchCanvas = decorator.Template.FindName("PART_BranchCanvas", decorator) as Canvas;
            if (branchCanvas == null)
            {
                return;
            }
            foreach (Connector branch in conn.connVMod.branchConns)
            {
                // An element can have only one parent panel, so a branch connector is taken from
                // its old panel before it joins this canvas.
                if (branch.Parent != branchCanvas)
                {
                    Panel oldParent = branch.Parent as Panel;
                    if (oldParent != null)
                    {
                        oldParent.Children.Remove(branch);
                    }
                    branchCanvas.Children.Add(branch);
                }
                // The position is set again on every call, even for connectors already on the
                // canvas, so each branch sits at its stored PositionPt.
                Canvas.SetLeft(branch, branch.conVMod.PositionPt.X);
                Canvas.SetTop(branch, branch.conVMod.PositionPt.Y);
            }
        }

        #endregion

        #region connections

        /// <summary>
        /// Safe to call twice with the same connection: each step checks first, so the ends, the
        /// page and the list each hold the connection once.
        /// </summary>
        public void AddConnToCanvas(Connection conn, DesignerCanvas dc)
        {
            foreach (Connector end in new[] { conn.connVMod.SourceCt, conn.connVMod.SinkCt })
            {
                if (end != null && !end.conVMod.ConnectionsLt.Contains(conn))
                {
                    end.conVMod.ConnectionsLt.Add(conn);
                }
            }
            if (!dc.Children.Contains(conn))
            {
                // A new connection stacks above everything present, as in addItemtoCanvas.
                Canvas.SetZIndex(conn, dc.Children.Count);
                dc.Children.Add(conn);
            }
            if (!ConnectionsLt.Contains(conn))
            {
                ConnectionsLt.Add(conn);
            }
            // Geometry is not updated while the page is flagged as opening.
            if (!dc.Openning)
            {
                conn.connVMod.forceGeometryUpdate();
            }
        }

        /// <summary>
        /// Does exactly what AddConnToCanvas does.
        /// </summary>
        public void AddConnToCanvas2(Connection conn, DesignerCanvas dc)
        {
            AddConnToCanvas(conn, dc);
        }

        public void DeleteConnection(Connection conn, DesignerCanvas dc)
        {
            // The connection is deselected and unloaded, then dropped from the page and both
            // lists.
            dc.SelectionService.RemoveFromSelection(conn);
            conn.unloadConnection();
            dc.Children.Remove(conn);
            ConnectionsLt.Remove(conn);
            CurrViewConnectionsLt.Remove(conn);
        }

        /// <summary>
        /// Splits a connection at an item: the connection now ends at the item's connector facing
        /// inSide, and a new one runs from its connector facing outSide to where the connection
        /// ended, carrying the same signal.
        /// </summary>
        public void insertItem(DesignerItem item, DesignerCanvas dc, Connection conn, ConnectorOrientation inSide, ConnectorOrientation outSide)
        {
            // The item goes on the page first, so its connectors are oriented and can be picked by
            // the side they face.
            addItemtoCanvas(item, dc);
            List<Connector> connectors = new List<Connector>();
            dc.GetConnectors(item, connectors);
            // Takes the first connector facing each side; a junction dot has one per side.
            Connector into = connectors.FirstOrDefault(c => c.OrientationCO == inSide);
            Connector outOf = connectors.FirstOrDefault(c => c.OrientationCO == outSide);
            // Without a connector on either side nothing is split, and the item stays on the page
            // unconnected.
            if (into == null || outOf == null)
            {
                return;
            }
            // The old sink and its arrow move to the new connection, and the shortened connection
            // ends at the item with no arrow.
            Connector oldSink = conn.connVMod.SinkCt;
            ArrowSymbol sinkArrow = conn.connVMod.SinkArrowSymbolAS;
            conn.connVMod.SinkCt = into;
            conn.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;

            Connection next = new Connection(outOf, oldSink);
            next.connVMod.SinkArrowSymbolAS = sinkArrow;
            // sourceaddNum, sinkaddNum, the output and the input with their names are copied, so
            // both halves carry the same signal.
            next.connVMod.sourceaddNum = conn.connVMod.sourceaddNum;
            next.connVMod.sinkaddNum = conn.connVMod.sinkaddNum;
            next.connVMod.OutputBi = conn.connVMod.OutputBi;
            next.connVMod.OutputNameTxT = conn.connVMod.OutputNameTxT;
            next.connVMod.InputBi = conn.connVMod.InputBi;
            next.connVMod.InputNameTxT = conn.connVMod.InputNameTxT;
            if (item.itemType == "AdjoinerDot")
            {
                // Everything leaving a junction traces back to the connection that feeds it.
                foreach (Connector connector in connectors)
                {
                    connector.conVMod.branchConnectionSource = conn;
                }
                // A branch leaving a junction shows no short output name, and the feeding
                // connection hides its sink text at the dot.
                next.connVMod.OutputShortNameTxT = "";
                conn.connVMod.SinkTxtVisibilityVb = Visibility.Hidden;
            }
            // The new half is added before the shortened half's geometry is refreshed for its new
            // sink.
            AddConnToCanvas(next, dc);
            conn.connVMod.forceGeometryUpdate();
        }

        /// <summary>
        /// A junction dot where the connection passes through point, entered from the side the
        /// connection comes from.
        /// </summary>
        public DesignerItem insertJunctionAtPoint(Connection conn, Point point, DesignerCanvas dc)
        {
            // An 8 by 8 black dot whose ellipse lets hits pass through to the item.
            DesignerItem dot = new DesignerItem("")
            {
                itemType = "AdjoinerDot",
                IsNonBlock = true,
                Width = 8,
                Height = 8,
                Content = new Ellipse() { Fill = Brushes.Black, IsHitTestVisible = false }
            };
            // The dot takes the value type of the item feeding the connection, when there is one.
            DesignerItem source = conn.connVMod.SourceCt == null ? null : conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
            if (source != null)
            {
                dot.valType = source.valType;
            }
            // Offset by half the dot's size so it is centred on point: a point at 200, 80 puts its
            // corner at 196, 76.
            Canvas.SetLeft(dot, point.X - 4);
            Canvas.SetTop(dot, point.Y - 4);
            ConnectorOrientation inSide;
            ConnectorOrientation outSide;
            // The sides come from the connection's direction at point, so a connection running
            // left enters the dot from the right.
            travelSides(conn, point, out inSide, out outSide);
            insertItem(dot, dc, conn, inSide, outSide);
            return dot;
        }

        /// <summary>
        /// Splits a connection with a pair of off-page connectors at point: the connection ends at
        /// the first, the second feeds where it ended. Both take the name given to the first.
        /// </summary>
        public void insertOffpageAtPoint(Connection conn, Point point, DesignerCanvas dc)
        {
            // Both connectors are 100 wide: the first ends 10 left of point and the second starts
            // 10 right of it, and a top 12 above point roughly centres their height of 25.
            DesignerItem into = newOffpage(point.X - 110, point.Y - 12);
            DesignerItem outOf = newOffpage(point.X + 10, point.Y - 12);
            addItemtoCanvas(into, dc);
            addItemtoCanvas(outOf, dc);
            // The connection is cut into the first connector's Left side and leaves the second
            // connector from its Right side.
            Connector intoLeft = findConnector(into, "Left", dc);
            Connector outOfRight = findConnector(outOf, "Right", dc);
            // Without both connectors, the two off-page items stay on the page and the connection
            // is left whole.
            if (intoLeft == null || outOfRight == null)
            {
                return;
            }
            Connector oldSink = conn.connVMod.SinkCt;
            conn.connVMod.SinkCt = intoLeft;
            Connection next = new Connection(outOfRight, oldSink);
            // Only sink-side values go to the new half (arrow, sinkaddNum and the input); the
            // first half keeps its source side.
            next.connVMod.SinkArrowSymbolAS = conn.connVMod.SinkArrowSymbolAS;
            next.connVMod.sinkaddNum = conn.connVMod.sinkaddNum;
            next.connVMod.InputBi = conn.connVMod.InputBi;
            next.connVMod.InputNameTxT = conn.connVMod.InputNameTxT;
            AddConnToCanvas(next, dc);
            conn.connVMod.forceGeometryUpdate();

            // The first connector is named in a dialog; on OK, with a group set, the second
            // connector joins that group and takes its name.
            OffPageScreen screen = new OffPageScreen(into);
            if (screen.ShowDialog() == true && into.offscreenBlock != null)
            {
                into.offscreenBlock.addItem(outOf);
                outOf.OffPageName = into.OffPageName;
                // The second connector's content is rewritten through its XAML text to show the
                // name in place of "Offpage", then its connectors are prepared again for the new
                // content.
                outOf.Content = XamlReader.Parse(XamlWriter.Save(outOf.Content).Replace("Text=\"Offpage\"", "Text=\"" + into.OffPageName + "\""));
                prepareConnectors(outOf);
            }
            // Off-page connectors are recoloured through the node manager whether or not the
            // dialog was accepted.
            if (pcc4NMtoUse != null)
            {
                pcc4NMtoUse.colorOffpages();
            }
            else
            {
                fscNMtoUse.ColorOffpages();
            }
        }

        /// <summary>
        /// A rounded, bordered 100 by 25 box labelled Offpage, with its top-left corner at the
        /// given point.
        /// </summary>
        private static DesignerItem newOffpage(double left, double top)
        {
            DesignerItem item = new DesignerItem("")
            {
                itemType = "OffPageConnector",
                IsNonBlock = true,
                Width = 100,
                Height = 25,
                Content = XamlReader.Parse("<Border BorderThickness=\"2,2,2,2\" CornerRadius=\"10,10,10,10\" BorderBrush=\"#FF0E1DB4\" Background=\"#FFFFFFFF\" Name=\"OffPageConnector\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"Offpage\" FontSize=\"12\" Foreground=\"#FF000000\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>")
            };
            Canvas.SetLeft(item, left);
            Canvas.SetTop(item, top);
            return item;
        }

        /// <summary>
        /// The sides by which a connection enters and leaves a point on it, from its direction
        /// there: a connection running right enters from the left and leaves to the right.
        /// </summary>
        private static void travelSides(Connection conn, Point point, out ConnectorOrientation inSide, out ConnectorOrientation outSide)
        {
            // With no path, or a path of zero length, the tangent stays (1, 0), so the connection
            // is taken to run right: in by Left, out by Right.
            Point at;
            Point tangent = new Point(1, 0);
            PathGeometry path = conn.connVMod.PathGeometryPG;
            if (path != null && conn.connVMod.PathGeomLengthDbl > 0)
            {
                // The share of the path's length up to point, capped at 1 so a point past the end
                // still gives the end.
                double fraction = Math.Min(1, conn.connVMod.findLengthUpToPoint(point) / conn.connVMod.PathGeomLengthDbl);
                path.GetPointAtFractionLength(fraction, out at, out tangent);
            }
            // The larger tangent component decides: (0.3, -0.9) is vertical and points up the
            // page, giving in by Bottom and out by Top.
            if (Math.Abs(tangent.X) >= Math.Abs(tangent.Y))
            {
                // A tie counts as horizontal, and a zero component counts as positive.
                inSide = tangent.X >= 0 ? ConnectorOrientation.Left : ConnectorOrientation.Right;
                outSide = tangent.X >= 0 ? ConnectorOrientation.Right : ConnectorOrientation.Left;
            }
            else
            {
                inSide = tangent.Y >= 0 ? ConnectorOrientation.Top : ConnectorOrientation.Bottom;
                outSide = tangent.Y >= 0 ? ConnectorOrientation.Bottom : ConnectorOrientation.Top;
            }
        }

        /// <summary>
        /// After a page is read, each junction's connectors trace back to the connection that
        /// feeds it, and the connections leaving it carry that connection's output. Chains of
        /// junctions are followed until nothing changes.
        /// </summary>
        public void fixAdjornerInheritance(DesignerCanvas dc)
        {
            // Only junction dots already among the page's children are processed.
            List<DesignerItem> dots = dc.Children.OfType<DesignerItem>().Where(i => i.itemType == "AdjoinerDot").ToList();
            // At most one pass more than there are dots, which lets an output travel through a
            // whole chain of dots; the loop stops early once a pass changes nothing.
            for (int pass = 0; pass <= dots.Count; pass++)
            {
                bool changedAny = false;
                foreach (DesignerItem dot in dots)
                {
                    List<Connector> connectors = new List<Connector>();
                    dc.GetConnectors(dot, connectors);
                    List<Connection> connections = connectors.SelectMany(c => c.conVMod.ConnectionsLt).Distinct().ToList();
                    // The feed is the first connection whose sink is on this dot; a dot without
                    // one is skipped in this pass.
                    Connection feed = connections.FirstOrDefault(c => c.connVMod.SinkCt != null && c.connVMod.SinkCt.conVMod.ParentDesignerItemDI == dot);
                    if (feed == null)
                    {
                        continue;
                    }
                    foreach (Connector connector in connectors)
                    {
                        connector.conVMod.branchConnectionSource = feed;
                    }
                    foreach (Connection leaving in connections.Where(c => c.connVMod.SourceCt != null && c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == dot))
                    {
                        // The output is copied only when the feed has one and the leaving
                        // connection's differs, which is what lets the passes settle.
                        if (feed.connVMod.OutputBi != null && leaving.connVMod.OutputBi != feed.connVMod.OutputBi)
                        {
                            leaving.connVMod.OutputBi = feed.connVMod.OutputBi;
                            leaving.connVMod.OutputNameTxT = feed.connVMod.OutputNameTxT;
                            leaving.connVMod.OutputShortNameTxT = "";
                            changedAny = true;
                        }
                    }
                }
                if (!changedAny)
                {
                    break;
                }
            }
        }

        #endregion

        #region FSC blocks

        /// <summary>
        /// The FSC block a page's block stands for: the item set's block of that name, with this
        /// block's number and its own inputs and outputs. Null when the set has no such block.
        /// </summary>
        public VisualBlock BlockVMtoVisualBlockConverter(BlockVM block, BelviLia.FSCItemSet set)
        {
            // Null for a missing block or set, or for a block name the set does not list.
            if (block == null || set == null || !set.GetBlockNames().Contains(block.IDName))
            {
                return null;
            }
            // Storage settings come from the set's definition; the name, function number, block
            // number, display name and description come from the page's block.
            BelviLia.Block definition = set.GetBlockItem(block.IDName);
            BelviLia.Block fscBlock = new BelviLia.Block()
            {
                Name = block.IDName,
                FunctionNum = block.FunctionNum,
                blockNumber = block.blockNumber,
                BlockStorage = definition.BlockStorage,
                BlockRetStorage = definition.BlockRetStorage
            };
            ((BelviLia.FSCItem)fscBlock).DisplayName = block.DisplayName;
            ((BelviLia.FSCItem)fscBlock).Description = block.Description;
            // Inputs and outputs are converted from the page's block rather than taken from the
            // definition, so values set on the page carry over.
            foreach (BlockItem input in block.Inputs)
            {
                fscBlock.addInput(ItemConverter._BlockItemToInput(input));
            }
            foreach (BlockItem output in block.Outputs)
            {
                fscBlock.addOutput(ItemConverter._BlockItemToOutput(output));
            }
            VisualBlock visualBlock = new VisualBlock(fscBlock);
            // addNum is carried onto the visual block.
            visualBlock.addNum = block.addNum;
            return visualBlock;
        }

        /// <summary>
        /// An item that already holds a VisualBlock returns it unchanged; otherwise its BlockVM
        /// content, if any, is converted.
        /// </summary>
        public VisualBlock BlockVMtoVisualBlockConverter(DesignerItem item, BelviLia.FSCItemSet set)
        {
            if (item == null)
            {
                return null;
            }
            VisualBlock visualBlock = item.Content as VisualBlock;
            return visualBlock ?? BlockVMtoVisualBlockConverter(item.Content as BlockVM, set);
        }

        #endregion

        #region save and open

        /// <summary>
        /// The page as the drawing file holds it. The title block is not written: every page
        /// gets one when it is added to its node.
        /// </summary>
        public XElement Save()
        {
            // Header elements first, in the names Open reads: PCCIV_Node, Page, Description and,
            // when set, Title.
            XElement page = new XElement("Canvas");
            page.Add(new XElement("PCCIV_Node", Node));
            page.Add(new XElement("Page", Page));
            page.Add(new XElement("Description", Description));
            if (canMod.title != null)
            {
                page.Add(new XElement("Title", canMod.title));
            }
            // Uses the page stored in canvas, which must be set before saving; the DesignerItems
            // and Connections elements are lifted out of Serialize's wrapper.
            XElement content = Serialize(canvas.Children.OfType<DesignerItem>(), canvas.Children.OfType<Connection>());
            page.Add(content.Elements());
            return page;
        }

        /// <summary>
        /// The given items (but the title block) and the connections whose two ends are on them.
        /// </summary>
        internal XElement Serialize(IEnumerable<DesignerItem> items, IEnumerable<Connection> connections)
        {
            // The written items are collected first so that connections can be checked against
            // them.
            List<DesignerItem> written = items.Where(i => i.itemType != "TitleBlock").ToList();
            XElement designerItems = new XElement("DesignerItems");
            foreach (DesignerItem item in written)
            {
                designerItems.Add(saveItem(item));
            }
            XElement connectionList = new XElement("Connections");
            foreach (Connection conn in connections)
            {
                DesignerItem source = conn.connVMod.SourceCt == null ? null : conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                DesignerItem sink = conn.connVMod.SinkCt == null ? null : conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                // A connection is kept only when both its end items are written, so a copied
                // selection drops connections that lead out of it; a connection missing an end is
                // dropped too.
                if (written.Contains(source) && written.Contains(sink))
                {
                    connectionList.Add(saveConnection(conn, source, sink));
                }
            }
            // Both lists sit under a Canvas element, the shape read expects both of a page and of
            // copied content.
            return new XElement("Canvas", designerItems, connectionList);
        }

        private XElement saveItem(DesignerItem item)
        {
            XElement element = new XElement("DesignerItem");
            // Item keys and tags are written as two lists in matching order, which readMultiTag
            // pairs up again by position.
            if (item.MultiTag != null && item.MultiTag.ItemToTagList != null)
            {
                element.Add(new XElement("ItemIndexes", item.MultiTag.ItemToTagList.Keys.Select(k => new XElement("ItemIndex", k))));
                element.Add(new XElement("DataTags", item.MultiTag.ItemToTagList.Values.Select(t => saveTag("DataTag", t))));
            }
            element.Add(new XElement("Comments", item.Comments));
            element.Add(new XElement("Left", Canvas.GetLeft(item)));
            element.Add(new XElement("Top", Canvas.GetTop(item)));
            // An unset size is written as the laid-out size, so the file always holds a number.
            element.Add(new XElement("Width", double.IsNaN(item.Width) ? item.ActualWidth : item.Width));
            element.Add(new XElement("Height", double.IsNaN(item.Height) ? item.ActualHeight : item.Height));
            element.Add(new XElement("ID", item.ID));
            element.Add(new XElement("zIndex", Canvas.GetZIndex(item)));
            element.Add(new XElement("IsGroup", item.IsGroup));
            element.Add(new XElement("ParentID", item.ParentID));
            element.Add(new XElement("itemType", item.itemType));
            // The content is stored as XAML text, which readItem parses back.
            element.Add(new XElement("Content", XamlWriter.Save(item.Content)));
            if (item.valType != null)
            {
                element.Add(new XElement("valType", item.valType));
            }
            BlockVM block = item.Content as BlockVM;
            if (block != null)
            {
                // Inputs and outputs are written by name and value only; readBlock rebuilds them
                // from the palette and applies these values again.
                element.Add(new XElement("InputValues", block.Inputs.Select(i => new XElement("Input", new XElement("Name", i.Name), new XElement("Value", i.Value)))));
                element.Add(new XElement("OutputValues", block.Outputs.Select(o => new XElement("Output", new XElement("Name", o.Name), new XElement("Value", o.Value)))));
            }
            if (item.itemType == "OffPageConnector" && item.OffPageName != null)
            {
                // The group name, which readItem uses to rejoin or create the off-page group.
                element.Add(new XElement("OffPageConnector", new XElement("Name", item.OffPageName)));
            }
            if (item.dt != null)
            {
                element.Add(saveTag("DataTag", item.dt));
            }
            if (item.at != null)
            {
                element.Add(saveTag("AlarmTag", item.at));
            }
            if (item.MultiTag != null)
            {
                // The multi-tag's name goes in a plain Name element beside the item's other
                // fields.
                element.Add(new XElement("Name", item.MultiTag.Name));
            }
            return element;
        }

        private static XElement saveConnection(Connection conn, DesignerItem source, DesignerItem sink)
        {
            ConnectionVM vm = conn.connVMod;
            XElement element = new XElement("Connection");
            // Ends are stored by item ID and connector name, which readConnection resolves through
            // findConnector.
            element.Add(new XElement("ID", vm.ID));
            element.Add(new XElement("SourceID", source.ID));
            element.Add(new XElement("SinkID", sink.ID));
            element.Add(new XElement("SourceConnectorName", vm.SourceCt.Name));
            element.Add(new XElement("SinkConnectorName", vm.SinkCt.Name));
            element.Add(new XElement("SourceArrowSymbol", vm.SourceArrowSymbolAS));
            element.Add(new XElement("SinkArrowSymbol", vm.SinkArrowSymbolAS));
            element.Add(new XElement("zIndex", Canvas.GetZIndex(conn)));
            // The input and output are stored by name, empty when there is none; readConnection
            // looks them up on the end blocks.
            element.Add(new XElement("inputName", vm.InputBi == null ? "" : vm.InputBi.Name));
            element.Add(new XElement("outputname", vm.OutputBi == null ? "" : vm.OutputBi.Name));
            // Written only when true; readConnection treats a missing element as false.
            if (vm.HideConnection)
            {
                element.Add(new XElement("HideConnection", true));
            }
            // Dependents known by ID and those held as connections are merged, with each ID
            // written once.
            List<Guid> dependents = vm.depConsGuid.Union(vm.dependentConns.Select(d => d.connVMod.ID)).ToList();
            if (dependents.Count > 0)
            {
                element.Add(new XElement("DependentConnections", dependents.Select(g => new XElement("DependentConnection", g))));
            }
            if (vm.Detours.Count > 0)
            {
                // Points are written as x,y in invariant culture, so a decimal separator can never
                // be a comma that would upset the split on read.
                element.Add(new XElement("Detours", vm.Detours.Select(p => new XElement("Detour", p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)))));
            }
            return element;
        }

        /// <summary>
        /// Reads a page back. Items and connections get the IDs the file gives them.
        /// </summary>
        public void Open(XElement canvas, DesignerCanvas dc, ControllerType controller)
        {
            // Each header value is optional; a missing one leaves the page's current value.
            TargetController = controller;
            if (canvas.Element("PCCIV_Node") != null)
            {
                Node = Convert.ToInt32(canvas.Element("PCCIV_Node").Value);
            }
            if (canvas.Element("Page") != null)
            {
                Page = Convert.ToInt32(canvas.Element("Page").Value);
            }
            if (canvas.Element("Description") != null)
            {
                Description = canvas.Element("Description").Value;
            }
            if (canvas.Element("Title") != null)
            {
                // Setting Title makes the title explicit, so Save writes it back.
                Title = canvas.Element("Title").Value;
            }
            // false: items and connections keep the IDs in the file.
            read(canvas, dc, false);
        }

        /// <summary>
        /// Adds copied items and connections to the page as new ones: new IDs, moved a little
        /// from the originals, blocks numbered afresh where their numbers are taken.
        /// </summary>
        internal List<ISelectable> Paste(XElement copied, DesignerCanvas dc)
        {
            // The Modbus list's duplicate check runs once everything pasted is on the page.
            List<ISelectable> pasted = read(copied, dc, true);
            MDBUSLINK.checkForDuplicates();
            return pasted;
        }

        private List<ISelectable> read(XElement canvas, DesignerCanvas dc, bool paste)
        {
            List<ISelectable> added = new List<ISelectable>();
            // Maps each ID in the file to the one used on the page: the same ID on open, a new
            // Guid on paste.
            Dictionary<Guid, Guid> ids = new Dictionary<Guid, Guid>();
            // Items are keyed by their file ID, because connections name their ends by file ID.
            Dictionary<Guid, DesignerItem> items = new Dictionary<Guid, DesignerItem>();
            // Cleared in the finally block, so a read that throws part way does not leave the page
            // flagged as opening.
            dc.Openning = true;
            try
            {
                // A page gets its own title block when it joins its node.
                foreach (XElement element in canvas.Elements("DesignerItems").Elements("DesignerItem").Where(i => i.Element("itemType").Value != "TitleBlock"))
                {
                    Guid id = new Guid(element.Element("ID").Value);
                    ids[id] = paste ? Guid.NewGuid() : id;
                    DesignerItem item = readItem(element, ids[id], dc, paste);
                    items[id] = item;
                    added.Add(item);
                }
                Dictionary<Guid, Connection> connections = new Dictionary<Guid, Connection>();
                foreach (XElement element in canvas.Elements("Connections").Elements("Connection"))
                {
                    // A connection whose ends are not among the items just read, or whose
                    // connectors cannot be found, comes back null and is skipped.
                    Connection conn = readConnection(element, items, dc);
                    if (conn != null)
                    {
                        Guid id = new Guid(element.Element("ID").Value);
                        ids[id] = paste ? Guid.NewGuid() : id;
                        conn.connVMod.ID = ids[id];
                        connections[id] = conn;
                        added.Add(conn);
                    }
                }
                // Dependent connections are named by ID, so they are tied up once all are read.
                foreach (KeyValuePair<Guid, Connection> pair in connections)
                {
                    // The connection's element is found again by its file ID so its dependent list
                    // can be read.
                    XElement element = canvas.Elements("Connections").Elements("Connection").First(c => new Guid(c.Element("ID").Value) == pair.Key);
                    foreach (XElement dependent in element.Elements("DependentConnections").Elements("DependentConnection"))
                    {
                        Guid dependentID = new Guid(dependent.Value);
                        // Only dependents read in this same call are linked, and under their new
                        // IDs when pasting.
                        if (connections.ContainsKey(dependentID))
                        {
                            pair.Value.connVMod.depConsGuid.Add(ids[dependentID]);
                            pair.Value.connVMod.dependentConns.Add(connections[dependentID]);
                        }
                    }
                }
            }
            finally
            {
                dc.Openning = false;
            }
            if (paste)
            {
                // Only a paste runs the junction fix-up here.
                fixAdjornerInheritance(dc);
            }
            return added;
        }

        private DesignerItem readItem(XElement element, Guid id, DesignerCanvas dc, bool paste)
        {
            // The item is built with its file or new ID and its value type, when one is written.
            DesignerItem item = new DesignerItem(id, element.Element("valType") == null ? null : element.Element("valType").Value);
            item.itemType = element.Element("itemType").Value;
            // Any type other than Block counts as a non-block item.
            item.IsNonBlock = item.itemType != "Block";
            item.Comments = element.Element("Comments") == null ? "" : element.Element("Comments").Value;
            // A pasted item is shifted 10 right and 10 down: a corner at 40, 60 becomes 50, 70.
            double offset = paste ? 10 : 0;
            Canvas.SetLeft(item, number(element, "Left") + offset);
            Canvas.SetTop(item, number(element, "Top") + offset);
            // Missing numbers read as 0 through number.
            item.Width = number(element, "Width");
            item.Height = number(element, "Height");
            Canvas.SetZIndex(item, Convert.ToInt32(number(element, "zIndex")));
            if (element.Element("IsGroup") != null)
            {
                item.IsGroup = Convert.ToBoolean(element.Element("IsGroup").Value);
            }
            if (element.Element("ParentID") != null)
            {
                item.ParentID = new Guid(element.Element("ParentID").Value);
            }
            // The stored XAML text is parsed back into the content objects.
            item.Content = XamlReader.Load(XmlReader.Create(new StringReader(element.Element("Content").Value)));

            BlockVM block = item.Content as BlockVM;
            if (block != null)
            {
                // readBlock runs first, so the block has its palette inputs and outputs with the
                // file's values before it is numbered and laid out.
                readBlock(block, element);
                if (paste)
                {
                    // On paste the block takes the item's new ID and is numbered again, keeping
                    // its number while it is free; on open both stay as the content gives them.
                    block.UniqueID = id;
                    numberBlock(block, dc, true);
                }
                block.changeTextBlock(TargetController);
            }
            if (element.Element("DataTag") != null)
            {
                // A pasted tag takes the item's new ID; an opened tag keeps the UniqueID the file
                // gives.
                item.dt = readTag(element.Element("DataTag"), item, paste ? id : Guid.Empty);
            }
            if (element.Element("AlarmTag") != null)
            {
                item.at = readTag(element.Element("AlarmTag"), item, paste ? id : Guid.Empty);
            }
            if (item.itemType == "MultiTagFlag")
            {
                readMultiTag(element, item, paste);
            }
            // The item must be among the page's children before prepareConnectors, which finds its
            // connectors through the page.
            dc.Children.Add(item);
            if (element.Element("OffPageConnector") != null)
            {
                joinOffpage(item, element.Element("OffPageConnector").Element("Name").Value);
            }
            if (item.dt != null && item.dt.OffPageable)
            {
                // Setting the flag again now that the tag has its item joins it to its group.
                item.dt.OffPageable = true;
            }
            if (item.at != null && item.at.OffPageable)
            {
                item.at.OffPageable = true;
            }
            // The tool tip is refreshed once the tags are in place.
            item.updateToolTip();
            prepareConnectors(item);
            return item;
        }

        private static double number(XElement element, string name)
        {
            XElement value = element.Element(name);
            // A missing element gives 0; a present one is parsed in invariant culture, the form
            // XElement writes doubles in.
            return value == null ? 0 : Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A block's inputs and outputs are those of the palette block of the same name, with the
        /// values the file gives them.
        /// </summary>
        private void readBlock(BlockVM block, XElement element)
        {
            BlockVM palette = null;
            // Palette blocks come from the start window's Bloxen resource. With no app or window,
            // or no block of the same IDName, the block ends up with no inputs or outputs.
            App app = App.Instance;
            IEnumerable<BlockVM> blocks = app == null || app.StartWindow == null ? null : app.StartWindow.Resources["Bloxen"] as IEnumerable<BlockVM>;
            if (blocks != null)
            {
                palette = blocks.FirstOrDefault(b => b.IDName == block.IDName);
            }
            block.Inputs = cloneItems(palette == null ? null : palette.Inputs);
            block.Outputs = cloneItems(palette == null ? null : palette.Outputs);
            block.occupiedInp = new int[block.Inputs.Count];
            block.occupiedOut = new int[block.Outputs.Count];
            foreach (XElement input in element.Elements("InputValues").Elements("Input"))
            {
                // Values are matched by name; a saved input the palette block does not have is
                // ignored.
                BlockItem item = block.Inputs.FirstOrDefault(i => i.Name == input.Element("Name").Value);
                if (item != null)
                {
                    item.Value = input.Element("Value").Value;
                }
            }
            foreach (XElement output in element.Elements("OutputValues").Elements("Output"))
            {
                BlockItem item = block.Outputs.FirstOrDefault(o => o.Name == output.Element("Name").Value);
                if (item != null)
                {
                    item.Value = output.Element("Value").Value;
                }
            }
        }

        /// <summary>
        /// A multi-tag's tags are keyed by the items listed in ItemIndexes, in the same order as
        /// its DataTags.
        /// </summary>
        private void readMultiTag(XElement element, DesignerItem item, bool paste)
        {
            // ItemIndexes and DataTags are paired by position and extras in the longer list are
            // dropped: three indexes and two tags give two entries.
            MultiTag multiTag = new MultiTag();
            List<int> indexes = element.Elements("ItemIndexes").Elements("ItemIndex").Select(i => Convert.ToInt32(i.Value)).ToList();
            List<XElement> tags = element.Elements("DataTags").Elements("DataTag").ToList();
            for (int i = 0; i < tags.Count && i < indexes.Count; i++)
            {
                // Tags in a multi-tag get no item of their own, and on paste each gets a fresh ID.
                multiTag.ItemToTagList[indexes[i]] = readTag(tags[i], null, paste ? Guid.NewGuid() : Guid.Empty);
            }
            if (element.Element("Name") != null)
            {
                multiTag.Name = element.Element("Name").Value;
            }
            // The multi-tag shares its item's ID and points back to the item.
            multiTag.UniqueID = item.ID;
            multiTag.TagBlock = item;
            item.MultiTag = multiTag;
        }

        private void joinOffpage(DesignerItem item, string name)
        {
            // The off-page list of whichever node manager this page uses.
            OffPageConnectorList list = pcc4NMtoUse != null ? pcc4NMtoUse.offpageconnectors : fscNMtoUse.OffpageConnectors;
            // An existing group of this name takes the item; otherwise a new group is created for
            // it with the list.
            if (list.offpageconnectorNames.Contains(name))
            {
                list.getOFFpageConnector(name).addItem(item);
            }
            else
            {
                new OffPageConnector(item, name, list);
            }
            item.OffPageName = name;
        }

        private Connection readConnection(XElement element, Dictionary<Guid, DesignerItem> items, DesignerCanvas dc)
        {
            // Ends are file IDs, looked up among the items read in this same call.
            Guid sourceID = new Guid(element.Element("SourceID").Value);
            Guid sinkID = new Guid(element.Element("SinkID").Value);
            if (!items.ContainsKey(sourceID) || !items.ContainsKey(sinkID))
            {
                return null;
            }
            DesignerItem source = items[sourceID];
            DesignerItem sink = items[sinkID];
            Connector sourceConnector = findConnector(source, element.Element("SourceConnectorName").Value, dc);
            Connector sinkConnector = findConnector(sink, element.Element("SinkConnectorName").Value, dc);
            if (sourceConnector == null || sinkConnector == null)
            {
                return null;
            }
            // Passed to the constructor; a missing element reads as false.
            bool hide = element.Element("HideConnection") != null && Convert.ToBoolean(element.Element("HideConnection").Value);
            Connection conn = new Connection(sourceConnector, sinkConnector, hide);
            ConnectionVM vm = conn.connVMod;
            // Arrow symbols are parsed by enum name, the form XElement writes enum values in.
            vm.SourceArrowSymbolAS = (ArrowSymbol)Enum.Parse(typeof(ArrowSymbol), element.Element("SourceArrowSymbol").Value);
            vm.SinkArrowSymbolAS = (ArrowSymbol)Enum.Parse(typeof(ArrowSymbol), element.Element("SinkArrowSymbol").Value);

            BlockVM sourceBlock = source.Content as BlockVM;
            string outputName = element.Element("outputname") == null ? "" : element.Element("outputname").Value;
            if (sourceBlock != null)
            {
                // A block at the source gives the connection its sourceaddNum and the output of
                // that name; a non-block end leaves both unset.
                vm.sourceaddNum = sourceBlock.addNum;
                BlockItem output = sourceBlock.Outputs.FirstOrDefault(o => o.Name == outputName);
                if (output != null)
                {
                    vm.OutputBi = output;
                    vm.OutputNameTxT = output.Name;
                    vm.OutputShortNameTxT = output.shortName;
                }
            }
            BlockVM sinkBlock = sink.Content as BlockVM;
            string inputName = element.Element("inputName") == null ? "" : element.Element("inputName").Value;
            if (sinkBlock != null)
            {
                vm.sinkaddNum = sinkBlock.addNum;
                BlockItem input = sinkBlock.Inputs.FirstOrDefault(i => i.Name == inputName);
                // The PCC3 conversion names the inputs of an array tag by index, as "3:X".
                int index;
                // Index fallback: inputName "3:X" with no input of that name picks Inputs[3] when
                // the block has more than three inputs.
                if (input == null && inputName.Contains(":") && Int32.TryParse(inputName.Split(':')[0], out index) && index < sinkBlock.Inputs.Count)
                {
                    input = sinkBlock.Inputs[index];
                }
                if (input != null)
                {
                    vm.InputBi = input;
                    vm.InputNameTxT = input.Name;
                }
            }
            foreach (XElement detour in element.Elements("Detours").Elements("Detour"))
            {
                string[] xy = detour.Value.Split(',');
                // Each detour is read back as x,y in invariant culture, matching saveConnection.
                vm.Detours.Add(new Point(Convert.ToDouble(xy[0], CultureInfo.InvariantCulture), Convert.ToDouble(xy[1], CultureInfo.InvariantCulture)));
            }
            Canvas.SetZIndex(conn, Convert.ToInt32(number(element, "zIndex")));
            // The connection goes straight to the page's children and ConnectionsLt rather than
            // through AddConnToCanvas.
            dc.Children.Add(conn);
            ConnectionsLt.Add(conn);
            return conn;
        }

        #endregion

        #region tags

        /// <summary>
        /// Tag fields in the order the drawing file writes them, by element name and property.
        /// </summary>
        private static readonly string[,] tagFields =
        {
            { "valueType", "valueType" }, { "valType", "valType" }, { "Name", "DisplayName" }, { "localRemote", "localRemote" },
            { "sourceDevice", "sourceDevice" }, { "sourceAddress", "sourceAddress" }, { "manipulation", "manipulation" },
            { "treatAs", "treatAs" }, { "access", "access" }, { "scaling", "scaling" }, { "dataFrom", "dataFrom" },
            { "dataTo", "dataTo" }, { "displayFrom", "displayFrom" }, { "displayTo", "displayTo" }, { "dataLabel", "dataLabel" },
            { "dataDescription", "dataDescription" }, { "minValue", "minValue" }, { "maxValue", "maxValue" },
            { "signmode", "signMode" }, { "digitsbeforeDP", "digitsbeforeDP" }, { "digitsafterDP", "digitsafterDP" },
            { "Units", "Units" }, { "Alarm1EventName", "Alarm1EventName" }, { "Alarm2EventName", "Alarm2EventName" },
            { "Onstate", "OnState" }, { "offState", "OffState" }, { "TagNode", "TagNode" }, { "OffPageable", "OffPageable" },
            { "Referencing", "referencing" }, { "FormatType", "FormatType" }, { "ValueTypeIndex", "valTypeIndex" },
            { "SignIndex", "signIndex" }, { "WordOrder", "wordOrder" }, { "Limit", "Limit" },
            { "Multi_State_Default", "Multi_State_Default" }, { "MatchType", "MatchType" }
        };

        /// <summary>
        /// Properties kept out of Properties: written above, set through the item, or only live.
        /// </summary>
        private static readonly string[] tagSkipped = { "AlarmName", "TagBlock", "readValue", "multiStates", "thingsToInherit" };

        /// <summary>
        /// The properties that make up the Properties element: public read-write properties of
        /// primitive, string or Guid type not named in tagSkipped or in tagFields' property column.
        /// So Name's property DisplayName is left out, while a property called Name would be kept.
        /// </summary>
        private static IEnumerable<PropertyInfo> tagProperties()
        {
            List<string> written = Enumerable.Range(0, tagFields.GetLength(0)).Select(i => tagFields[i, 1]).Concat(tagSkipped).ToList();
            return typeof(Tag).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && !written.Contains(p.Name)
                    && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(Guid)));
        }

        /// <summary>
        /// A tag as the drawing file writes it, with its remaining settings under Properties.
        /// </summary>
        private static XElement saveTag(string elementName, Tag tag)
        {
            XElement element = new XElement(elementName);
            // Every field in tagFields is written in table order, even when null; a null value
            // gives an empty element, which readTag skips.
            for (int i = 0; i < tagFields.GetLength(0); i++)
            {
                element.Add(new XElement(tagFields[i, 0], typeof(Tag).GetProperty(tagFields[i, 1]).GetValue(tag, null)));
            }
            if (tag.multiStates != null)
            {
                // Only each state's data and text are written, in dictionary order; readTag
                // numbers them again from 1.
                foreach (string[] state in tag.multiStates.Values)
                {
                    element.Add(new XElement("State", new XElement("data", state[0]), new XElement("text", state[1])));
                }
            }
            foreach (KeyValuePair<string, string> inherit in tag.thingsToInherit)
            {
                // Each pair is written as the key as text with a From child, and readTag joins the
                // text nodes back into the key.
                element.Add(new XElement("Inherits", inherit.Key, new XElement("From", inherit.Value)));
            }
            // Properties whose value is null are left out, so on read they keep the tag's
            // defaults.
            element.Add(new XElement("Properties", tagProperties().Where(p => p.GetValue(tag, null) != null).Select(p => new XElement(p.Name, p.GetValue(tag, null)))));
            return element;
        }

        /// <summary>
        /// Reads a tag written by saveTag or by the PCC3 conversion. The name is set before the
        /// tag has its item, so the item's content is left as the file gives it. OffPageable is
        /// read but joins the tag to its off-page group only once the item is on the page.
        /// </summary>
        private Tag readTag(XElement element, DesignerItem item, Guid newID)
        {
            Tag tag;
            // An alarm tag is built without a value type; a data tag takes the one written in
            // valueType.
            string valueType = element.Element("valueType") == null ? null : element.Element("valueType").Value;
            if (element.Name == "AlarmTag")
            {
                tag = pcc4NMtoUse != null ? new Tag(pcc4NMtoUse) : new Tag(fscNMtoUse);
            }
            else
            {
                tag = pcc4NMtoUse != null ? new Tag(valueType, pcc4NMtoUse) : new Tag(valueType, fscNMtoUse);
            }
            for (int i = 0; i < tagFields.GetLength(0); i++)
            {
                XElement field = element.Element(tagFields[i, 0]);
                // An empty element stands for a setting the tag did not have.
                if (field != null && !field.IsEmpty && tagFields[i, 1] != "OffPageable")
                {
                    // setProperty converts the text to the property's type.
                    setProperty(tag, typeof(Tag).GetProperty(tagFields[i, 1]), field.Value);
                }
            }
            // States are numbered from 1, as the tag pages and the system tags number them.
            int state = 1;
            foreach (XElement stateElement in element.Elements("State"))
            {
                if (tag.multiStates == null)
                {
                    tag.multiStates = new Dictionary<int, string[]>();
                }
                tag.multiStates[state++] = new[] { stateElement.Element("data").Value, stateElement.Element("text").Value };
            }
            foreach (XElement inherit in element.Elements("Inherits"))
            {
                // The key is the element's own text without the From child: A<From>B</From> gives
                // key A and value B.
                tag.thingsToInherit[String.Concat(inherit.Nodes().OfType<XText>().Select(t => t.Value))] = inherit.Element("From").Value;
            }
            foreach (PropertyInfo property in tagProperties())
            {
                // Only the tag's eligible properties are looked up, so child names in the file
                // that match none of them are ignored.
                XElement field = element.Element("Properties") == null ? null : element.Element("Properties").Element(property.Name);
                if (field != null)
                {
                    setProperty(tag, property, field.Value);
                }
            }
            // Guid.Empty keeps whatever UniqueID the file gave.
            if (newID != Guid.Empty)
            {
                tag.UniqueID = newID;
            }
            // Flagged while the tag has no item yet; readItem joins it to its group.
            if (element.Element("OffPageable") != null && Convert.ToBoolean(element.Element("OffPageable").Value))
            {
                tag.OffPageable = true;
            }
            // Null for tags inside a multi-tag.
            tag.TagBlock = item;
            return tag;
        }

        private static void setProperty(Tag tag, PropertyInfo property, string value)
        {
            if (property.PropertyType == typeof(string))
            {
                // A string is set as read, an empty one included.
                property.SetValue(tag, value, null);
            }
            else if (property.PropertyType == typeof(Guid))
            {
                // A Guid is parsed from its text.
                property.SetValue(tag, new Guid(value), null);
            }
            else if (value != "")
            {
                // Other types are skipped when empty and otherwise converted in invariant culture,
                // so "1.5" reads the same on any system and "True" sets a bool.
                property.SetValue(tag, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }

        #endregion
    }
}
