/*
 * Moves the selected designer items on a DesignerCanvas while the thumb is dragged, snaps each one
 * to the canvas snap grid, and keeps attached connections in step. DragThumb_DragDelta limits the
 * drag so that no item goes left of or above zero, shifts every selected item, then snaps it with
 * one of three grid routines chosen by itemType. For "Block" items it recomputes branch-connector
 * positions on the connections that end at the block. For other items, in close-off-pages mode, it
 * can replace links that pass through an off-page item with direct connections. New, removed and
 * deleted elements are queued during the item loop and applied afterwards as recorded actions, and
 * the handler ends by inserting junctions for the rerouted links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DraveZa_Library;
using System.Windows.Controls.Primitives;
using VelvaVio.View.DesignerCanvas;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using VelvaVio.Command;
using VelvaVio.ViewModel;
using Action = VelvaVio.Command.Action;

namespace VelvaVio.ViewModel.Base
{
    /// <summary>
    /// Thumb so that items can be dragged on the canvas.
    /// </summary>
    class DragThumb:Thumb
    {
        /// <summary>
        /// Registers the drag handler. The Thumb raises DragDelta repeatedly during a drag, and all
        /// of the movement logic runs in that handler.
        /// </summary>
        public DragThumb()
        {
            //Add event handler for dragging
            DragDelta += new DragDeltaEventHandler(DragThumb_DragDelta);
        }
       
        /// <summary>
        /// Returns false only when itemType is exactly "Block". Any other value, including null,
        /// counts as a non-block, and the drag handler then uses one of the two non-block snap
        /// routines.
        /// </summary>
        public bool IsNonBlock(DesignerItem item) {

            if (item.itemType == "Block") {
                return false;
            }
            else { return true; }

        }
        /// <summary>
        /// Snap to grid: pretty simple logic to make sure all blocks are directly on a grid point. 
        /// </summary>
        /// <param name="element">elemnt in P &ID</param>
        /// <param name="dc"> pointer to canvas</param>
        private void SnapToGrid(UIElement element, DesignerCanvas dc) {
            // Rounds left and top to the nearest grid multiple. The remainder of the position by
            // the grid size is subtracted when it is at most half a cell; otherwise the gap to the
            // next multiple is added. With a grid 20 wide, left 47 leaves remainder 7 and moves to
            // 40. Left 55 leaves 15, so 5 is added and it moves to 60. Because the test is <=, a
            // remainder of exactly half a cell rounds down.
            Size grid = dc.GetSnapGridSize();

            int xTarget = Convert.ToInt32(grid.Width);
            int yTarget = Convert.ToInt32(grid.Height);
            double x = Canvas.GetLeft(element) % xTarget;
            double y = Canvas.GetTop(element) % yTarget;

            if (x <= xTarget / 2.0)
            {
                x *= -1;
            }
            else
            {
                
                x = xTarget - x;
            }
            if (y <= yTarget / 2.0)
            {
                y *= -1;
            }
            else
            {
                
                y = yTarget - y;
            }
            x += Canvas.GetLeft(element);
            y += Canvas.GetTop(element);

            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);

            
        }

        /// <summary>
        /// Snaps left exactly as SnapToGrid does, but snaps top to rows offset by half a cell.
        /// </summary>
        private void NonBlockSnapToGrid(UIElement element, DesignerCanvas dc) {
            Size grid = dc.GetSnapGridSize();

            int xTarget = Convert.ToInt32(grid.Width);
            int yTarget = Convert.ToInt32(grid.Height);
            double x = Canvas.GetLeft(element) % xTarget;
            // Subtracting half a cell before taking the remainder shifts the vertical targets.
            // yTarget/2 is integer division, so an odd height of 15 gives an offset of 7. With
            // height 20, top 37 gives (37-10)%20 = 7, so top becomes 30, which is 10 plus a
            // multiple of 20.
            double y = (Canvas.GetTop(element)-(yTarget/2)) % yTarget;

            if (x <= xTarget / 2.0)
            {
                x *= -1;
            }
            else
            {

                x = xTarget - x;
            }
            if (y <= yTarget / 2.0)
            {
                y *= -1;
            }
            else
            {

                y = yTarget - y;
            }
            x += Canvas.GetLeft(element);
            y += Canvas.GetTop(element);

            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        private void DotSnapToGrid(UIElement element, DesignerCanvas dc)
        {
            Size grid = dc.GetSnapGridSize();

            // The offset moves both snap targets to grid multiples plus this offset. The drag
            // handler uses this routine only for items of type "AdjoinerDot".
            double offset = -3.5;

            int xTarget = Convert.ToInt32(grid.Width);
            int yTarget = Convert.ToInt32(grid.Height);
            // With width 20, left 17 gives (17+3.5)%20 = 0.5, which is at most half a cell. Left
            // therefore moves by -0.5 to 16.5, which is 20 minus 3.5.
            double x = (Canvas.GetLeft(element)-offset) % xTarget;
            double y = (Canvas.GetTop(element)-offset) % yTarget;

            if (x <= xTarget / 2.0)
            {
                x *= -1;
            }
            else
            {

                x = xTarget - x;
            }
            if (y <= yTarget / 2.0)
            {
                y *= -1;
            }
            else
            {

                y = yTarget - y;
            }
            x += Canvas.GetLeft(element);
            y += Canvas.GetTop(element);

            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }


        /// <summary>
        /// Runs for every drag step. It moves and snaps all selected items, updates connection
        /// geometry, queues any rerouting, and then applies the queued changes in a fixed order:
        /// add connections, remove connections, delete off-page items, insert junctions.
        /// </summary>
        void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {


            // The thumb's DataContext is expected to be the DesignerItem it moves. When it is
            // anything else, the handler does nothing.
            DesignerItem designerItem = DataContext as DesignerItem;
            
            if (designerItem != null)
            {
                
                
                DesignerCanvas designerCanvas = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

                // Acts only when the item's visual parent is a DesignerCanvas and the item is
                // selected. Dragging the thumb of an unselected item moves nothing.
                if (designerCanvas != null && designerItem.IsSelected)
                {
                    // These queues are filled inside the item loop and applied only after it, so
                    // the connection collections being enumerated stay unchanged until the loop
                    // ends. cons holds new direct connections, remConns holds connections to
                    // delete, items holds off-page items to delete, and connRemoveAdd maps each
                    // new connection to the old link that feeds its partner item.
                    var cons = new List<Connection>();
                    var items = new List<DesignerItem>();
                    var remConns = new List<Connection>();
                    var connRemoveAdd = new Dictionary<Connection, Connection>();

                    double minLeft = double.MaxValue;
                    double minTop = double.MaxValue;
                    // We only move DesignerItems

                    IEnumerable<DesignerItem> designerItems = designerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();

                    // Copies the selected items into a list, so the later loops and Contains
                    // checks work on a fixed snapshot of the selection.
                    var selectedDis = new List<DesignerItem>();
                    foreach (DesignerItem selDI in designerItems) {
                        selectedDis.Add(selDI);
                    }


                    IEnumerable<Connection> connections = designerCanvas.SelectionService.CurrentSelection.OfType<Connection>();

                    // Keeps the selected connections apart; they decide the branch-fraction
                    // formula and which detours are shifted after the loop.
                    var selectedCons = new List<Connection>();
                    foreach (Connection selCon in connections)
                    {
                        selectedCons.Add(selCon);
                    }


                    foreach (DesignerItem item in selectedDis)
                    {
                        double left = Canvas.GetLeft(item);
                        double top = Canvas.GetTop(item);

                        // Only move DesignerItems


                        minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
                        // Tracks the smallest left and top among the selected items. An item with
                        // no position set (NaN) forces the minimum to 0, and later items can only
                        // lower it further. A minimum of 0 blocks any negative move on that axis.
                        minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);

                    }

                    // Clamps the move so the leftmost and topmost selected items stop at zero.
                    // With minLeft 30 and a change of -50, the horizontal delta becomes -30;
                    // positive changes pass through unchanged. Every selected item gets the same
                    // delta, so their relative layout holds until each is snapped.
                    double deltaHorizontal = Math.Max(-minLeft, e.HorizontalChange);
                    double deltaVertical = Math.Max(-minTop, e.VerticalChange);

                    // These start as the raw deltas. Each snapped item overwrites them with its
                    // actual displacement, so after the loop they hold the value from the last
                    // item processed, and the detour shift below uses that value.
                    double deltaAdjHorizontal = deltaHorizontal;
                    double deltaAdjVertical = deltaVertical;

                    foreach (DesignerItem item in selectedDis)
                    {
                        double left = Canvas.GetLeft(item);
                        double top = Canvas.GetTop(item);
                        //triggered when object is being dragged. 
                        if (Double.IsNaN(left)) left = 0;
                        // NaN positions are treated as 0 here, matching the minimum computation
                        // above.
                        if (Double.IsNaN(top)) top = 0;

                        Canvas.SetLeft(item, left + deltaHorizontal);
                        Canvas.SetTop(item, top + deltaVertical);
                        // Each item is snapped right after it is moved, so a single drag step
                        // smaller than half a cell snaps back: left 40 moved by 5 to 45 returns to
                        // 40.
                        if (IsNonBlock(item) == false)
                        {
                            SnapToGrid(item, designerCanvas);
                            // Records the real displacement after snapping. Left 40 plus a delta
                            // of 13 gives 53, which snaps to 60, so deltaAdjHorizontal becomes 20.
                            deltaAdjHorizontal = Canvas.GetLeft(item) - left;
                            deltaAdjVertical = Canvas.GetTop(item) - top;

                            var connectors = new List<Connector>();
                            // Fills the list with the connectors found on the block, so the
                            // connections attached to it can be updated.
                            designerCanvas.GetConnectors(item, connectors);

                            foreach (Connector conn in connectors)
                            {
                                //gather all connectors and connections
                                var cncts = new List<Connection>();
                                var connects = new List<Connection>();

                                foreach (Connection connection in conn.conVMod.ConnectionsLt)
                                {
                                    cncts.Add(connection);

                                    // Keeps only the connections whose sink is this connector,
                                    // that is, the connections that end at the moved block.
                                    if (conn == connection.connVMod.SinkCt) { connects.Add(connection); }


                                }
                                foreach (Connection cons1 in connects)
                                {
                                    // Branch connectors sit at a fraction of their connection's
                                    // path length. When more than one branch hangs off a
                                    // connection that ends at the moved block, each branch's
                                    // fraction is recomputed from the point it currently marks.
                                    if (cons1.connVMod.NumOfBranchCon > 1)
                                    { for (var i = 0; i < cons1.connVMod.branchConns.Count; i++)
                                        {
                                            // A branch connector that has no connections goes to
                                            // the else path, which uses the same formula as the
                                            // unselected branches.
                                            if (cons1.connVMod.branchConns[i].conVMod.ConnectionsLt.Count>0)
                                            {
                                                // Branches whose first connection is selected divide
                                                // by the path length alone; the other branches
                                                // divide by the path length plus the two snapped
                                                // deltas.
                                                if (selectedCons.Contains(cons1.connVMod.branchConns[i].conVMod.ConnectionsLt.First()))
                                                {
                                                    double rememberlen = cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                                                    Point pointLoc = new Point();
                                                    Point pointTan = new Point();
                                                    // Takes the point at the stored fraction, measures
                                                    // the length along the path up to that point and
                                                    // divides it by the path length to get the new
                                                    // fraction. It then refreshes the branch anchor and
                                                    // the connection geometry, and reapplies the
                                                    // decorator template through the connection's parent
                                                    // canvas.
                                                    cons1.connVMod.PathGeometryPG.GetPointAtFractionLength(cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out pointLoc, out pointTan);
                                                    cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = cons1.connVMod.findLengthUpToPoint(pointLoc) / cons1.connVMod.PathGeomLengthDbl;



                                                    cons1.connVMod.forceAnchorUpdate(cons1.connVMod.branchConns[i]);
                                                    cons1.connVMod.forceGeometryUpdate();
                                                    (VisualTreeHelper.GetParent(cons1) as DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(cons1);
                                                }
                                                else
                                                {
                                                    double rememberlen = cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                                                    Point pointLoc = new Point();
                                                    Point pointTan = new Point();
                                                    cons1.connVMod.PathGeometryPG.GetPointAtFractionLength(cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out pointLoc, out pointTan);
                                                    // The denominator here adds both snapped deltas to
                                                    // the path length, so the resulting fraction depends
                                                    // on how far the block actually moved.
                                                    cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = cons1.connVMod.findLengthUpToPoint(pointLoc) / (cons1.connVMod.PathGeomLengthDbl + deltaAdjHorizontal + deltaAdjVertical);



                                                    cons1.connVMod.forceAnchorUpdate(cons1.connVMod.branchConns[i]);
                                                    cons1.connVMod.forceGeometryUpdate();
                                                    (VisualTreeHelper.GetParent(cons1) as DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(cons1);
                                                }
                                            }
                                           else
                                            {
                                                double rememberlen = cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                                                Point pointLoc = new Point();
                                                Point pointTan = new Point();
                                                cons1.connVMod.PathGeometryPG.GetPointAtFractionLength(cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out pointLoc, out pointTan);
                                                cons1.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = cons1.connVMod.findLengthUpToPoint(pointLoc) / (cons1.connVMod.PathGeomLengthDbl + deltaAdjHorizontal + deltaAdjVertical);
                                                cons1.connVMod.forceAnchorUpdate(cons1.connVMod.branchConns[i]);
                                                cons1.connVMod.forceGeometryUpdate();
                                                (VisualTreeHelper.GetParent(cons1) as DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(cons1);
                                            }
                                        }
                                    }
                                }
                                // Lets the connector refresh its layout after the block, and any
                                // branch anchors, have moved.
                                conn.Connector_LayoutUpdated();
                            }
                        }
                        else {
                            // "AdjoinerDot" items snap to the offset grid; all other non-block
                            // items snap to the half-cell rows.
                            if (item.itemType == "AdjoinerDot")
                            {
                                DotSnapToGrid(item, designerCanvas);
                                
                                
                                deltaAdjHorizontal = Canvas.GetLeft(item) - left;
                                deltaAdjVertical = Canvas.GetTop(item) - top;

                            
                            }
                            else {
                                NonBlockSnapToGrid(item, designerCanvas);
                                deltaAdjHorizontal = Canvas.GetLeft(item) - left;
                                deltaAdjVertical = Canvas.GetTop(item) - top;
                            }
                            
                            var cncts = new List<Connector>();


                            // Collects the moved item's connectors. Each connector's connections
                            // are then checked for off-page rerouting.
                            designerCanvas.GetConnectors(item, cncts);

                            foreach (Connector conn in cncts)
                            {
                                var conns = new List<Connection>();
                                foreach (Connection connection in conn.conVMod.ConnectionsLt)
                                {

                                    conns.Add(connection);



                                }
                                



                                var itemsList = new List<DesignerItem>();


                                // Takes a snapshot of every designer item on the canvas, which is
                                // searched for the partner items of an off-page source.
                                IEnumerable<DesignerItem> canvasItems = from item1 in designerCanvas.Children.OfType<DesignerItem>() select item1;

                                foreach (DesignerItem item1 in canvasItems)
                                {
                                    itemsList.Add(item1);
                                }
                                
                                
                                foreach (Connection connection in conns)
                                {
                                    if (connection.connVMod.Detours.Count > 1) {
                                        foreach (Point det in connection.connVMod.Detours) {
                                            if (!(Math.Abs((det.X) - Canvas.GetLeft(item))<=designerCanvas.GetSnapGridSize().Width*1.5)) {
                                                
                                                if (!(Math.Abs((det.X) - (Canvas.GetLeft(item)+item.Width)) <= designerCanvas.GetSnapGridSize().Width * 1.5))
                                                {
                                                    continue;
                                                }
                                            }
                                            if (Math.Abs((det.Y) - Canvas.GetTop(item)) <= designerCanvas.GetSnapGridSize().Height * 1.5 )
                                          
                                            {
                                                
                                                break;
                                            }
                                            if (Math.Abs((det.Y) - (Canvas.GetTop(item)+item.Height))<= designerCanvas.GetSnapGridSize().Height * 1.5)
                                            {
                                                break;
                                            }
                                        
                                            
                                        }
                                    }
                                // Only in close-off-pages mode, and only for a connection whose
                                // source sits on an "OffPageConnector" item. That item's
                                // offscreenBlock lists partner items in theseOffpages, and any
                                // link from a Block or AdjoinerDot into one of those partners is
                                // replaced by a direct connection from that link's source to this
                                // connection's sink.
                                if (App.Instance.CloseOffpagesMode == true && connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                    {
                                        var offpageSourceEndDI = connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                        var sourceOffscreenBlock = offpageSourceEndDI.offscreenBlock;
                                        
                                        foreach (DesignerItem dipg in itemsList)
                                        {
                                            // Candidates are items of type "DataTagFlag",
                                            // "OffPageConnector" or "AlarmTagFlag" that are listed
                                            // in the source's offscreen block.
                                            if (dipg.itemType == "DataTagFlag" || dipg.itemType == "OffPageConnector" || dipg.itemType == "AlarmTagFlag") {

                                                if (sourceOffscreenBlock.theseOffpages.Contains(dipg))
                                                {
                                                    var dipgconns = new List<Connector>();
                                                    designerCanvas.GetConnectors(dipg, dipgconns);

                                                    foreach (Connector dipgconn in dipgconns) {
                                                        
                                                        foreach (Connection dipgcon in dipgconn.conVMod.ConnectionsLt) {
                                                            // Matches links that end at the partner item and
                                                            // start on a "Block" or "AdjoinerDot" item.
                                                            if (dipgcon.connVMod.SinkCt.conVMod.ParentDesignerItemDI == dipg)
                                                            {
                                                                if (dipgcon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" || dipgcon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot") { 
                                                                Connector sinkConnector = connection.connVMod.SinkCt;
                                                                // The new connection takes its source connector,
                                                                // OutputNameTxT and sourceaddNum from the partner's
                                                                // incoming link. It takes its sink, sinkaddNum,
                                                                // InputBi and OutputBi from the dragged connection,
                                                                // and the short and display names are then read from
                                                                // those two Bi values.
                                                                Connection connection1 = new Connection(dipgcon.connVMod.SourceCt, sinkConnector);
                                                                connection1.connVMod.ID = Guid.NewGuid();
                                                                connection1.connVMod.InputNameTxT = connection.connVMod.InputNameTxT;
                                                                connection1.connVMod.OutputNameTxT = dipgcon.connVMod.OutputNameTxT;
                                                                connection1.connVMod.sourceaddNum = dipgcon.connVMod.sourceaddNum;
                                                                connection1.connVMod.sinkaddNum = connection.connVMod.sinkaddNum;
                                                                connection1.connVMod.InputBi = connection.connVMod.InputBi;
                                                                connection1.connVMod.InputShortNameTxT = connection1.connVMod.InputBi.shortName;
                                                                connection1.connVMod.InputNameTxT = connection1.connVMod.InputBi.DisplayName;
                                                                connection1.connVMod.OutputBi = connection.connVMod.OutputBi;
                                                                connection1.connVMod.OutputShortNameTxT = connection.connVMod.OutputBi.shortName;
                                                                connection1.connVMod.OutputNameTxT = connection1.connVMod.OutputBi.DisplayName;
                                                                    // Queues the new connection to be added, the dragged
                                                                    // connection to be removed and the off-page item to
                                                                    // be deleted, and maps the new connection to the
                                                                    // partner link that later gets a junction. Clearing
                                                                    // Detours drops the routing points of the connection
                                                                    // being replaced. The same off-page item is queued
                                                                    // once for every matching link.
                                                                    cons.Add(connection1);
                                                                    remConns.Add(connection);
                                                                    items.Add(offpageSourceEndDI);
                                                                    connRemoveAdd.Add(connection1, dipgcon);
                                                                    connection.connVMod.Detours = new List<Point>();
                                                                }
                                                            }
                                                        }
                                                    }
                                                    
                                                }
                                            }
                                        }
                                    }
                                }
                                // Refreshes this connector's layout after the move.
                                conn.Connector_LayoutUpdated();

                            }


                        }

                    }
                    // Shifts every detour point of each selected connection by the snapped
                    // displacement, so routed bends follow the selection. With a displacement of
                    // (20, 0), a detour at (100, 50) moves to (120, 50). Connections with no
                    // detours are left as they are.
                    foreach (Connection a in selectedCons)
                    {
                        if (selectedCons.Contains(a))
                        {
                            if (a.connVMod.Detours.Count > 0)
                            {


                                var newDe = new List<Point>();


                                foreach (Point det in a.connVMod.Detours)
                                {
                                    Point pt = new Point(det.X + deltaAdjHorizontal, det.Y + deltaAdjVertical);
                                    
                                        newDe.Add(pt);
                                    
                                }

                                a.connVMod.Detours = newDe;
                            }
                        }
                    }
                    
                    // Applies the queued additions. Each one is recorded with RecordAction and
                    // then applied, with the shared UndoRedoIndex passed by ref. Additions run
                    // before removals and deletions.
                    foreach (Connection addthisConn in cons) {

                        Action operation = new Action()
                        {
                            thisaction = ActionTypes.eMakeConnection
                        };
                        var addConnP = new PropertyInvoker<Connection>("Connection", addthisConn);
                        var NewCon_Added = new PropertyToChange<Connection>(PropertyType.eConnection, addConnP, addthisConn, addthisConn);

                        operation.AffectedProperties.Add(NewCon_Added);
                        operation.targetCanvas = designerCanvas;
                        App.Instance.RecordAction(operation);
                        operation.applyAction(ref App.Instance.UndoRedoIndex);



                    }
                    // Uses the same record-then-apply pattern to delete each connection that was
                    // replaced by a direct one.
                    foreach (Connection remConn in remConns)
                    {
                       

                        Action operation = new Action()
                        {
                            thisaction = ActionTypes.eDeleteConn
                        };
                        var remConnInvoker = new PropertyInvoker<Connection>("Connection", remConn);
                        var remConnChange = new PropertyToChange<Connection>(PropertyType.eConnection, remConnInvoker, remConn, remConn);

                        operation.AffectedProperties.Add(remConnChange);
                        operation.targetCanvas = designerCanvas;
                        App.Instance.RecordAction(operation);
                        operation.applyAction(ref App.Instance.UndoRedoIndex);

                    }


                    // Deleting an off-page item first removes every connection on the connectors
                    // inside its PART_ConnectorDecorator template part, and then removes the item
                    // itself. Afterwards it marks the drawing as changed and clears the status
                    // text.
                    foreach (DesignerItem item in items) {
                        if (item.itemType == "OffPageConnector")
                        {


                            Control po = item.Template.FindName("PART_ConnectorDecorator", item) as Control;
                            var conn = new List<Connector>();

                            designerCanvas.GetConnectors(po, conn);
                            foreach (Connector ak in conn)
                            {

                                // Always takes index 0. The loop ends only because each applied
                                // delete action is expected to take that connection out of
                                // ConnectionsLt; without that, the count would never reach zero.
                                while (ak.conVMod.ConnectionsLt.Count > 0)
                                {
                                    var remConn = ak.conVMod.ConnectionsLt[0];

                                    Action operation = new Action()
                                    {
                                        thisaction = ActionTypes.eDeleteConn
                                    };
                                    var remConnInvoker = new PropertyInvoker<Connection>("Connection", remConn);
                                    var remConnChange = new PropertyToChange<Connection>(PropertyType.eConnection, remConnInvoker, remConn, remConn);

                                    operation.AffectedProperties.Add(remConnChange);
                                    operation.targetCanvas = designerCanvas;
                                    App.Instance.RecordAction(operation);
                                    operation.applyAction(ref App.Instance.UndoRedoIndex);
                                }

                            }
                            Action operation1 = new Action()
                            {
                                thisaction = ActionTypes.eDeleteItem
                            };
                            var itemInvoker = new PropertyInvoker<DesignerItem>("DesignerItem", item);
                            var itemChange = new PropertyToChange<DesignerItem>(PropertyType.eDesignerItem, itemInvoker, item, item);

                            operation1.AffectedProperties.Add(itemChange);
                            operation1.targetCanvas = designerCanvas;
                            App.Instance.RecordAction(operation1);
                            operation1.applyAction(ref App.Instance.UndoRedoIndex);
                            App application = App.Instance;
                            DrawFileInfo.ChangesMade = true;
                            if (application != null) { application.StartWindow.ChangeStatus(""); }
                          
                        }


                    }
                    // For each new direct connection, inserts a junction on it at the sink
                    // position of the old partner link, then moves that partner item to 40 below
                    // that point. The old link is then re-sourced from the junction's bottom
                    // connector and its source text is hidden, so the partner item hangs off the
                    // junction.
                    foreach (Connection modifyconn in connRemoveAdd.Keys) {

                        DesignerItem addthis = designerCanvas.canVMod.insertJunctionAtPoint(modifyconn,connRemoveAdd[modifyconn].connVMod.SinkCt.conVMod.PositionPt, designerCanvas);
                        Canvas.SetTop(connRemoveAdd[modifyconn].connVMod.SinkCt.conVMod.ParentDesignerItemDI, connRemoveAdd[modifyconn].connVMod.SinkCt.conVMod.PositionPt.Y + 40);
                        var junctionConnectors = new List<Connector>();

                        designerCanvas.GetConnectors(addthis, junctionConnectors);



                        foreach (Connector junctionConnector in junctionConnectors)
                        {
                            // Only a connector with Bottom orientation becomes the new source. If
                            // several exist, the last one wins; if none exist, the old link keeps
                            // its original source.
                            if (junctionConnector.OrientationCO == ConnectorOrientation.Bottom)
                            {
                                
                                connRemoveAdd[modifyconn].connVMod.SourceCt = junctionConnector;
                                connRemoveAdd[modifyconn].connVMod.SourceTxtVisibilityVb = Visibility.Hidden;
                            }
                        }
                    
                    }




                        // Requests a new measure pass on the canvas after the positions changed.
                        // Marking the event handled stops it from reaching other handlers further
                        // up the tree.
                        designerCanvas.InvalidateMeasure();
                    e.Handled = true;
                }
             }
        }
    }
    
}
