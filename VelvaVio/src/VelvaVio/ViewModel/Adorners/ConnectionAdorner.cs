/*
 * Lets the user edit a selected connection on the designer canvas through thumbs drawn in an
 * adorner: one on each end anchor and one at the midpoint of each horizontal or vertical segment
 * of its path. Dragging an end thumb previews a route from the fixed end to the snapped mouse
 * point and hit-tests for a target connector. On release it either reattaches that end and runs
 * item-type rules and dialogs that decide whether the connection survives, or just rebuilds the
 * route; the adorner then removes itself from its layer. Dragging a segment thumb edits the
 * connection's Detours list, previews a route through them, and on release commits the cleaned
 * path and rebuilds every thumb. The handlers share fixConnector, dragConnector, the hit fields
 * and pathGeometry, so each drag's DragStarted must run before its DragDelta and DragCompleted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View;
using VelvaVio.ViewModel.Base;

namespace VelvaVio.ViewModel.Adorners
{
    /// <summary>
    /// Adorner whose adorned element is the DesignerCanvas, not the connection. Its only visual
    /// child is a Canvas holding the thumbs, and OnRender draws the drag preview over it. Positions
    /// from the connection's view model are used directly as Canvas coordinates, so the thumbs line
    /// up with the connection.
    /// </summary>
    public class ConnectionAdorner : Adorner
    {
        /// <summary>
        /// Adorned canvas; also the source of the snap grid size, the root for hit testing, and the
        /// collection a rejected connection is removed from.
        /// </summary>
        DesignerCanvas designerCanvas;
        /// <summary>
        /// Holds the end and segment thumbs; ArrangeOverride gives it the canvas's full size at the
        /// origin.
        /// </summary>
        Canvas adornerCanvas;
        Connection connection;
        /// <summary>
        /// Route previewed during a drag and drawn by OnRender; set to null when a drag starts and
        /// again when an end drag completes.
        /// </summary>
        PathGeometry pathGeometry;
        /// <summary>
        /// End of the connection that stays put during a drag. Routes are computed starting from
        /// it, and HitTesting stops at its parent item.
        /// </summary>
        Connector fixConnector;
        /// <summary>
        /// End being moved; its orientation is the fallback target orientation when no connector is
        /// under the mouse.
        /// </summary>
        Connector dragConnector;
        /// <summary>
        /// Last raw mouse position seen by a segment drag.
        /// </summary>
        Point detour;
        /// <summary>
        /// End thumbs placed on the source and sink anchor points; InitializeDragThumbs recreates
        /// both and AnchorPositionChanged keeps them on the anchors.
        /// </summary>
        Thumb sourceDragThumb;
        Thumb sinkDragThumb;
        /// <summary>
        /// Segment thumbs, one per horizontal or vertical segment of the current path; recreated
        /// whenever InitializeDragThumbs runs.
        /// </summary>
        List<Thumb> repositionDragThumbs;
        /// <summary>
        /// Thin slate-gray pen with round joins used only for the preview route.
        /// </summary>
        Pen drawingPen = null;
        /// <summary>
        /// Backing fields of the hit properties below. Change hitDesignerItem and hitConnector only
        /// through their properties so the IsDragConnectionOver flags stay paired with them.
        /// </summary>
        DesignerItem hitDesignerItem = null;
        Connector hitConnection = null;
        Connector hitConnector = null;
        /// <summary>
        /// Visual children of the adorner, holding only adornerCanvas; the two overrides below hand
        /// it to WPF so the thumbs are rendered and receive input.
        /// </summary>
        VisualCollection visualChildren;

        /// <summary>
        /// Item under the mouse during a drag. Setting a different value clears
        /// IsDragConnectionOver on the old item and sets it on the new one, so at most one item
        /// carries the flag through this adorner; setting the same value again, including null
        /// twice, does nothing.
        /// </summary>
        DesignerItem HitDesignerItem
        {
            get { return hitDesignerItem; }
            set
            {
                if (hitDesignerItem != value)
                {
                    if (hitDesignerItem != null)
                        hitDesignerItem.IsDragConnectionOver = false;

                    hitDesignerItem = value;

                    if (hitDesignerItem != null)
                        hitDesignerItem.IsDragConnectionOver = true;
                }
            }
        }

        /// <summary>
        /// Stores a connector only when the value changes; unlike the other two hit properties it
        /// sets no flag.
        /// </summary>
        Connector HitConnection
        {
            get { return hitConnection; }
            set
            {
                if (hitConnection != value)
                {
                    hitConnection = value;
                }
            }
        }

        /// <summary>
        /// Connector under the mouse during an end drag, and the target the dragged end is
        /// reattached to on release. Works like HitDesignerItem: only the current connector has
        /// IsDragConnectionOver set.
        /// </summary>
        Connector HitConnector
        {
            get { return hitConnector; }
            set
            {
                if (hitConnector != value)
                {
                    if (hitConnector != null)
                        hitConnector.IsDragConnectionOver = false;

                    hitConnector = value;

                    if (hitConnector != null)
                        hitConnector.IsDragConnectionOver = true;
                }
            }
        }
        /// <summary>
        /// Maps each segment thumb to the detour point it currently stands for. Points compare by
        /// value, so the drag handlers locate the thumb's entry in Detours with IndexOf;
        /// UpdatePathGeometryReshape rewrites the value on each move so that lookup keeps matching.
        /// A fresh map replaces this one each time the thumbs are rebuilt.
        /// </summary>
        private Dictionary<Thumb, Point> ThumbToDetour = new Dictionary<Thumb, Point>();
        
        /// <summary>
        /// Exactly one child is reported: the adorner canvas.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        /// <summary>
        /// Builds the visual tree before storing the connection and creating thumbs, since
        /// InitializeDragThumbs adds thumbs to adornerCanvas and reads the connection's styles,
        /// anchors and path geometry. The adorner appears only once it is in an adorner layer; the
        /// end-drag completion removes it from the canvas's layer.
        /// </summary>
        public ConnectionAdorner(DesignerCanvas designer, Connection connection)
            : base(designer)
        {
            this.designerCanvas = designer;
            this.adornerCanvas = new Canvas();
            this.visualChildren = new VisualCollection(this);
            this.visualChildren.Add(this.adornerCanvas);
            this.connection = connection;
            // Keeps the end thumbs on the anchor points whenever the connection's view model
            // reports a moved anchor.
            this.connection.connVMod.PropertyChanged += AnchorPositionChanged;

            // Also rebuilds Detours from the connection's current path geometry as a side effect.
            InitializeDragThumbs();

            this.drawingPen = new Pen(Brushes.LightSlateGray, 1);
            this.drawingPen.LineJoin = PenLineJoin.Round;

            // Unloaded detaches the thumb drag handlers.
            this.Unloaded += new RoutedEventHandler(ConnectionAdorner_Unloaded);
        }

        /// <summary>
        /// Moves only the end thumb whose anchor property changed; any other property name is
        /// ignored. Segment thumbs are not moved here; they follow the path only when
        /// InitializeDragThumbs runs again.
        /// </summary>
        private void AnchorPositionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AnchorPositionSourcePt"))
            {
                Canvas.SetLeft(sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.X);
                Canvas.SetTop(sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.Y);

            }
            if (e.PropertyName.Equals("AnchorPositionSinkPt"))
            {
                Canvas.SetLeft(sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.X);
                Canvas.SetTop(sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.Y);
            }
        }

        /// <summary>
        /// Completes an end drag. If a connector was hit, it becomes the dragged end and the item
        /// types at both ends pick a branch; most branches open a dialog, and a cancelled dialog or
        /// an unsupported pairing sets delete_connection, which removes the connection at the end.
        /// If nothing was hit, the ends stay and only the route is rebuilt. Either way the hit
        /// flags and preview are cleared, the dash pattern is removed and the adorner takes itself
        /// out of the adorner layer.
        /// </summary>
        private void thumbDragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

            // A connector was under the mouse on the last DragDelta. HitTesting never reports a
            // connector of the fixed end's own item, so the connection cannot be dropped back onto
            // the item it starts from.
            if (HitConnector != null)
            {
                if (connection != null)
                {
                    // When the source stayed fixed, the sink end was the one dragged, so the sink
                    // is replaced; otherwise the source is.
                    if (connection.connVMod.SourceCt == fixConnector)
                    {
                        connection.connVMod.SinkCt = HitConnector;
                    }
                    else
                    {
                        connection.connVMod.SourceCt = HitConnector;
                    }


                    // Set by any branch that rejects the new pairing; checked once after the type
                    // switch.
                    bool delete_connection = false;



                    // Despite the names, tempConnEnd is the source connector and tempConStart the
                    // sink connector; the type switches below read their parent items.
                    Connector tempConnEnd = connection.connVMod.SourceCt;
                    Connector tempConStart = connection.connVMod.SinkCt;
                    // Every reattached connection starts with a sink arrow; branches that end on
                    // an AdjoinerDot switch it back to no arrow.
                    connection.connVMod.SinkArrowSymbolAS = ViewModel.Base.ArrowSymbol.Arrow;
                    // A source connector without a parent item is a branch point on another
                    // connection. traceBackAdjoiner, called on the connection that branch sits on,
                    // returns newTempCon, whose OutputBi and source item feed the sink's dialogs.
                    // That host connection and newTempCon's source item must exist; any sink type
                    // not listed, AdjoinerDot included, is rejected.
                    if (tempConnEnd.conVMod.ParentDesignerItemDI == null)
                    {
                        //
                        //
                        // IF CONNECTION SOURCE is UNDEFINED
                        //
                        //
                        Connection newTempCon = tempConnEnd.conVMod.branchConnectionSource.connVMod.traceBackAdjoiner();
                        // Source item of the traced connection; the tag dialogs below receive it
                        // as the source item.
                        DesignerItem tempConEnd = newTempCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                        string temp_type = tempConStart.conVMod.ParentDesignerItemDI.itemType;
                        // The sink's itemType chooses the rule; the sink connector must have a
                        // parent item here.
                        switch (temp_type)
                        {

                            // Block sink: InScreen is shown for the sink block and this
                            // connection; on OK the connection carries the traced connection's
                            // output, on anything else it is rejected.
                            case "Block":
                                InScreen inputOnly = new InScreen(tempConStart.conVMod.ParentDesignerItemDI, connection);
                                var result_IS = inputOnly.ShowDialog();
                                if (result_IS == true)
                                {
                                    connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;

                                }
                                else
                                {
                                    delete_connection = true;
                                }

                                break;
                            // OffPageConnector sink: a connector with no OffPageName must first
                            // get one through OffPageScreen. Once named, the connection takes the
                            // traced output, off-page connectors are recolored and
                            // cleanIncomingConnections is called with the source connector.
                            case "OffPageConnector":

                                if (tempConStart.conVMod.ParentDesignerItemDI.OffPageName == null)
                                {
                                    OffPageScreen offPageScreen = new OffPageScreen(tempConStart.conVMod.ParentDesignerItemDI);
                                    var result_name = offPageScreen.ShowDialog();
                                    if (result_name == true)
                                    {
                                        connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;

                                        // Only PCC and FSC targets have a recoloring call; any
                                        // other TargetController skips it.
                                        if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                        if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }

                                        // Clean out the incomming connections to the Offpage connector in case this created or replaced an Offpagenametxt.
                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                    }
                                    else
                                    {
                                        delete_connection = true;
                                    }
                                }
                                else
                                {
                                    connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;
                                    if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                    if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }

                                    // Clean out the incomming connections to the Offpage connector in case this created or replaced an Offpagenametxt.
                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                }
                                break;
                            // DataTagFlag sink: the tag's dt is compared with the traced output's
                            // DefaultTagType. A matching type reopens the existing tag in
                            // DataTagPage; a mismatch deletes the old tag and opens DataTagPage to
                            // create one, except that a bit output onto a bit tag spelled
                            // differently still edits the existing tag. Only a confirmed dialog
                            // keeps the connection.
                            case "DataTagFlag":
                                //if the tag has a value type carry it forward.
                                if (tempConStart.conVMod.ParentDesignerItemDI.dt == null || newTempCon.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                {
                                    // Bit is accepted in either spelling. Example: output type
                                    // "Bit" and tag type "BIT" differ as strings, so the outer
                                    // test took the mismatch path, but both are bit, so the inner
                                    // branch edits the existing tag instead of deleting it.
                                    if (newTempCon.connVMod.OutputBi.DefaultTagType == "Bit" || newTempCon.connVMod.OutputBi.DefaultTagType == "BIT")
                                    {
                                        if (tempConStart.conVMod.ParentDesignerItemDI.dt != null && (tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "Bit" || tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "BIT"))
                                        {
                                            DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, newTempCon.connVMod.OutputBi, tempConEnd, tempConStart.conVMod.ParentDesignerItemDI);
                                            var result_mismatch = tagEdit.ShowDialog();
                                            if (result_mismatch == true)
                                            {
                                                connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;
                                                // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                            }
                                            else
                                            {
                                                delete_connection = true;
                                            }
                                            // Leaves the switch directly, skipping the common tail
                                            // below; this path already copied OutputBi and cleaned
                                            // the tag's incoming connections itself.
                                            break;
                                        }
                                    }
                                    // Any remaining mismatch discards the current tag before a new
                                    // one is created.
                                    if (tempConStart.conVMod.ParentDesignerItemDI.dt != null)
                                    {//delete if its a mismatch
                                        tempConStart.conVMod.ParentDesignerItemDI.deleteDataTag();
                                    }

                                    // Creation dialog; it receives the traced source item and
                                    // output, the tag item, this connection and an empty last
                                    // argument.
                                    DataTagPage tagnew = new DataTagPage(tempConEnd, newTempCon.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection, "");
                                    var resultnew = tagnew.ShowDialog();
                                    if (resultnew == true)
                                    {

                                    }
                                    else
                                    {
                                        delete_connection = true;
                                    }


                                }
                                else
                                {
                                    DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, newTempCon.connVMod.OutputBi, tempConEnd, tempConStart.conVMod.ParentDesignerItemDI);
                                    var result_match = tagEdit.ShowDialog();
                                    if (result_match == true)
                                    {

                                    }
                                    else
                                    {
                                        delete_connection = true;
                                    }

                                }

                                // Common tail for the paths that did not break early: a kept
                                // connection adopts the traced output and the tag's incoming
                                // connections are cleaned.
                                if (!delete_connection)
                                {
                                    connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;
                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                }

                                break;
                            case "AlarmTagFlag":
                                // Alarm tags take bit outputs only; anything else is refused with
                                // a message and the connection is deleted before any tag dialog
                                // opens. The check reads the output's InternalType.
                                if (newTempCon.connVMod.OutputBi.InternalType != "BIT" && newTempCon.connVMod.OutputBi.InternalType != "Bit")
                                {
                                    //We can not connect to Alarms with IB, STAT, IW, or DWs
                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                    delete_connection = true;
                                    break;
                                }
                                //if the tag has a value type carry it forward.
                                if (tempConStart.conVMod.ParentDesignerItemDI.at == null || newTempCon.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                {
                                    // No alarm tag yet, or a differing DefaultTagType:
                                    // AlarmTagPage receives the source item and output to set one
                                    // up; otherwise the existing at is reopened with the output
                                    // and both items.
                                    AlarmTagPage tagEdit2 = new AlarmTagPage(tempConEnd, newTempCon.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection);
                                    var result_vtype = tagEdit2.ShowDialog();
                                    if (result_vtype == true)
                                    {

                                    }
                                    else
                                    {
                                        delete_connection = true;
                                    }
                                }
                                else
                                {
                                    AlarmTagPage tagEdit2 = new AlarmTagPage(tempConStart.conVMod.ParentDesignerItemDI.at, false, newTempCon.connVMod.OutputBi, tempConEnd, tempConStart.conVMod.ParentDesignerItemDI);
                                    var result_va = tagEdit2.ShowDialog();
                                    if (result_va == true)
                                    {

                                    }
                                    else
                                    {
                                        delete_connection = true;
                                    }

                                }

                                // Same tail as the data tag case: only a confirmed dialog copies
                                // the output and cleans the tag's incoming connections.
                                if (!delete_connection)
                                {
                                    connection.connVMod.OutputBi = newTempCon.connVMod.OutputBi;
                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                }
                                else
                                {
                                    delete_connection = true;
                                }

                                break;
                            // Any other sink type cannot follow a branch-point source.
                            default:
                                delete_connection = true;
                                break;
                        }
                        //
                        //
                        // FINSIH OF IF CONNECTION SOURCE is UNDEFINED
                        //
                        //
                    }
                    else
                    {
                        // Source connector belongs to an item, so its itemType picks the rules,
                        // and the sink's itemType then picks the case inside.
                        string temp_type_start = tempConnEnd.conVMod.ParentDesignerItemDI.itemType;
                        switch (temp_type_start)
                        {
                            // AdjoinerDot source: the value carried is that of the connection
                            // feeding the dot. If the dot's connector has a
                            // branchConnectionSource, traceBackAdjoiner on it gives
                            // sourceConnection and its source item gives sourceItem; otherwise
                            // both stay null and the Block, off-page and tag sinks reject the
                            // connection.
                            case "AdjoinerDot":


                                Connection sourceConnection = tempConnEnd.conVMod.branchConnectionSource;
                                DesignerItem sourceItem = null;
                                if (sourceConnection != null)
                                {
                                    sourceConnection = sourceConnection.connVMod.traceBackAdjoiner();
                                    sourceItem = sourceConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                }


                                string temp_type_end = tempConStart.conVMod.ParentDesignerItemDI.itemType;
                                switch (temp_type_end)
                                {
                                    // Dot to dot: no dialog. The sink dot inherits the same traced
                                    // connection, possibly null, and the connection is drawn
                                    // without an arrow and with its detours cleared.
                                    case "AdjoinerDot":
                                        tempConStart.conVMod.branchConnectionSource = sourceConnection;

                                        connection.connVMod.SinkArrowSymbolAS = ViewModel.Base.ArrowSymbol.None;

                                        connection.connVMod.Detours = new List<Point>();


                                        // Every connector on the sink dot, as collected by
                                        // GetConnectors, gets the same branchConnectionSource as
                                        // the sink connector.
                                        List<Connector> _connectors = new List<Connector>();
                                        designerCanvas.GetConnectors(tempConStart.conVMod.ParentDesignerItemDI, _connectors);
                                        foreach (Connector conn in _connectors)
                                        {
                                            conn.conVMod.branchConnectionSource = sourceConnection;

                                        }
                                        break;
                                    // Block sink behind a dot: needs a traced connection; a
                                    // confirmed InScreen copies its output and clears the detours,
                                    // anything else rejects.
                                    case "Block":
                                        if (sourceConnection != null)
                                        {
                                            InScreen temp = new InScreen(tempConStart.conVMod.ParentDesignerItemDI, connection);
                                            var result1 = temp.ShowDialog();
                                            if (result1 == true)
                                            {
                                                connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;

                                                connection.connVMod.Detours = new List<Point>();
                                            }
                                            else
                                            {
                                                delete_connection = true;

                                            }
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }

                                        break;
                                    // Off-page sink behind a dot: same naming, recoloring and
                                    // cleaning as the branch-point case, with the detours also
                                    // cleared on success.
                                    case "OffPageConnector":
                                        if (sourceConnection != null)
                                        {
                                            if (tempConStart.conVMod.ParentDesignerItemDI.OffPageName == null)
                                            {
                                                OffPageScreen ops = new OffPageScreen(tempConStart.conVMod.ParentDesignerItemDI);
                                                var temp1 = ops.ShowDialog();
                                                if (temp1 == true)
                                                {
                                                    connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                    if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                                    if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }

                                                    // Clean out the incomming connections to the Offpage connector in case this created or replaced an Offpagenametxt.
                                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    delete_connection = true;
                                                }
                                            }
                                            else
                                            {
                                                connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                                if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }

                                                // Clean out the incomming connections to the Offpage connector in case this created or replaced an Offpagenametxt.
                                                tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                connection.connVMod.Detours = new List<Point>();
                                            }

                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        break;
                                    // Tag sink behind a dot: same tag type rules as the
                                    // branch-point case, using the traced connection's OutputBi
                                    // and sourceItem, which must also be non-null. Each confirmed
                                    // path copies the output, cleans the tag's incoming
                                    // connections and clears the detours.
                                    case "DataTagFlag":
                                        if (sourceConnection != null)
                                        {
                                            if (sourceItem != null)
                                            {
                                                //match the type of tag you are editing with the source.
                                                if (tempConStart.conVMod.ParentDesignerItemDI.dt == null || sourceConnection.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                                {
                                                    if (sourceConnection.connVMod.OutputBi.DefaultTagType == "Bit" || sourceConnection.connVMod.OutputBi.DefaultTagType == "BIT")
                                                    {
                                                        if (tempConStart.conVMod.ParentDesignerItemDI.dt != null && (tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "Bit" || tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "BIT"))
                                                        {
                                                            DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, sourceConnection.connVMod.OutputBi, sourceItem, tempConStart.conVMod.ParentDesignerItemDI);
                                                            var result_mismatch = tagEdit.ShowDialog();
                                                            if (result_mismatch == true)
                                                            {
                                                                connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                                // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                                tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                                connection.connVMod.Detours = new List<Point>();
                                                            }
                                                            else
                                                            {
                                                                delete_connection = true;
                                                            }
                                                            // Early exit after editing a bit tag, as in the
                                                            // branch-point case; the inner switch ends and
                                                            // OutputShortNameTxT is still cleared below.
                                                            break;
                                                        }
                                                    }
                                                    //delete if its a mismatch
                                                    if (tempConStart.conVMod.ParentDesignerItemDI.dt != null)
                                                    {
                                                        tempConStart.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                    }
                                                    DataTagPage tagnew = new DataTagPage(sourceItem, sourceConnection.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection, "");
                                                    var resultnew = tagnew.ShowDialog();
                                                    if (resultnew == true)
                                                    {
                                                        connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                        connection.connVMod.Detours = new List<Point>();
                                                    }
                                                    else
                                                    {
                                                        delete_connection = true;
                                                    }


                                                }
                                                else
                                                {
                                                    DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, sourceConnection.connVMod.OutputBi, sourceItem, tempConStart.conVMod.ParentDesignerItemDI);
                                                    var result_match = tagEdit.ShowDialog();
                                                    if (result_match == true)
                                                    {
                                                        connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                        connection.connVMod.Detours = new List<Point>();
                                                    }
                                                    else
                                                    {
                                                        delete_connection = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                delete_connection = true;
                                            }
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }

                                        break;
                                    // Alarm sink behind a dot: needs a traced connection and its
                                    // source item, and a bit InternalType; a non-bit output shows
                                    // a message, and the other failures reject silently.
                                    case "AlarmTagFlag":
                                        if (sourceConnection != null)
                                        {
                                            if (sourceItem != null)
                                            {
                                                if ((sourceConnection.connVMod.OutputBi.InternalType != "BIT") && (sourceConnection.connVMod.OutputBi.InternalType != "Bit"))
                                                {
                                                    //We can not connect to Alarms with IB, STAT, IW, or DWs
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                    // Breaks out of the inner switch only, so
                                                    // OutputShortNameTxT is still cleared afterwards.
                                                    break;
                                                }
                                                //match the type of tag you are editing with the source.
                                                if (tempConStart.conVMod.ParentDesignerItemDI.at == null || sourceConnection.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                                {
                                                    AlarmTagPage tagEdit2 = new AlarmTagPage(sourceItem, sourceConnection.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection);
                                                    var result_vtype = tagEdit2.ShowDialog();
                                                    if (result_vtype == true)
                                                    {
                                                        connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                        connection.connVMod.Detours = new List<Point>();
                                                    }
                                                    else
                                                    {
                                                        delete_connection = true;
                                                    }
                                                }
                                                else
                                                {
                                                    AlarmTagPage tagEdit2 = new AlarmTagPage(tempConStart.conVMod.ParentDesignerItemDI.at, false, sourceConnection.connVMod.OutputBi, sourceItem, tempConStart.conVMod.ParentDesignerItemDI);
                                                    var result_va = tagEdit2.ShowDialog();
                                                    if (result_va == true)
                                                    {
                                                        connection.connVMod.OutputBi = sourceConnection.connVMod.OutputBi;
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);

                                                        connection.connVMod.Detours = new List<Point>();
                                                    }
                                                    else
                                                    {
                                                        delete_connection = true;
                                                    }

                                                }

                                            }
                                            else
                                            {
                                                delete_connection = true;
                                            }
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        break;
                                    // Other sink types behind a dot are kept unchanged, with no
                                    // dialog and no rejection.
                                    default:
                                        break;
                                }
                                // Runs for every AdjoinerDot source, whether the connection is
                                // kept or about to be deleted.
                                connection.connVMod.OutputShortNameTxT = "";
                                break;
                            // Block source: a dialog on the block comes first (InOutScreen or
                            // OutScreen) and decides whether the sink's rules run; the tag
                            // branches then read connection.OutputBi.
                            case "Block":
                                string temp_type_block_end = tempConStart.conVMod.ParentDesignerItemDI.itemType;
                                switch (temp_type_block_end)
                                {
                                    // Block to block: InOutScreen can report the pairing invalid
                                    // before anything is shown, which rejects the connection
                                    // without a dialog.
                                    case "Block":
                                        //
                                        // Block to BLOCK
                                        //
                                        InOutScreen ios = new InOutScreen(tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI, connection);
                                        if (ios.valid)
                                        {
                                            var result1 = ios.ShowDialog();
                                            // Only an explicit false result deletes; a null dialog
                                            // result keeps the connection.
                                            if (result1 == false)
                                            {
                                                delete_connection = true;
                                            }
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        //
                                        // FINISH of Block to BLOCK
                                        //
                                        break;
                                    // Block to dot: OutScreen is skipped when it reports
                                    // AutoAssigned. On success this connection becomes the
                                    // branchConnectionSource of the block's connector and of every
                                    // connector on the sink dot, and it is drawn without an arrow
                                    // and with no detours.
                                    case "AdjoinerDot":
                                        //
                                        // Block to ADJOINER
                                        //

                                        OutScreen os = new OutScreen(tempConnEnd.conVMod.ParentDesignerItemDI, connection);
                                        bool? result2 = false;
                                        if (os.AutoAssigned)
                                        {
                                            result2 = true;

                                        }
                                        else
                                        {
                                            result2 = os.ShowDialog();
                                        }
                                        if (result2 == true)
                                        {
                                            tempConnEnd.conVMod.branchConnectionSource = connection;

                                            connection.connVMod.SinkArrowSymbolAS = ViewModel.Base.ArrowSymbol.None;

                                            connection.connVMod.Detours = new List<Point>();

                                            List<Connector> _connectors = new List<Connector>();
                                            designerCanvas.GetConnectors(tempConStart.conVMod.ParentDesignerItemDI, _connectors);
                                            foreach (Connector conn in _connectors)
                                            {
                                                conn.conVMod.branchConnectionSource = connection;

                                            }


                                            break;
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        break;
                                    //
                                    // FINISH of Block to ADJOINER
                                    //
                                    case "DataTagFlag":
                                        //
                                        //DATA TAG INPUT
                                        //

                                        OutScreen osdos = new OutScreen(tempConnEnd.conVMod.ParentDesignerItemDI, connection);
                                        // Block to data tag: same AutoAssigned shortcut, and a
                                        // non-true OutScreen result rejects. The tag rules then
                                        // use the block's item and connection.OutputBi, and here
                                        // only an explicit false from the tag dialog deletes.
                                        bool? resultdos = false;
                                        if (osdos.AutoAssigned)
                                        {
                                            resultdos = true;

                                        }
                                        else
                                        {
                                            resultdos = osdos.ShowDialog();
                                        }
                                        if (resultdos == true)
                                        {



                                            // Passed as the last DataTagPage argument; it stays
                                            // empty in this branch.
                                            string temp_char = "";
                                            if (tempConStart.conVMod.ParentDesignerItemDI.dt == null || connection.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                            {
                                                if (connection.connVMod.OutputBi.DefaultTagType == "Bit" || connection.connVMod.OutputBi.DefaultTagType == "BIT")
                                                {
                                                    if (tempConStart.conVMod.ParentDesignerItemDI.dt != null && (tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "Bit" || tempConStart.conVMod.ParentDesignerItemDI.dt.defaultTagType == "BIT"))
                                                    {
                                                        DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, connection.connVMod.OutputBi, tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI);
                                                        var result_match = tagEdit.ShowDialog();
                                                        if (result_match == false)
                                                        {
                                                            delete_connection = true;
                                                        }
                                                        else
                                                        {
                                                            // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                            tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                        }
                                                        // Exits the inner switch after editing a bit tag;
                                                        // this branch has no common tail, so cleaning
                                                        // happened just above.
                                                        break;
                                                    }
                                                }
                                                //delete if its a mismatch
                                                if (tempConStart.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    tempConStart.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                DataTagPage tagnew = new DataTagPage(tempConnEnd.conVMod.ParentDesignerItemDI, connection.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection, temp_char);
                                                var resultnew = tagnew.ShowDialog();
                                                if (resultnew == false)
                                                {
                                                    delete_connection = true;
                                                }
                                                else
                                                {
                                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                }
                                            }
                                            else
                                            {
                                                DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false, connection.connVMod.OutputBi, tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI);
                                                var result_match = tagEdit.ShowDialog();
                                                if (result_match == false)
                                                {
                                                    delete_connection = true;
                                                }
                                                else
                                                {
                                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                }
                                            }



                                            break;
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }

                                        //
                                        //FINISH OF DATA TAG INPUT
                                        //
                                        break;
                                    // Block to alarm tag: same OutScreen step, then the bit check
                                    // on connection.OutputBi, then AlarmTagPage to create or edit
                                    // the tag.
                                    case "AlarmTagFlag":
                                        //
                                        //ALARM TAG INPUT
                                        //

                                        OutScreen osalarm = new OutScreen(tempConnEnd.conVMod.ParentDesignerItemDI, connection);
                                        bool? resultalarm = false;
                                        if (osalarm.AutoAssigned == true)
                                        {
                                            resultalarm = true;

                                        }
                                        else
                                        {
                                            resultalarm = osalarm.ShowDialog();
                                        }
                                        if (resultalarm == true)
                                        {
                                            if ((connection.connVMod.OutputBi.InternalType != "BIT") && (connection.connVMod.OutputBi.InternalType != "Bit"))
                                            {
                                                //We can not connect to Alarms with IW, DW, STAT, or IB
                                                MessageBox.Show(System.Windows.Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                delete_connection = true;
                                                // Leaves the inner switch so no AlarmTagPage opens
                                                // for a non-bit output.
                                                break;
                                            }
                                            if (tempConStart.conVMod.ParentDesignerItemDI.at == null || connection.connVMod.OutputBi.DefaultTagType != tempConStart.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                            {
                                                AlarmTagPage tagEdit2 = new AlarmTagPage(tempConnEnd.conVMod.ParentDesignerItemDI, connection.connVMod.OutputBi, tempConStart.conVMod.ParentDesignerItemDI, false, connection);
                                                var result_vtype = tagEdit2.ShowDialog();
                                                if (result_vtype == false)
                                                {
                                                    delete_connection = true;
                                                }
                                                else
                                                {
                                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                }
                                            }
                                            else
                                            {
                                                AlarmTagPage tagEdit2 = new AlarmTagPage(tempConStart.conVMod.ParentDesignerItemDI.at, false, connection.connVMod.OutputBi, tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI);
                                                var result_va = tagEdit2.ShowDialog();
                                                if (result_va == false)
                                                {
                                                    delete_connection = true;
                                                }
                                                else
                                                {
                                                    // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                    tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                }
                                            }

                                            break;
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        //
                                        // FINISH OF ALARM TAG INPUT
                                        //
                                        break;
                                    // Block to any other item type is rejected.
                                    default:
                                        delete_connection = true;
                                        break;
                                }
                                break;
                            // OffPageConnector source: a named connector proceeds directly,
                            // otherwise OffPageScreen must not return false. The tag sinks read
                            // offscreenBlock.SourceBlock and SourceOut and refuse a connector
                            // whose SourceBlock is null. Off-page colors are refreshed afterwards
                            // whatever the outcome.
                            case "OffPageConnector":
                                //
                                // OFFPAGE CONNECTOR as the source
                                //
                                bool? offPageResult;
                                if (tempConnEnd.conVMod.ParentDesignerItemDI.OffPageName != null)
                                {
                                    offPageResult = true;
                                }
                                else
                                {
                                    OffPageScreen sourceOps = new OffPageScreen(tempConnEnd.conVMod.ParentDesignerItemDI);
                                    offPageResult = sourceOps.ShowDialog();
                                }
                                // Only false rejects; a null result from OffPageScreen lets the
                                // sink rules run.
                                if (offPageResult == false)
                                {
                                    delete_connection = true;
                                }
                                else
                                {
                                    string temp_type_offpage_end = tempConStart.conVMod.ParentDesignerItemDI.itemType;
                                    switch (temp_type_offpage_end)
                                    {
                                        // Off-page to dot: no dialog; this connection becomes the
                                        // branchConnectionSource of the source connector and of
                                        // every connector on the dot, drawn without an arrow and
                                        // with no detours.
                                        case "AdjoinerDot":
                                            tempConnEnd.conVMod.branchConnectionSource = connection;

                                            connection.connVMod.SinkArrowSymbolAS = ViewModel.Base.ArrowSymbol.None;

                                            List<Connector> _connectors = new List<Connector>();
                                            connection.connVMod.Detours = new List<Point>();
                                            designerCanvas.GetConnectors(tempConStart.conVMod.ParentDesignerItemDI, _connectors);
                                            foreach (Connector conn in _connectors)
                                            {
                                                conn.conVMod.branchConnectionSource = connection;
                                            }
                                            break;
                                        // Off-page to block: only InScreen decides; no OutputBi is
                                        // copied here.
                                        case "Block":
                                            InScreen offPageInput = new InScreen(tempConStart.conVMod.ParentDesignerItemDI, connection);
                                            var result_offpage = offPageInput.ShowDialog();
                                            if (result_offpage == false)
                                            {
                                                delete_connection = true;
                                            }
                                            break;
                                        case "DataTagFlag":
                                            // This case compares the output's InternalType with
                                            // the tag's valueType, and the bit test below reads
                                            // valueType as well.
                                            if (tempConStart.conVMod.ParentDesignerItemDI.dt == null || connection.connVMod.OutputBi.InternalType != tempConStart.conVMod.ParentDesignerItemDI.dt.valueType)
                                            {
                                                if (connection.connVMod.OutputBi.InternalType == "Bit" || connection.connVMod.OutputBi.InternalType == "BIT")
                                                {
                                                    if (tempConStart.conVMod.ParentDesignerItemDI.dt != null && (tempConStart.conVMod.ParentDesignerItemDI.dt.valueType == "Bit" || tempConStart.conVMod.ParentDesignerItemDI.dt.valueType == "BIT"))
                                                    {
                                                        // A tag may only be attached once the off-page
                                                        // connector has a SourceBlock; otherwise a message
                                                        // explains it and the connection is dropped.
                                                        if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                        {
                                                            // The two-argument DataTagPage receives only the
                                                            // existing tag and false.
                                                            DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false);
                                                            var result_edit = tagEdit.ShowDialog();
                                                            if (result_edit == false)
                                                            {
                                                                delete_connection = true;
                                                            }
                                                            else
                                                            {
                                                                // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                                tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show(System.Windows.Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                            delete_connection = true;
                                                        }
                                                        break;
                                                    }
                                                }
                                                //delete if its a mismatch
                                                if (tempConStart.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    tempConStart.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                // New tag from the off-page connector's SourceBlock
                                                // and SourceOut, after any mismatching tag was
                                                // deleted just above.
                                                if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    DataTagPage tagnew = new DataTagPage(tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, tempConStart.conVMod.ParentDesignerItemDI, false, connection, "");
                                                    var resultnew = tagnew.ShowDialog();
                                                    if (resultnew == false)
                                                    {
                                                        delete_connection = true;
                                                    }
                                                    else
                                                    {
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                }
                                            }
                                            else
                                            {
                                                if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    DataTagPage tagEdit = new DataTagPage(tempConStart.conVMod.ParentDesignerItemDI.dt, false);
                                                    var result_edit = tagEdit.ShowDialog();
                                                    if (result_edit == false)
                                                    {
                                                        delete_connection = true;
                                                    }
                                                    else
                                                    {
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                }
                                            }
                                            break;
                                        case "AlarmTagFlag":
                                            // Alarm sink: with no at yet, a new AlarmTagPage is
                                            // opened from SourceBlock and SourceOut; with one, the
                                            // two-argument page edits it. Both paths first need a
                                            // SourceBlock and a bit SourceOut, each failure
                                            // showing its own message.
                                            if (tempConStart.conVMod.ParentDesignerItemDI.at == null)
                                            {
                                                if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock == null)
                                                {
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                }
                                                else if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT" && tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "Bit")
                                                {
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                }
                                                else
                                                {
                                                    AlarmTagPage tagnew2 = new AlarmTagPage(tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, tempConStart.conVMod.ParentDesignerItemDI, false, connection);
                                                    var result_new2 = tagnew2.ShowDialog();
                                                    if (result_new2 == false)
                                                    {
                                                        delete_connection = true;
                                                    }
                                                    else
                                                    {
                                                        // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                        tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    if (tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT" && tempConnEnd.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "Bit")
                                                    {
                                                        MessageBox.Show(System.Windows.Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                        delete_connection = true;
                                                    }
                                                    else
                                                    {
                                                        AlarmTagPage tagEdit2 = new AlarmTagPage(tempConStart.conVMod.ParentDesignerItemDI.at, false);
                                                        var result_va = tagEdit2.ShowDialog();
                                                        if (result_va == false)
                                                        {
                                                            delete_connection = true;
                                                        }
                                                        else
                                                        {
                                                            // Clean out the incomming connections to the Tag in case this created or replaced the value.
                                                            tempConStart.conVMod.ParentDesignerItemDI.cleanIncomingConnections(tempConnEnd);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", System.Windows.MessageBoxButton.OK);
                                                    delete_connection = true;
                                                }
                                            }
                                            break;
                                        default:
                                            delete_connection = true;
                                            break;
                                    }
                                }
                                // Runs for every off-page source, even when the connection is
                                // being rejected.
                                if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                break;
                            // DataTagFlag source: only dot and block sinks are allowed. For a
                            // block sink the rules read connection.InputBi after InScreen and pass
                            // true where the output cases pass false.
                            case "DataTagFlag":
                                string temp_type_tag_end = tempConStart.conVMod.ParentDesignerItemDI.itemType;
                                switch (temp_type_tag_end)
                                {
                                    // Tag to dot: same wiring as off-page to dot, with no dialog.
                                    case "AdjoinerDot":
                                        tempConnEnd.conVMod.branchConnectionSource = connection;

                                        connection.connVMod.SinkArrowSymbolAS = ViewModel.Base.ArrowSymbol.None;

                                        List<Connector> _connectors = new List<Connector>();
                                        connection.connVMod.Detours = new List<Point>();
                                        designerCanvas.GetConnectors(tempConStart.conVMod.ParentDesignerItemDI, _connectors);
                                        foreach (Connector conn in _connectors)
                                        {
                                            conn.conVMod.branchConnectionSource = connection;
                                        }
                                        break;
                                    case "Block":
                                        InScreen tagInput = new InScreen(tempConStart.conVMod.ParentDesignerItemDI, connection);
                                        var result_tag_in = tagInput.ShowDialog();
                                        if (result_tag_in == true)
                                        {
                                            // The source tag's own dt is checked against InputBi's
                                            // DefaultTagType, with the same bit and mismatch
                                            // handling as the output cases; nothing is copied or
                                            // cleaned afterwards in this source type.
                                            if (tempConnEnd.conVMod.ParentDesignerItemDI.dt == null || connection.connVMod.InputBi.DefaultTagType != tempConnEnd.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                            {
                                                if (connection.connVMod.InputBi.DefaultTagType == "Bit" || connection.connVMod.InputBi.DefaultTagType == "BIT")
                                                {
                                                    if (tempConnEnd.conVMod.ParentDesignerItemDI.dt != null && (tempConnEnd.conVMod.ParentDesignerItemDI.dt.defaultTagType == "Bit" || tempConnEnd.conVMod.ParentDesignerItemDI.dt.defaultTagType == "BIT"))
                                                    {
                                                        DataTagPage tagEdit = new DataTagPage(tempConnEnd.conVMod.ParentDesignerItemDI.dt, true, connection.connVMod.InputBi, tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI);
                                                        var result_match = tagEdit.ShowDialog();
                                                        if (result_match == false)
                                                        {
                                                            delete_connection = true;
                                                        }
                                                        // Exits the inner switch after editing a bit tag.
                                                        break;
                                                    }
                                                }
                                                //delete if its a mismatch
                                                if (tempConnEnd.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    tempConnEnd.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                DataTagPage tagnew = new DataTagPage(tempConnEnd.conVMod.ParentDesignerItemDI, connection.connVMod.InputBi, tempConStart.conVMod.ParentDesignerItemDI, true, connection, "");
                                                var resultnew = tagnew.ShowDialog();
                                                if (resultnew == false)
                                                {
                                                    delete_connection = true;
                                                }
                                            }
                                            else
                                            {
                                                DataTagPage tagEdit = new DataTagPage(tempConnEnd.conVMod.ParentDesignerItemDI.dt, true, connection.connVMod.InputBi, tempConnEnd.conVMod.ParentDesignerItemDI, tempConStart.conVMod.ParentDesignerItemDI);
                                                var result_match = tagEdit.ShowDialog();
                                                if (result_match == false)
                                                {
                                                    delete_connection = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            delete_connection = true;
                                        }
                                        break;
                                    default:
                                        delete_connection = true;
                                        break;
                                }
                                break;
                            // A connection may never start at an alarm tag; it is always removed.
                            case "AlarmTagFlag":
                                delete_connection = true;
                                break;
                            // Any other source type is rejected as well.
                            default:
                                delete_connection = true;
                                break;
                        }
                    }

                    // Rejection undoes the connection fully: it leaves the canvas's children,
                    // unloadConnection runs, and it is dropped from ConnectionsLt if listed there.
                    // The adorner is still removed below.
                    if (delete_connection == true)
                    {
                        designerCanvas.Children.Remove(connection);
                        connection.unloadConnection();
                        if (designerCanvas.canVMod.ConnectionsLt.Contains(connection)) { designerCanvas.canVMod.ConnectionsLt.Remove(connection); }
                    }



                }
            }
            else
            {
                // Released over no connector: the ends stay as they were and only the route is
                // rebuilt.
                if (connection != null)
                {
                    // Source end was dragged and dropped on empty space.
                    if (connection.connVMod.SinkCt == fixConnector)
                    {
                        // The connection's visual parent must be a DesignerCanvas; its view model
                        // re-applies the decorator template after the route changes.
                        DesignerCanvas currentDesignerCanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;
                        // Drop point snapped the same way as the preview.
                        Point element = SnapToGrid(Mouse.GetPosition(this));

                        if (connection.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                        {
                            // When the source is a branch point on another connection, the drop
                            // point picks its new place as a fraction of that host's length.
                            // Example: 30 units up to the snapped point on a 120-unit host gives
                            // 0.25, and forceAnchorUpdate then moves the connector there.
                            connection.connVMod.SourceCt.conVMod.ConnectorLocationFractionDB = connection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.findLengthUpToPoint(element) / connection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.PathGeomLengthDbl;
                            connection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.forceAnchorUpdate(connection.connVMod.SourceCt);
                        }
                        // Clearing Detours before forceGeometryUpdate drops any reshaping done
                        // with the segment thumbs before the geometry is rebuilt.
                        connection.connVMod.Detours = new List<Point>();
                        connection.connVMod.forceGeometryUpdate();
                        currentDesignerCanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
                    }
                    else if (connection.connVMod.SourceCt == fixConnector)
                    {
                        // Sink end dropped on empty space: nothing is reattached, and the route is
                        // rebuilt the same way without moving any branch point.
                        DesignerCanvas currentDesignerCanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;

                        connection.connVMod.Detours = new List<Point>();
                        connection.connVMod.forceGeometryUpdate();
                        currentDesignerCanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
                    }
                }
            }



            // Clearing through the properties also resets IsDragConnectionOver on the last item
            // and connector.
            HitDesignerItem = null;
            HitConnector = null;

            // remove the adorner from the adornerlayer
            pathGeometry = null;
            // Removes the dash pattern set when the drag started.
            connection.connVMod.StrokeDashArrayDbC = null;
            this.InvalidateVisual();
            // GetAdornerLayer returns null when the canvas has no adorner layer above it, and
            // removal is then skipped. Once removed, this adorner's thumbs are gone from the
            // screen.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(designerCanvas);
            if (adornerLayer != null)
            {
                adornerLayer.Remove(this);
            }
            // Both target controllers run the same duplicate check on MDBUSLINK after every end
            // drag.
            if (designerCanvas.canVMod.TargetController == ControllerType.PCC) { designerCanvas.canVMod.MDBUSLINK.checkForDuplicates(); }
            if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.MDBUSLINK.checkForDuplicates(); }
        }

        /// <summary>
        /// Starts an end drag: clears the previous hit and preview, shows a cross cursor, dashes
        /// the connection, and records which end stays fixed. A sender other than the two end
        /// thumbs leaves fixConnector and dragConnector unchanged.
        /// </summary>
        private void thumbDragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            HitDesignerItem = null;
            HitConnector = null;
            pathGeometry = null;
            this.Cursor = Cursors.Cross;
            // Dash pattern of 1 on, 2 off while dragging; both DragCompleted handlers set it back
            // to null.
            connection.connVMod.StrokeDashArrayDbC = new DoubleCollection(new double[] { 1, 2 });

            if (sender == sourceDragThumb)
            {
                fixConnector = connection.connVMod.SinkCt;
                dragConnector = connection.connVMod.SourceCt;
            }
            else if (sender == sinkDragThumb)
            {
                dragConnector = connection.connVMod.SinkCt;
                fixConnector = connection.connVMod.SourceCt;
            }
        }

        /// <summary>
        /// Per mouse move: snap, hit test (which updates the IsDragConnectionOver flags), then
        /// rebuild the preview so it ends at the snapped point.
        /// </summary>
        private void thumbDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {                                            
            // Position relative to the adorner, which is laid out over the adorned canvas and
            // shares its coordinates.
            Point position = SnapToGrid(Mouse.GetPosition(this));           
            HitTesting(position);
            pathGeometry = UpdatePathGeometry(position);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Ends a segment drag: the previewed route is cleaned and becomes the connection's
        /// PathGeometryPG, and the thumbs are rebuilt from it. The adorner stays in its layer,
        /// unlike after an end drag.
        /// </summary>
        private void reshapeDragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.None;
            connection.connVMod.StrokeDashArrayDbC = null;
            if (pathGeometry != null)
            {
                // A drag that never fired DragDelta leaves pathGeometry null, and the stored
                // geometry is then left untouched.
                connection.connVMod.PathGeometryPG = connection.connVMod.cleanupPaths(pathGeometry);
            }
            pathGeometry = null;
            this.InvalidateVisual();
            // Rebuilding is needed because the committed path can have a different number of
            // segments and midpoints; it also regenerates Detours and ThumbToDetour from that
            // geometry.
            InitializeDragThumbs();
        }

        /// <summary>
        /// Segment drags always route from the source toward the sink, whichever thumb is moved.
        /// </summary>
        private void reshapeDragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            HitDesignerItem = null;
            HitConnector = null;
            pathGeometry = null;
            this.Cursor = Cursors.Cross;
            connection.connVMod.StrokeDashArrayDbC = new DoubleCollection(new double[] { 1, 2 });
            dragConnector = connection.connVMod.SinkCt;
            fixConnector = connection.connVMod.SourceCt;
        }

        /// <summary>
        /// Moves one segment thumb. The thumb's Tag says which axis is frozen: "NS" thumbs keep
        /// their X and follow the mouse vertically, the others keep their Y. Detours is edited so
        /// the points beside the thumb gain corners at the new position, then HitTesting and
        /// UpdatePathGeometryReshape build the preview, and branch points on the connection are
        /// re-anchored.
        /// </summary>
        private void reshapeDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Raw mouse position in canvas coordinates; it is snapped only later inside
            // UpdatePathGeometryReshape.
            Point position = Mouse.GetPosition(designerCanvas);

            detour = position;
            Thumb thisThumb = sender as Thumb;
            // Every segment thumb was registered in ThumbToDetour when created, so the lookup
            // finds a key; its detour point is then searched for by value.
            int Thispoint = connection.connVMod.Detours.IndexOf(ThumbToDetour[thisThumb]);


            if (Thispoint < connection.connVMod.Detours.Count)
            {
                // "NS" thumbs sit on horizontal segments, so the segment moves up or down.
                if (thisThumb.Tag.ToString() == "NS")
                {

                    position.X = connection.connVMod.Detours[Thispoint].X;

                    // Next side: there is a point after the thumb's.
                    if (connection.connVMod.Detours.Count > Thispoint + 1)
                    {
                        // If the next point already lies at the new height it is rewritten with
                        // the same coordinates; otherwise a corner at the next point's X and the
                        // new Y is inserted after the thumb.
                        if (connection.connVMod.Detours[Thispoint + 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[Thispoint + 1] = new Point(connection.connVMod.Detours[Thispoint + 1].X, position.Y);
                        }
                        else
                        {
                            // Example: Detours [(50,0),(100,0),(100,25),(100,50)], thumb at index
                            // 0 dragged to Y 20. (100,20) is inserted at index 1, giving
                            // [(50,0),(100,20),(100,0),(100,25),(100,50)]; the checks below then
                            // remove (100,0) because entries 1 to 3 all have X 100.
                            connection.connVMod.Detours.Insert(Thispoint + 1, new Point(connection.connVMod.Detours[Thispoint + 1].X, position.Y));

                            // Runs only when entries exist two and three places after the thumb.
                            // The old next point, now two places on, is removed when it lies left
                            // of the entry after it, whenever the thumb is past index 2, or when
                            // it shares X with both neighbours.
                            if ((connection.connVMod.Detours.Count > Thispoint + 2) && (connection.connVMod.Detours.Count > Thispoint + 3))
                            {
                                if (connection.connVMod.Detours[Thispoint + 2].X < connection.connVMod.Detours[Thispoint + 3].X)
                                {
                                    connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                }
                                else if (Thispoint > 2)
                                {
                                    connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                }
                                else if (connection.connVMod.Detours[Thispoint + 1].X == connection.connVMod.Detours[Thispoint + 2].X)
                                {
                                    if (connection.connVMod.Detours[Thispoint + 2].X == connection.connVMod.Detours[Thispoint + 3].X)
                                    {
                                        connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No point after the thumb: the corner uses the sink connector's X at the
                        // new height.
                        connection.connVMod.Detours.Insert(Thispoint + 1, new Point(connection.connVMod.SinkCt.conVMod.PositionPt.X, position.Y));
                    }

                    // Previous side, for a thumb past the first entry.
                    if (Thispoint >= 1)
                    {
                        if (connection.connVMod.Detours[Thispoint - 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[Thispoint - 1] = new Point(connection.connVMod.Detours[Thispoint - 1].X, position.Y);
                        }
                        else
                        {
                            // The previous entry is replaced by a corner at its X and the new
                            // height: inserting at the thumb's index and then removing the entry
                            // before it leaves the thumb's own point at the same index.
                            connection.connVMod.Detours.Insert(Thispoint, new Point(connection.connVMod.Detours[Thispoint - 1].X, position.Y));
                            if (Thispoint > 0) { connection.connVMod.Detours.RemoveAt(Thispoint - 1); }
                        }
                    }
                    else
                    {
                        // Thumb on the first entry: a corner at the source connector's X and the
                        // new height goes before it. Continuing the example with the source at
                        // (0,0), Detours becomes [(0,20),(50,0),(100,20),(100,25),(100,50)], and
                        // UpdatePathGeometryReshape then replaces (50,0) with the snapped
                        // position.
                        connection.connVMod.Detours.Insert(Thispoint, new Point(connection.connVMod.SourceCt.conVMod.PositionPt.X, position.Y));
                    }

                }
                else
                {
                    // Other thumbs sit on vertical segments and keep their Y while X follows the
                    // mouse.
                    position.Y = connection.connVMod.Detours[Thispoint].Y;

                    // Next side: a corner at the new X and the next point's Y is inserted after
                    // the thumb, unless the next point already has that X, in which case it is
                    // rewritten unchanged.
                    if (connection.connVMod.Detours.Count > Thispoint + 1)
                    {
                        if (connection.connVMod.Detours[Thispoint + 1].X == position.X)
                        {
                            connection.connVMod.Detours[Thispoint + 1] = new Point(position.X, connection.connVMod.Detours[Thispoint + 1].Y);
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(Thispoint + 1, new Point(position.X, connection.connVMod.Detours[Thispoint + 1].Y));

                            // With entries two and three places on, the old next point is removed
                            // when its Y exceeds the following entry's Y, whenever the thumb is
                            // past index 2, or when it shares Y with both neighbours.
                            if ((connection.connVMod.Detours.Count > Thispoint + 2) && (connection.connVMod.Detours.Count > Thispoint + 3))
                            {
                                if (connection.connVMod.Detours[Thispoint + 2].Y > connection.connVMod.Detours[Thispoint + 3].Y)
                                {
                                    connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                }
                                else if (Thispoint > 2)
                                {
                                    connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                }
                                else if (connection.connVMod.Detours[Thispoint + 1].Y == connection.connVMod.Detours[Thispoint + 2].Y)
                                {
                                    if (connection.connVMod.Detours[Thispoint + 2].Y == connection.connVMod.Detours[Thispoint + 3].Y)
                                    {
                                        connection.connVMod.Detours.RemoveAt(Thispoint + 2);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No following point: the corner takes the sink connector's Y.
                        connection.connVMod.Detours.Insert(Thispoint + 1, new Point(position.X, connection.connVMod.SinkCt.conVMod.PositionPt.Y));
                    }

                    // Previous side: when the check below fails, a corner at the new X and the
                    // previous entry's Y replaces that entry with the same insert-then-remove step
                    // as the other branch.
                    if (Thispoint >= 1)
                    {
                        if (connection.connVMod.Detours[Thispoint - 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[Thispoint - 1] = new Point(position.X, connection.connVMod.Detours[Thispoint - 1].Y);
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(Thispoint, new Point(position.X, connection.connVMod.Detours[Thispoint - 1].Y));
                            if (Thispoint > 0) { connection.connVMod.Detours.RemoveAt(Thispoint - 1); }
                        }
                    }
                    else
                    {
                        // First entry: the corner takes the source connector's Y.
                        connection.connVMod.Detours.Insert(Thispoint, new Point(position.X, connection.connVMod.SourceCt.conVMod.PositionPt.Y));
                    }
                }
            }



            // Updates the hit flags at the frozen-axis position; the reshape route uses
            // HitConnector's orientation when one is found.
            HitTesting(position);
            // Must follow the Detours edits: it finds the thumb's point in the edited list and
            // replaces it with the snapped position, keeping ThumbToDetour in step for the next
            // move.
            pathGeometry = UpdatePathGeometryReshape(position, sender as Thumb);
            this.InvalidateVisual();

            // With more than one branch point on this connection, each is re-anchored: the point
            // at its old fraction along PathGeometryPG is found, its fraction is recomputed as
            // findLengthUpToPoint over PathGeomLengthDbl, and anchor and geometry are refreshed.
            // With one branch point or none this is skipped.
            if (connection.connVMod.NumOfBranchCon > 1)
            {
                foreach (Connector conn in connection.connVMod.branchConns)
                {
                    Point p1, p2;
                    // GetPointAtFractionLength yields the point and tangent at that fraction; only
                    // the point is used.
                    connection.connVMod.PathGeometryPG.GetPointAtFractionLength(conn.conVMod.ConnectorLocationFractionDB, out p1, out p2);
                    conn.conVMod.ConnectorLocationFractionDB = connection.connVMod.findLengthUpToPoint(p1) / connection.connVMod.PathGeomLengthDbl;
                    connection.connVMod.forceAnchorUpdate(conn);
                    connection.connVMod.forceGeometryUpdate();
                }
                // The decorator template is re-applied once after all branch points moved; the
                // connection's visual parent must be a DesignerCanvas.
                DesignerCanvas currentDesignerCanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;
                currentDesignerCanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
            }
        }

        /// <summary>
        /// Draws only the preview route, with drawingPen and no fill; the thumbs render as children
        /// of adornerCanvas.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawGeometry(null, drawingPen, pathGeometry);
        }

        /// <summary>
        /// Gives the thumb canvas the adorned canvas's full actual size at the origin, so
        /// Canvas.SetLeft and SetTop values taken from connection coordinates land on the same
        /// spot; the size from layout is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {

            this.adornerCanvas.Arrange(new Rect(0, 0, designerCanvas.ActualWidth, designerCanvas.ActualHeight));
            return finalSize;
        }

        /// <summary>
        /// Detaches drag handlers from the two end thumbs and every segment thumb in the current
        /// list.
        /// </summary>
        void ConnectionAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            this.sourceDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            this.sourceDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
            this.sourceDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);
            this.sinkDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            this.sinkDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
            this.sinkDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);

            foreach (Thumb t in repositionDragThumbs)
            {
                t.DragDelta -= new DragDeltaEventHandler(reshapeDragThumb_DragDelta);
                t.DragStarted -= new DragStartedEventHandler(reshapeDragThumb_DragStarted);
                t.DragCompleted -= new DragCompletedEventHandler(reshapeDragThumb_DragCompleted);
            }
        }

        /// <summary>
        /// Rebuilds all thumbs from the connection's current state: old segment and end thumbs
        /// leave adornerCanvas, then a source thumb, segment thumbs at the midpoints of horizontal
        /// or vertical segments of PathGeometryPG, and a sink thumb are created. Detours is rebuilt
        /// on the way: for each segment its midpoint when a thumb is made, then the segment's end
        /// vertex. ThumbToDetour is rebuilt to match.
        /// </summary>
        void InitializeDragThumbs()
        {
            // find the styles for the thumbs
            Style connectionAdornerThumbStyle = connection.FindResource("ConnectionAdornerThumbStyle") as Style;
            // FindResource throws when a key cannot be found from the connection, so these keys
            // must be available; the null checks only cover a resource that is not a Style.
            Style reshapeAdornerThumbStyleNS = connection.FindResource("ReshapeAdornerThumbStyleNS") as Style;
            Style reshapeAdornerThumbStyleWE = connection.FindResource("ReshapeAdornerThumbStyleWE") as Style;
            Style reshapeAdornerThumbStyle = connection.FindResource("ReshapeAdornerThumbStyle") as Style;

            // remove old repositionDragThumbs
            if (repositionDragThumbs != null && repositionDragThumbs.Count > 0)
            {
                // Old segment thumbs are removed from the canvas; the list itself is replaced
                // further down.
                foreach (Thumb t in repositionDragThumbs)
                {
                    adornerCanvas.Children.Remove(t);
                }
            }

            // Null on the first call from the constructor; later calls detach and remove the
            // previous end thumbs before new ones are made.
            if (sourceDragThumb != null)
            {
                sourceDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
                sourceDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
                sourceDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);
                adornerCanvas.Children.Remove(sourceDragThumb);
            }
            if (sinkDragThumb != null)
            {
                sinkDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
                sinkDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
                sinkDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);
                adornerCanvas.Children.Remove(sinkDragThumb);
            }

            // sourceDragThumb
            sourceDragThumb = new Thumb();
            // Source thumb sits on the source anchor point.
            Canvas.SetLeft(sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.X);
            Canvas.SetTop(sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.Y);
            this.adornerCanvas.Children.Add(sourceDragThumb);
            if (connectionAdornerThumbStyle != null)
            {
                sourceDragThumb.Style = connectionAdornerThumbStyle;
            }
            sourceDragThumb.DragDelta += new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            sourceDragThumb.DragStarted += new DragStartedEventHandler(thumbDragThumb_DragStarted);
            sourceDragThumb.DragCompleted += new DragCompletedEventHandler(thumbDragThumb_DragCompleted);

            // repositionDragThumb
            repositionDragThumbs = new List<Thumb>();
            // Fresh list and map on each rebuild, so no thumb from an earlier path stays
            // registered.
            ThumbToDetour = new Dictionary<Thumb, Point>();

            // Without a path geometry no segment thumbs are created and Detours keeps whatever it
            // held.
            if (connection.connVMod.PathGeometryPG != null)
            {
                // Expects the path's first figure to hold a PolyLineSegment as its first segment;
                // the figure's StartPoint plus that segment's points form the vertex list.
                PolyLineSegment polyline = connection.connVMod.PathGeometryPG.Figures[0].Segments[0] as PolyLineSegment;
                Point begin = connection.connVMod.PathGeometryPG.Figures[0].StartPoint;
                List<Point> allPoints = new List<Point>();
                allPoints.Add(begin);
                
                // Any point already in the list is skipped, not just an immediate repeat, so each
                // vertex appears once.
                foreach (Point p in polyline.Points)
                {
                    if (!allPoints.Contains(p))
                    {
                        allPoints.Add(p);
                    }
                }
                // Detours is cleared and refilled from the path below, discarding whatever the
                // drag handlers left there.
                connection.connVMod.Detours = new List<Point>();
                // One pass per segment between consecutive vertices.
                for (int i = 0; i < allPoints.Count - 1; ++i)
                {
                    Point p1 = allPoints[i];
                    Point p2 = allPoints[i + 1];

                    Point position = new Point();
                    Thumb pathPoint = new Thumb();
                    //when reshaping a connection we need to add points
                    //Point with X < Next point X and =YG
                    if (((p1.X < p2.X) && (p1.Y == p2.Y)))
                    {
                        // Horizontal segment, left to right: thumb at the midpoint. Example:
                        // (40,10) to (100,10) gives (70,10). It gets the NS style and tag, so it
                        // moves vertically.
                        double newx = ((p2.X - p1.X) / 2) + p1.X;
                        double newy = p1.Y;
                        position = new Point(newx, newy);

                        if (reshapeAdornerThumbStyleNS != null)
                        {
                            pathPoint.Style = reshapeAdornerThumbStyleNS;
                            pathPoint.Tag = "NS";
                        }
                    }
                    //Point with X > Next point X and =YG
                    else if (((p1.X > p2.X) && (p1.Y == p2.Y)))
                    {
                        // Horizontal, right to left: (100,10) to (40,10) gives 100 - 30 = 70, the
                        // same midpoint.
                        double newx = p1.X - ((p1.X - p2.X) / 2);
                        double newy = p1.Y;
                        position = new Point(newx, newy);

                        if (reshapeAdornerThumbStyleNS != null)
                        {
                            pathPoint.Style = reshapeAdornerThumbStyleNS;
                            pathPoint.Tag = "NS";
                        }
                    }
                    //Point with Y < Next point Y and X = X
                    else if ((p1.Y < p2.Y) && (p1.X == p2.X))
                    {
                        // Vertical segments get the WE style and tag at their midpoint, so they
                        // move sideways.
                        double newx = p1.X;
                        double newy = ((p2.Y - p1.Y) / 2) + p1.Y;
                        position = new Point(newx, newy);

                        if (reshapeAdornerThumbStyleWE != null)
                        {
                            pathPoint.Style = reshapeAdornerThumbStyleWE;
                            pathPoint.Tag = "WE";
                        }
                    }
                    //Point with Y > Next point Y and X = X
                    else if ((p1.Y > p2.Y) && (p1.X == p2.X))
                    {
                        double newx = p1.X;
                        double newy = p1.Y - ((p1.Y - p2.Y) / 2);
                        position = new Point(newx, newy);

                        if (reshapeAdornerThumbStyleWE != null)
                        {
                            pathPoint.Style = reshapeAdornerThumbStyleWE;
                            pathPoint.Tag = "WE";
                        }
                    }

                    // The thumb is kept when its Style equals either reshape style; a segment that
                    // is neither horizontal nor vertical gets no style assigned.
                    if ((pathPoint.Style == reshapeAdornerThumbStyleNS) || (pathPoint.Style == reshapeAdornerThumbStyleWE))
                    {
                        Canvas.SetLeft(pathPoint, position.X);
                        Canvas.SetTop(pathPoint, position.Y);
                        this.adornerCanvas.Children.Add(pathPoint);
                        pathPoint.DragDelta += new DragDeltaEventHandler(reshapeDragThumb_DragDelta);
                        pathPoint.DragStarted += new DragStartedEventHandler(reshapeDragThumb_DragStarted);
                        pathPoint.DragCompleted += new DragCompletedEventHandler(reshapeDragThumb_DragCompleted);

                        this.repositionDragThumbs.Add(pathPoint);
                        // Registers the midpoint as the thumb's detour; a repeated midpoint is
                        // added to Detours only once, but each thumb gets its own entry in the
                        // map.
                        ThumbToDetour.Add(pathPoint, position);
                        if (!connection.connVMod.Detours.Contains(position))
                        {
                            connection.connVMod.Detours.Add(position);
                        }
                    }

                    // After the midpoint, the segment's end vertex is appended. For a segment that
                    // got no thumb, position stays (0,0), so the end vertex is appended unless the
                    // start vertex is the origin. Example: path (0,0),(100,0),(100,50) yields
                    // Detours [(50,0),(100,0),(100,25),(100,50)].
                    if (p1.X != position.X || p1.Y != position.Y)
                    {
                        if (!connection.connVMod.Detours.Contains(p2))
                        {
                            connection.connVMod.Detours.Add(p2);
                        }
                    }
                    
                }
            }

            // sinkDragThumb
            sinkDragThumb = new Thumb();
            // Sink thumb goes on last, at the sink anchor point.
            Canvas.SetLeft(sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.X);
            Canvas.SetTop(sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.Y);
            this.adornerCanvas.Children.Add(sinkDragThumb);
            if (connectionAdornerThumbStyle != null)
            {
                sinkDragThumb.Style = connectionAdornerThumbStyle;
            }
            sinkDragThumb.DragDelta += new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            sinkDragThumb.DragStarted += new DragStartedEventHandler(thumbDragThumb_DragStarted);
            sinkDragThumb.DragCompleted += new DragCompletedEventHandler(thumbDragThumb_DragCompleted);
        }

        /// <summary>
        /// Preview route for an end drag: PathFinder.GetConnectionLine from the fixed connector's
        /// info to the snapped mouse point. The target orientation is the hit connector's when
        /// there is one, else the dragged connector's own. The first returned point becomes the
        /// figure's StartPoint and the rest one PolyLineSegment; an empty result gives an empty
        /// geometry.
        /// </summary>
        PathGeometry UpdatePathGeometry(Point position)
        {
            PathGeometry pathGeometry = new PathGeometry();
            ConnectorOrientation TargetOrientation;
            if (HitConnector != null)
            {
                TargetOrientation = HitConnector.conVMod.Orientation;
            }
            else
            {
                TargetOrientation = dragConnector.conVMod.Orientation;
            }

            List<Point> linePoints = PathFinder.GetConnectionLine(fixConnector.conVMod.GetInfo(connection.connVMod.SourceArrowSymbolAS), position, TargetOrientation);



            if (linePoints.Count > 0)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = linePoints[0];
                // Removes the first point equal to linePoints[0], which is that element itself,
                // leaving only the segment points.
                linePoints.Remove(linePoints[0]);
                figure.Segments.Add(new PolyLineSegment(linePoints, true));
                pathGeometry.Figures.Add(figure);
            }
            return pathGeometry;
        }

        /// <summary>
        /// Preview route for a segment drag: from the fixed to the dragged connector through a copy
        /// of Detours in which the moved thumb's point is replaced by the snapped position. The
        /// replacement is also written back into the connection's Detours and ThumbToDetour. The
        /// resulting vertices are snapped and, when detours exist, passed through cleanupPaths.
        /// </summary>
        PathGeometry UpdatePathGeometryReshape(Point position, Thumb thisT)
        {
            PathGeometry pathGeometry = new PathGeometry();
            ConnectorOrientation TargetOrientation;
            // Orientation for the route's far end: the hit connector's, else the dragged
            // connector's.
            if (HitConnector != null)
            {
                TargetOrientation = HitConnector.conVMod.Orientation;
            }
            else
            {
                if (dragConnector.conVMod != null)
                {
                    TargetOrientation = dragConnector.conVMod.Orientation;
                }
                else
                {
                    double dx = fixConnector.conVMod.PositionPt.X - dragConnector.conVMod.PositionPt.X;
                    double dy = fixConnector.conVMod.PositionPt.Y - dragConnector.conVMod.PositionPt.Y;
                    if (dx > 0 && Math.Abs(dy) < Math.Abs(dx))
                    {
                        TargetOrientation = ConnectorOrientation.Left;
                    }
                    else if (dx < 0 && Math.Abs(dy) < Math.Abs(dx))
                    {
                        TargetOrientation = ConnectorOrientation.Right;
                    }
                    else if (dy > 0 && Math.Abs(dx) < Math.Abs(dy))
                    {
                        TargetOrientation = ConnectorOrientation.Top;
                    }
                    else if (dy < 0 && Math.Abs(dx) < Math.Abs(dy))
                    {
                        TargetOrientation = ConnectorOrientation.Bottom;
                    }
                    else
                    {
                        TargetOrientation = ConnectorOrientation.None;
                    }
                }
            }
            // Working copy, so a point appended only for routing does not grow the stored Detours.
            List<Point> detoursCopy = new List<Point>();
            foreach (Point p in connection.connVMod.Detours)
            {
                detoursCopy.Add(p);
            }
            // Snapped here so the stored detour, the map value and the route vertex agree. The
            // snap result always sits 2 past a grid line, so snapping it again returns the same
            // point.
            position = SnapToGrid(position);

            if (detoursCopy.Count > 0)
            {
                // Both lists hold the same points, so IndexOf gives the same index in each; the
                // map is then rewritten so the next DragDelta can find the thumb's point again.
                if (detoursCopy.Contains(ThumbToDetour[thisT]))
                {
                    detoursCopy[detoursCopy.IndexOf(ThumbToDetour[thisT])] = position;
                    connection.connVMod.Detours[connection.connVMod.Detours.IndexOf(ThumbToDetour[thisT])] = position;
                    ThumbToDetour[thisT] = position;
                }
                // If the thumb's point was not found, the snapped position is appended to the copy
                // only, as an extra detour at the end.
                if (!detoursCopy.Contains(position))
                {
                    detoursCopy.Add(position);
                }
            }
            else if (!detoursCopy.Contains(position))
            {
                detoursCopy.Add(position);
            }

            // The route runs from the fixed connector through each detour in order to the dragged
            // connector, whose info uses SinkArrowSymbolAS.
            List<Point> linePoints = PathFinder.GetConnectionLineWithDetours(fixConnector.conVMod.GetInfo(connection.connVMod.SourceArrowSymbolAS), detoursCopy, dragConnector.conVMod.GetInfo(connection.connVMod.SinkArrowSymbolAS), TargetOrientation);

            if (linePoints.Count > 0)
            {
                // Every route vertex is snapped, so segments stay on the grid lines shifted by 2.
                for(int q = 0; q < linePoints.Count; q++) {
                    linePoints[q] = SnapToGrid(linePoints[q]);
                }

                PathFigure figure = new PathFigure();
                figure.StartPoint = linePoints[0];
                linePoints.Remove(linePoints[0]);
                figure.Segments.Add(new PolyLineSegment(linePoints, true));
                pathGeometry.Figures.Add(figure);
            }

            // cleanupPaths runs only when there were detours; reshapeDragThumb_DragCompleted
            // applies it once more on commit.
            if (detoursCopy.Count > 0)
            {
                pathGeometry = connection.connVMod.cleanupPaths(pathGeometry);
            }
            return pathGeometry;
        }

        /// <summary>
        /// Rounds each coordinate to the nearest line of the canvas's snap grid, then adds 2. A
        /// remainder up to half the grid rounds down, above it rounds up. Example with a grid of
        /// 10: X 23 has remainder 3, goes to 20 and returns 22; X 27 has remainder 7, goes to 30
        /// and returns 32.
        /// </summary>
        Point SnapToGrid(Point element)
        {
            Size gridSize = designerCanvas.GetSnapGridSize();
            double snapGridConstant = 2.0;
            // Grid width and height are rounded to whole numbers and must not be zero.
            int GridWidth = Convert.ToInt32(gridSize.Width);
            int GridHeight = Convert.ToInt32(gridSize.Height);
            // The C# remainder keeps the sign of the coordinate, so a negative one always takes
            // the round-down branch and moves toward zero: -7 becomes 0 and then 2, -13 becomes
            // -10 and then -8.
            double tempx = element.X % GridWidth;
            double tempy = element.Y % GridHeight;

            if (tempx <= (GridWidth / 2.0))
            {
                tempx = tempx * -1;
            }
            else
            {
                tempx = GridWidth - tempx;
            }

            if (tempy <= (GridHeight / 2.0))
            {
                tempy = tempy * -1;
            }
            else
            {
                tempy = GridHeight - tempy;
            }
            tempx = tempx + element.X;
            tempy = tempy + element.Y;

            // The constant 2 is added after rounding, on both axes.
            element.X = tempx + snapGridConstant;
            element.Y = tempy + snapGridConstant;
            return element;
        }

        /// <summary>
        /// Walks up the visual tree from the element under hitPoint. A Connector met on the way
        /// becomes HitConnector; the first DesignerItem met becomes HitDesignerItem and ends the
        /// search, with HitConnector cleared if no connector was met below it. Reaching the fixed
        /// connector's own item, a DesignerCanvas or the top of the tree clears both.
        /// </summary>
        void HitTesting(Point hitPoint)
        {
            bool hitConnectorFlag = false;
            // InputHitTest returns the topmost hit-testable element at the point in the canvas's
            // coordinates, or null, which skips the loop and clears both hits.
            DependencyObject hitObject = designerCanvas.InputHitTest(hitPoint) as DependencyObject;
            // Stops at the fixed end's item so the connection cannot be dropped on the item it
            // starts from, and at an object whose exact type is DesignerCanvas; a subclass would
            // not stop the walk.
            while (hitObject != null &&
                   (fixConnector == null || hitObject != fixConnector.conVMod.ParentDesignerItemDI) &&
                   hitObject.GetType() != typeof(DesignerCanvas))
            {
                // A connector is usually met before its item on the way up, so the flag records
                // that the item was reached through one of its connectors.
                if (hitObject is Connector)
                {
                    HitConnector = hitObject as Connector;
                    hitConnectorFlag = true;
                }
                if (hitObject is DesignerItem)
                {
                    HitDesignerItem = hitObject as DesignerItem;
                    // The pointer is over an item's body rather than a connector, so no
                    // reattachment target is reported.
                    if (!hitConnectorFlag)
                        HitConnector = null;
                    return;
                }
                hitObject = VisualTreeHelper.GetParent(hitObject);
            }

            // No item found: both hits are cleared, which also resets their IsDragConnectionOver
            // flags.
            HitConnector = null;
            HitDesignerItem = null;
        }

        
    }
}
