/*
 * Draws a temporary connection line from a source connector to the mouse while the left button is
 * held. On release it turns that drag into a real Connection on the designer canvas. OnMouseMove
 * runs HitTesting, which stores the item, connector and connection under the pointer in the hit
 * fields. GetPathGeometry reads those fields to route the preview line, and OnMouseUp reads
 * HitConnector to decide whether anything is built. When a target connector was hit, OnMouseUp
 * picks a dialog or linking step from the source item type and the sink item type. It then either
 * commits the connection to the canvas or unloads it, and finally removes this adorner from the
 * canvas's adorner layer.
 */
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VelvaVio.ViewModel.Adorners
{
    /// <summary>
    /// This Adorner shows the drawn connection when drawing a connection is in progress.
    /// </summary>
    public class ConnectorAdorner : Adorner
    {
        /// <summary>
        /// Preview line, rebuilt by GetPathGeometry on every move while the left button is down and
        /// drawn by OnRender. It stays unassigned until the first such move.
        /// </summary>
        PathGeometry pathGeometry;
        /// <summary>
        /// The canvas this adorner covers. It is also the root for hit testing, the lookup point
        /// for connectors of an item, and the container the finished connection is added to.
        /// </summary>
        DesignerCanvas designerCanvas;
        /// <summary>
        /// Connector the drag started from, fixed for the adorner's lifetime. OnMouseUp may route
        /// the new connection from a different connector (a junction or branch connector), but it
        /// keeps this field as it is.
        /// </summary>
        Connector sourceConnector;
        /// <summary>
        /// Pen for the preview line, created once in the constructor and reused on each render.
        /// </summary>
        Pen drawingPen;
        /// <summary>
        /// Backing fields for the three Hit properties below. HitTesting refreshes them on each
        /// mouse move, and GetPathGeometry and OnMouseUp read them.
        /// </summary>
        DesignerItem hitDesignerItem;
        Connection hitConnection;
        Connector hitConnector;

        /// <summary>
        /// Item currently under the pointer. The setter acts only when the value changes: it clears
        /// IsDragConnectionOver on the previous item and sets it on the new one, so at most one
        /// item carries the flag at a time.
        /// </summary>
        DesignerItem HitDesignerItem
        {
            get
            {
                return this.hitDesignerItem;
            }
            set
            {
                // The equality guard keeps the flag from being toggled off and on again when the
                // pointer stays over the same item across moves.
                if (this.hitDesignerItem != value)
                {
                    if (this.hitDesignerItem != null)
                    {
                        this.hitDesignerItem.IsDragConnectionOver = false;
                    }

                    this.hitDesignerItem = value;
                    if (this.hitDesignerItem != null)
                    {                        
                        this.hitDesignerItem.IsDragConnectionOver = true;
                    }

                }
            }
        }

        /// <summary>
        /// Connection under the pointer during the drag. Unlike the other two hit properties, it
        /// sets no visual flag. HitTesting assigns it only when it meets a Connection and never
        /// resets it to null, so once set it keeps its last value for the rest of the drag.
        /// </summary>
        Connection HitConnection
        {
            get
            {
                return this.hitConnection;
            }
            set
            {
                if (this.hitConnection != value)
                {
                    this.hitConnection = value;                    
                }
            }
        }

        /// <summary>
        /// Connector under the pointer. This setter has no equality check: assigning the same
        /// connector clears and then sets its IsDragConnectionOver flag again. Assigning null
        /// clears the flag on the previous connector and leaves none flagged.
        /// </summary>
        Connector HitConnector
        {
            get
            {
                return this.hitConnector;
            }
            set
            {
                if (this.hitConnector != null)
                {
                    this.hitConnector.IsDragConnectionOver = false;
                }

                this.hitConnector = value;
                if (this.hitConnector != null)
                {
                    this.hitConnector.IsDragConnectionOver = true;
                }
            }
        }

        bool firstTouch = true;

        /// <summary>
        /// Adorns the canvas itself, so the adorner spans the canvas area. It takes the connector
        /// where the drag began.
        /// </summary>
        public ConnectorAdorner(DesignerCanvas designer, Connector sourceConnector)
            : base(designer)
        {
            this.designerCanvas = designer;
            this.sourceConnector = sourceConnector;
            // Thin 1-unit line with round joins, so corners of the routed polyline look smooth.
            drawingPen = new Pen(System.Windows.Media.Brushes.LightSlateGray, 1);
            drawingPen.LineJoin = PenLineJoin.Round;
            // The cross cursor shows while the pointer is over this adorner, which covers the
            // canvas during the drag.
            this.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Finishes the drag. A connection is attempted only when HitTesting left a connector under
        /// the pointer; dropping on empty canvas or on an item body skips straight to the cleanup
        /// at the end. The attempt goes through a nested switch: first on where the source sits (on
        /// a connection line or on an item, and then the item type), then on the sink item's type.
        /// Every branch either leaves cancel false or sets it to true. The single cancel flag then
        /// decides between commit and rollback.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if(HitConnector != null)
            {
                // Clears the sink connector's highlight before any modal dialog opens, so it does
                // not stay highlighted while the dialog is shown.
                HitConnector.IsDragConnectionOver = false;
                bool cancel = false;
                // Local copies of the endpoints. sourceC may be swapped below for a newly inserted
                // junction's connector, while sourceConnector keeps the original drag start.
                Connector sourceC = this.sourceConnector;
                Connector sinkC = HitConnector;
                // The connection object exists from here on even if the user later cancels. That
                // is why the rollback path calls unloadConnection and removes it from the canvas
                // and model lists.
                Connection newConnection = new Connection(sourceC, sinkC);
                // Default arrowhead at the sink end. Every branch whose sink is an AdjoinerDot
                // resets it to None.
                newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.Arrow;
                // Filled only through the out parameter of MultiTagPage. It holds extra
                // connections that are added to the canvas after a successful commit and ignored
                // on cancel.
                List<Connection> needsAddedToCanvas = new List<Connection>();
                 // Any exception thrown by the lookups, walks or dialogs below is caught and
                 // turned into cancel = true, so a failure rolls back like a user cancel instead
                 // of leaving a half-built connection.
                 try
                {
                    // A source connector without a parent item is a point on an existing
                    // connection line. A junction item is inserted at that point on the connection
                    // the point belongs to, and the new connection is re-sourced onto the
                    // junction.
                    if (sourceC.conVMod.ParentDesignerItemDI == null)
                    {
                        // insertJunctionAtPoint's result is cast with as, so a return value that
                        // is not a DesignerItem leaves di null going into GetConnectors. Any
                        // exception from that falls into the catch and cancels.
                        DesignerItem di = designerCanvas.canVMod.insertJunctionAtPoint(sourceConnector.conVMod.branchConnectionSource, sourceC.conVMod.PositionPt, designerCanvas) as DesignerItem;
                        List<Connector> srcConnectors = new List<Connector>();
                        designerCanvas.GetConnectors(di, srcConnectors);
                        // Picks the junction connector that faces the same way as the original
                        // source connector. If several match, the last one in the list wins. If
                        // none match, the connection keeps its original source.
                        foreach (Connector c in srcConnectors)
                        {
                            if (c.OrientationCO == newConnection.connVMod.SourceCt.OrientationCO)
                            {
                                newConnection.connVMod.SourceCt = c;
                                sourceC = c;
                                newConnection.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                            }
                        }
                        // Walks upstream to the item that actually produces the signal. It follows
                        // branchConnectionSource as long as the current connection starts from a
                        // connector with no parent item. For example, if the drop source branches
                        // off C2, C2 branches off C1, and C1 starts at block X, the loop stops at
                        // C1 and SourceDI becomes X. A chain that never reaches an item ends in a
                        // null dereference, which the catch turns into a cancel.
                        Connection SourceConnection = sourceC.conVMod.branchConnectionSource;
                        while (SourceConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                        {
                            SourceConnection = SourceConnection.connVMod.SourceCt.conVMod.branchConnectionSource;
                        }
                        DesignerItem SourceDI = SourceConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                        // Sink types not listed in this switch have no default case, so they leave
                        // cancel false and the connection is committed without any dialog.
                        switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                        {
                            case "Block":
                                {
                                    // Block sink: InScreen edits the new connection, presumably to
                                    // choose the input. On acceptance the connection inherits the
                                    // upstream connection's OutputBi, so the branch carries the
                                    // same output as its origin. Any result other than true,
                                    // including null, cancels.
                                    InScreen screen = new InScreen(sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                    if (screen.ShowDialog() != true)
                                    {
                                        cancel = true;
                                    }
                                    else
                                        newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                }
                                break;
                            case "OffPageConnector":
                                {
                                    // An off-page connector without a name must first be named
                                    // through OffPageScreen. A named one skips the dialog and goes
                                    // straight to the same three follow-up steps as an accepted
                                    // naming.
                                    if (sinkC.conVMod.ParentDesignerItemDI.OffPageName == null)
                                    {
                                        OffPageScreen offscreen = new OffPageScreen(sinkC.conVMod.ParentDesignerItemDI);
                                        if (offscreen.ShowDialog() != true)
                                            cancel = true;
                                        else
                                        {
                                            newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                            // Off-page coloring is refreshed through the helper
                                            // for the active target controller. Only PCC4 and FSC
                                            // have a helper here, so any other controller type
                                            // skips the recolor.
                                            if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                            if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                            // Called with the connector that now feeds the new
                                            // connection, which is the junction connector when one
                                            // was inserted above.
                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                        }
                                    }
                                    else
                                    {
                                        newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                        if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                        if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                        sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                    }
                                }
                                break;
                            case "DataTagFlag":
                                {
                                    // A new data tag page is used when the flag has no tag yet or
                                    // its tag type no longer matches the upstream output's
                                    // DefaultTagType. An existing tag of a mismatched type is
                                    // deleted first. A matching existing tag is instead opened for
                                    // editing through the other constructor.
                                    if (sinkC.conVMod.ParentDesignerItemDI.dt == null || SourceConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                    {
                                        if (sinkC.conVMod.ParentDesignerItemDI.dt != null)
                                            sinkC.conVMod.ParentDesignerItemDI.deleteDataTag();
                                        DataTagPage dtp = new DataTagPage(SourceDI, SourceConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection, "");
                                        if (dtp.ShowDialog() != true)
                                            cancel = true;
                                        else
                                        {
                                            newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                        }
                                    }
                                    else
                                    {
                                        // The edit overload takes the existing tag first, then the
                                        // output and origin item. The false argument matches the
                                        // direction flag used for output-to-tag flows throughout
                                        // this method.
                                        DataTagPage dtp = new DataTagPage(sinkC.conVMod.ParentDesignerItemDI.dt, false, SourceConnection.connVMod.OutputBi, SourceDI, sinkC.conVMod.ParentDesignerItemDI);
                                        if (dtp.ShowDialog() != true)
                                            cancel = true;
                                        else
                                        {
                                            newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                        }
                                    }
                                }
                                break;
                            case "AlarmTagFlag":
                                {
                                    // Alarm tags accept only outputs whose InternalType is "BIT".
                                    // Any other type shows a message and cancels before any tag
                                    // page opens.
                                    if (SourceConnection.connVMod.OutputBi.InternalType != "BIT")
                                    {
                                        MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                        cancel = true;
                                    }
                                    else
                                    {
                                        // Same create-or-edit choice as for data tags, keyed on
                                        // the alarm tag (at) and its defaultTagType. Unlike the
                                        // data-tag path, a mismatched existing alarm tag is not
                                        // deleted before the new page opens.
                                        if (sinkC.conVMod.ParentDesignerItemDI.at == null || SourceConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                        {
                                            AlarmTagPage atp = new AlarmTagPage(SourceDI, SourceConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection);
                                            if (atp.ShowDialog() != true)
                                                cancel = true;
                                            else
                                            {
                                                newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                            }
                                        }
                                        else
                                        {
                                            AlarmTagPage atp = new AlarmTagPage(sinkC.conVMod.ParentDesignerItemDI.at, false, SourceConnection.connVMod.OutputBi, SourceDI, sinkC.conVMod.ParentDesignerItemDI);
                                            if (atp.ShowDialog() != true)
                                                cancel = true;
                                            else
                                            {
                                                newConnection.connVMod.OutputBi = SourceConnection.connVMod.OutputBi;
                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        // The source belongs to an item, so the outer choice is by the source
                        // item's type. Types other than the five handled cases reach the default
                        // case and cancel.
                        switch (sourceC.conVMod.ParentDesignerItemDI.itemType)
                        {
                            // A dot source carries no output of its own. The loop walks upstream,
                            // as in the junction case, to the first connection that starts at a
                            // real item. That connection (tempConnection) and its item (gdi)
                            // supply the output and origin used by every sink case below.
                            case "AdjoinerDot":
                                {
                                    Connection tempConnection = sourceC.conVMod.branchConnectionSource;
                                    while (tempConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                    {
                                        tempConnection = tempConnection.connVMod.SourceCt.conVMod.branchConnectionSource;
                                    }
                                    DesignerItem gdi = tempConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                                    {
                                        // Dot to dot: the sink dot and each of its connectors
                                        // point their branchConnectionSource at the upstream
                                        // origin connection, not at the new connection. Later
                                        // walks from the sink dot therefore reach the origin in
                                        // one step. No arrowhead is drawn between dots.
                                        case "AdjoinerDot":
                                            {
                                                sinkC.conVMod.branchConnectionSource = tempConnection;
                                                newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                                System.Collections.Generic.List<Connector> cons = new System.Collections.Generic.List<Connector>();
                                                designerCanvas.GetConnectors(sinkC.conVMod.ParentDesignerItemDI, cons);
                                                // Every connector of the sink dot is relinked, so a
                                                // drag started later from any side of that dot
                                                // resolves to the same origin.
                                                foreach (Connector c in cons)
                                                {
                                                    c.conVMod.branchConnectionSource = tempConnection;
                                                }
                                            }
                                            break;
                                        case "Block":
                                            {
                                                // Same acceptance rule as the junction path: only a
                                                // true result keeps the connection, and on
                                                // acceptance it inherits the origin's OutputBi.
                                                InScreen screen = new InScreen(sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                                if (screen.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                }
                                                else
                                                    newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                            }
                                            break;
                                        case "OffPageConnector":
                                            {
                                                // Mirrors the junction path's off-page handling,
                                                // with tempConnection standing in for the upstream
                                                // connection.
                                                if (sinkC.conVMod.ParentDesignerItemDI.OffPageName == null)
                                                {
                                                    OffPageScreen offscreen = new OffPageScreen(sinkC.conVMod.ParentDesignerItemDI);
                                                    if (offscreen.ShowDialog() != true)
                                                        cancel = true;
                                                    else
                                                    {
                                                        newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                        if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                                        if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                                        sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                }
                                                else
                                                {
                                                    newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                    if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                                    if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                                    sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                }
                                            }
                                            break;
                                        case "DataTagFlag":
                                            {
                                                // Same create-or-edit choice as the junction path,
                                                // using the dot's upstream origin (gdi and
                                                // tempConnection) as the tag's source.
                                                if (sinkC.conVMod.ParentDesignerItemDI.dt == null || tempConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                                {
                                                    if (sinkC.conVMod.ParentDesignerItemDI.dt != null)
                                                        sinkC.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                    DataTagPage dtp = new DataTagPage(gdi, tempConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection, "");
                                                    if (dtp.ShowDialog() != true)
                                                        cancel = true;
                                                    else
                                                    {
                                                        newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                        sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                }
                                                else
                                                {
                                                    DataTagPage dtp = new DataTagPage(sinkC.conVMod.ParentDesignerItemDI.dt, false, tempConnection.connVMod.OutputBi, gdi, sinkC.conVMod.ParentDesignerItemDI);
                                                    if (dtp.ShowDialog() != true)
                                                        cancel = true;
                                                    else
                                                    {
                                                        newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                        sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                }
                                            }
                                            break;
                                        case "AlarmTagFlag":
                                            {
                                                // The "BIT" check again runs before any alarm tag
                                                // page opens, here against the dot's upstream
                                                // output.
                                                if (tempConnection.connVMod.OutputBi.InternalType != "BIT")
                                                {
                                                    MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                    cancel = true;
                                                }
                                                else
                                                {
                                                    if (sinkC.conVMod.ParentDesignerItemDI.at == null || tempConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                                    {
                                                        AlarmTagPage atp = new AlarmTagPage(gdi, tempConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection);
                                                        if (atp.ShowDialog() != true)
                                                            cancel = true;
                                                        else
                                                        {
                                                            newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        AlarmTagPage atp = new AlarmTagPage(sinkC.conVMod.ParentDesignerItemDI.at, false, tempConnection.connVMod.OutputBi, gdi, sinkC.conVMod.ParentDesignerItemDI);
                                                        if (atp.ShowDialog() != true)
                                                            cancel = true;
                                                        else
                                                        {
                                                            newConnection.connVMod.OutputBi = tempConnection.connVMod.OutputBi;
                                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    // Runs after every sink case of a dot source, including
                                    // cancelled and unmatched ones, so a connection leaving a dot
                                    // always ends with an empty short output name.
                                    newConnection.connVMod.OutputShortNameTxT = "";
                                }
                                break;
                            // A multi tag flag can feed only a dot or a block. Every other sink
                            // type cancels.
                            case "MultiTagFlag":
                                {
                                    switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                                    {
                                        case "AdjoinerDot":
                                            {
                                                // Here the source connector itself is linked to the
                                                // new connection, along with every connector of the
                                                // sink dot. This makes the new connection the branch
                                                // origin that later walks stop at.
                                                sourceC.conVMod.branchConnectionSource = newConnection;
                                                newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                                System.Collections.Generic.List<Connector> cons = new System.Collections.Generic.List<Connector>();
                                                designerCanvas.GetConnectors(sinkC.conVMod.ParentDesignerItemDI, cons);
                                                foreach (Connector c in cons)
                                                {
                                                    c.conVMod.branchConnectionSource = newConnection;
                                                }
                                            }
                                            break;
                                        case "Block":
                                            {
                                                // InScreen runs first and is given the new
                                                // connection. Its InputBi is read afterward and
                                                // passed to MultiTagPage, so the multi tag page
                                                // works with whatever input the new connection holds
                                                // after InScreen closes.
                                                InScreen screen = new InScreen(sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                                if (screen.ShowDialog() == true)
                                                {
                                                    // Both branches build MultiTagPage with identical
                                                    // arguments, including the direction flag true and
                                                    // the out list that collects extra connections to
                                                    // add on commit.
                                                    if (sourceC.conVMod.ParentDesignerItemDI.MultiTag == null)
                                                    {
                                                        if (sourceC.conVMod.ParentDesignerItemDI.MultiTag != null)
                                                        {
                                                            sourceC.conVMod.ParentDesignerItemDI.deleteMultiTag();
                                                        }
                                                        MultiTagPage mp = new MultiTagPage(sourceC.conVMod.ParentDesignerItemDI, newConnection.connVMod.InputBi, sinkC.conVMod.ParentDesignerItemDI, true, newConnection, out needsAddedToCanvas);

                                                        // Only an explicit false cancels here. A null dialog
                                                        // result keeps the connection, unlike the != true
                                                        // checks in the junction and dot paths.
                                                        if (mp.ShowDialog() == false)
                                                        {
                                                            cancel = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        MultiTagPage mp = new MultiTagPage(sourceC.conVMod.ParentDesignerItemDI, newConnection.connVMod.InputBi, sinkC.conVMod.ParentDesignerItemDI, true, newConnection, out needsAddedToCanvas);

                                                        if (mp.ShowDialog() == false)
                                                        {
                                                            cancel = true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        default:
                                            cancel = true;
                                            break;
                                    }
                                }
                                break;
                            // A block source always goes through OutScreen first to settle which
                            // output the connection carries. A block-to-block link uses
                            // InOutScreen instead.
                            case "Block":
                                {
                                    switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                                    {
                                        case "AdjoinerDot":
                                            {
                                                OutScreen screen = new OutScreen(sourceC.conVMod.ParentDesignerItemDI, newConnection);
                                                Nullable<bool> result = false;
                                                // When OutScreen reports AutoAssigned, the dialog is
                                                // not shown and the result counts as accepted.
                                                // Otherwise the user's answer is used, and only true
                                                // continues.
                                                if (screen.AutoAssigned)
                                                    result = true;
                                                else
                                                    result = screen.ShowDialog();
                                                if (result == true)
                                                {
                                                    // A block feeding a dot becomes a branch origin: the
                                                    // source connector and every connector of the dot
                                                    // point at the new connection, so walks from the dot
                                                    // stop here.
                                                    sourceC.conVMod.branchConnectionSource = newConnection;
                                                    newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                                    System.Collections.Generic.List<Connector> cons = new System.Collections.Generic.List<Connector>();
                                                    designerCanvas.GetConnectors(sinkC.conVMod.ParentDesignerItemDI, cons);
                                                    foreach (Connector c in cons)
                                                    {
                                                        c.conVMod.branchConnectionSource = newConnection;
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        case "Block":
                                            {
                                                // InOutScreen decides validity while it is being
                                                // constructed. An invalid pair cancels without
                                                // showing anything, and a valid one cancels only on
                                                // an explicit false result.
                                                InOutScreen ios = new InOutScreen(sourceC.conVMod.ParentDesignerItemDI, sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                                if (ios.valid)
                                                {
                                                    if (ios.ShowDialog() == false)
                                                    {
                                                        cancel = true;
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        case "OffPageConnector":
                                            {
                                                OutScreen screen = new OutScreen(sourceC.conVMod.ParentDesignerItemDI, newConnection);
                                                Nullable<bool> result = false;
                                                if (screen.AutoAssigned)
                                                    result = true;
                                                else
                                                    result = screen.ShowDialog();
                                                if (result == true)
                                                {
                                                    // Only an unnamed off-page connector opens the
                                                    // naming dialog, and cleanIncomingConnections runs
                                                    // only after that dialog is accepted. A connector
                                                    // that already has a name is kept with no further
                                                    // step.
                                                    if (sinkC.conVMod.ParentDesignerItemDI.OffPageName == null)
                                                    {
                                                        OffPageScreen offscreen = new OffPageScreen(sinkC.conVMod.ParentDesignerItemDI);
                                                        if (offscreen.ShowDialog() == false)
                                                            cancel = true;
                                                        else
                                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                                // The off-page recolor runs after every outcome of
                                                // this case, including a cancel.
                                                if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                                if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                            }
                                            break;
                                        case "DataTagFlag":
                                            {
                                                OutScreen screen = new OutScreen(sourceC.conVMod.ParentDesignerItemDI, newConnection);
                                                Nullable<bool> result = false;
                                                if (screen.AutoAssigned)
                                                    result = true;
                                                else
                                                    result = screen.ShowDialog();
                                                if (result == true)
                                                {

                                                    // The output chosen by OutScreen now lives on the
                                                    // new connection. The tag type check and the tag
                                                    // pages use newConnection.OutputBi instead of an
                                                    // upstream connection's.
                                                    if (sinkC.conVMod.ParentDesignerItemDI.dt == null || newConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                                    {
                                                        if (sinkC.conVMod.ParentDesignerItemDI.dt != null)
                                                            sinkC.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                        DataTagPage dtp = new DataTagPage(sourceC.conVMod.ParentDesignerItemDI, newConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection, "");
                                                        if (dtp.ShowDialog() == false)
                                                            cancel = true;
                                                        else
                                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                    else
                                                    {
                                                        DataTagPage dtp = new DataTagPage(sinkC.conVMod.ParentDesignerItemDI.dt, false, newConnection.connVMod.OutputBi, sourceC.conVMod.ParentDesignerItemDI, sinkC.conVMod.ParentDesignerItemDI);
                                                        if (dtp.ShowDialog() == false)
                                                            cancel = true;
                                                        else
                                                            sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        case "AlarmTagFlag":
                                            {
                                                OutScreen screen = new OutScreen(sourceC.conVMod.ParentDesignerItemDI, newConnection);
                                                Nullable<bool> result = false;
                                                if (screen.AutoAssigned)
                                                    result = true;
                                                else
                                                    result = screen.ShowDialog();
                                                if (result == true)
                                                {
                                                    // The "BIT" check runs only after OutScreen has
                                                    // fixed the output, since the output is not known
                                                    // before that.
                                                    if (newConnection.connVMod.OutputBi.InternalType != "BIT")
                                                    {
                                                        MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                        cancel = true;
                                                    }
                                                    else
                                                    {
                                                        if (sinkC.conVMod.ParentDesignerItemDI.at == null || newConnection.connVMod.OutputBi.DefaultTagType != sinkC.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                                        {
                                                            AlarmTagPage atp = new AlarmTagPage(sourceC.conVMod.ParentDesignerItemDI, newConnection.connVMod.OutputBi, sinkC.conVMod.ParentDesignerItemDI, false, newConnection);
                                                            if (atp.ShowDialog() == false)
                                                                cancel = true;
                                                            else
                                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                        else
                                                        {
                                                            AlarmTagPage atp = new AlarmTagPage(sinkC.conVMod.ParentDesignerItemDI.at, false, newConnection.connVMod.OutputBi, sourceC.conVMod.ParentDesignerItemDI, sinkC.conVMod.ParentDesignerItemDI);
                                                            if (atp.ShowDialog() == false)
                                                                cancel = true;
                                                            else
                                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                    }
                                                    
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        default:
                                            cancel = true;
                                            break;
                                    }
                                }
                                break;
                            case "OffPageConnector":
                                {
                                    // Starts at true so an off-page connector that already has a
                                    // name proceeds without a dialog. Only an explicit false from
                                    // the naming dialog cancels; a null result continues.
                                    Nullable<bool> result = true;
                                    if (sourceC.conVMod.ParentDesignerItemDI.OffPageName == null)
                                    {
                                        OffPageScreen offscreen = new OffPageScreen(sourceC.conVMod.ParentDesignerItemDI);
                                        result = offscreen.ShowDialog();
                                    }
                                    if (result == false)
                                    {
                                        cancel = true;
                                    }
                                    else
                                    {
                                        switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                                        {
                                            case "AdjoinerDot":
                                                {
                                                    // An off-page source feeding a dot becomes the
                                                    // branch origin, in the same way as the block and
                                                    // multi tag cases.
                                                    sourceC.conVMod.branchConnectionSource = newConnection;
                                                    newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                                    System.Collections.Generic.List<Connector> cons = new System.Collections.Generic.List<Connector>();
                                                    designerCanvas.GetConnectors(sinkC.conVMod.ParentDesignerItemDI, cons);
                                                    foreach (Connector c in cons)
                                                    {
                                                        c.conVMod.branchConnectionSource = newConnection;
                                                    }
                                                }
                                                break;
                                            case "Block":
                                                {
                                                    InScreen screen = new InScreen(sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                                    if (screen.ShowDialog() == false)
                                                    {
                                                        cancel = true;
                                                    }

                                                }
                                                break;
                                            case "DataTagFlag":
                                                {
                                                    // This path compares the output's InternalType with
                                                    // the tag's valueType rather than DefaultTagType. A
                                                    // null OutputBi on the new connection skips the
                                                    // comparison, so an existing tag is then opened for
                                                    // editing instead of being replaced.
                                                    if (sinkC.conVMod.ParentDesignerItemDI.dt == null || (newConnection.connVMod.OutputBi != null && newConnection.connVMod.OutputBi.InternalType != sinkC.conVMod.ParentDesignerItemDI.dt.valueType))
                                                    {
                                                        if (sinkC.conVMod.ParentDesignerItemDI.dt != null)
                                                            sinkC.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                        // The off-page connector's own source block and
                                                        // output stand in for the origin. Until the off-page
                                                        // connector has a source there is nothing to build a
                                                        // tag from, so a message is shown and the drop is
                                                        // cancelled.
                                                        if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                        {
                                                            DataTagPage dtp = new DataTagPage(sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, sinkC.conVMod.ParentDesignerItemDI, false, newConnection, "");
                                                            if (dtp.ShowDialog() == false)
                                                                cancel = true;
                                                            else
                                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                            cancel = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                        {
                                                            // Edits the existing tag through the two-argument
                                                            // overload, without passing an output or origin
                                                            // item.
                                                            DataTagPage dtp = new DataTagPage(sinkC.conVMod.ParentDesignerItemDI.dt, false);
                                                            if (dtp.ShowDialog() == false)
                                                                cancel = true;
                                                            else
                                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                            cancel = true;
                                                        }
                                                    }
                                                }
                                                break;
                                            case "AlarmTagFlag":
                                                {
                                                    // For a flag without an alarm tag, a missing
                                                    // off-page source is checked before the "BIT" rule.
                                                    // SourceOut is read only once SourceBlock is known
                                                    // to be non-null.
                                                    if (sinkC.conVMod.ParentDesignerItemDI.at == null)
                                                    {
                                                        if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock == null)
                                                        {
                                                            MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                            cancel = true;
                                                        }
                                                        else if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT")
                                                        {
                                                            MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                            cancel = true;
                                                        }
                                                        else
                                                        {
                                                            AlarmTagPage atp = new AlarmTagPage(sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, sinkC.conVMod.ParentDesignerItemDI, false, newConnection);
                                                            if (atp.ShowDialog() == false)
                                                                cancel = true;
                                                            else
                                                                sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // For a flag that already has an alarm tag the order
                                                        // is reversed: the source presence is checked first,
                                                        // then the "BIT" rule, then the existing tag is
                                                        // edited.
                                                        if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                        {
                                                            if (sourceC.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT")
                                                            {
                                                                MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                                cancel = true;
                                                            }
                                                            else
                                                            {
                                                                AlarmTagPage atp = new AlarmTagPage(sinkC.conVMod.ParentDesignerItemDI.at, false);
                                                                if (atp.ShowDialog() == false)
                                                                    cancel = true;
                                                                else
                                                                    sinkC.conVMod.ParentDesignerItemDI.cleanIncomingConnections(sourceC);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                            cancel = true;
                                                        }
                                                    }
                                                }
                                                break;
                                            default:
                                                cancel = true;
                                                break;
                                        }
                                    }
                                    // Off-page colors are refreshed after every outcome of an
                                    // off-page source, including a cancelled naming dialog.
                                    if (designerCanvas.canVMod.TargetController == ControllerType.PCC4) { designerCanvas.canVMod.pcc4NMtoUse.colorOffpages(); }
                                    if (designerCanvas.canVMod.TargetController == ControllerType.FSC) { designerCanvas.canVMod.fscNMtoUse.ColorOffpages(); }
                                }
                                break;
                            // A data tag flag as source can feed a dot or a block. Here the tag
                            // sits on the input side, so its pages get the direction flag true.
                            case "DataTagFlag":
                                {
                                    switch (sinkC.conVMod.ParentDesignerItemDI.itemType)
                                    {
                                        case "AdjoinerDot":
                                            {
                                                sourceC.conVMod.branchConnectionSource = newConnection;
                                                newConnection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                                System.Collections.Generic.List<Connector> cons = new System.Collections.Generic.List<Connector>();
                                                designerCanvas.GetConnectors(sinkC.conVMod.ParentDesignerItemDI, cons);
                                                foreach (Connector c in cons)
                                                {
                                                    c.conVMod.branchConnectionSource = newConnection;
                                                }

                                            }
                                            break;
                                        case "Block":
                                            {
                                                InScreen screen = new InScreen(sinkC.conVMod.ParentDesignerItemDI, newConnection);
                                                if (screen.ShowDialog() == true)
                                                {
                                                    // After InScreen sets up the input, the
                                                    // create-or-edit choice compares the block input's
                                                    // DefaultTagType with the source flag's tag. A
                                                    // mismatched existing tag is deleted before the new
                                                    // page opens.
                                                    if (sourceC.conVMod.ParentDesignerItemDI.dt == null || newConnection.connVMod.InputBi.DefaultTagType != sourceC.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                                    {
                                                        if (sourceC.conVMod.ParentDesignerItemDI.dt != null)
                                                            sourceC.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                        DataTagPage dtp = new DataTagPage(sourceC.conVMod.ParentDesignerItemDI, newConnection.connVMod.InputBi, sinkC.conVMod.ParentDesignerItemDI, true, newConnection, "");
                                                        if (dtp.ShowDialog() == false)
                                                            cancel = true;
                                                    }
                                                    else
                                                    {
                                                        DataTagPage dtp = new DataTagPage(sourceC.conVMod.ParentDesignerItemDI.dt, true, newConnection.connVMod.InputBi, sourceC.conVMod.ParentDesignerItemDI, sinkC.conVMod.ParentDesignerItemDI);
                                                        if (dtp.ShowDialog() == false)
                                                            cancel = true;
                                                    }
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        default:
                                            cancel = true;
                                            break;
                                    }
                                }
                                break;
                            // Any other source item type cancels outright.
                            default:
                                cancel = true;
                                break;
                        }
                    }
                }
                catch { cancel = true; }

                // Commit. A ZIndex equal to the current child count places the new line above
                // every existing child, and the connection is registered in both the visual tree
                // and the model's list.
                if (!cancel)
                {
                    Canvas.SetZIndex(newConnection, designerCanvas.Children.Count);
                    designerCanvas.Children.Add(newConnection);
                    designerCanvas.canVMod.ConnectionsLt.Add(newConnection);
                    // When the source is still a point on another connection, a dedicated branch
                    // connector is created at that point and replaces it as the new connection's
                    // source.
                    if (newConnection.connVMod.SourceCt.conVMod.isConnectionConnector)
                    {
                        Connector branchC = new Connector();
                        // The branch connector takes the original point's position both in its
                        // model and in its Canvas.Left/Top, so the drawn connector and the stored
                        // position agree.
                        Point p = newConnection.connVMod.SourceCt.conVMod.PositionPt;
                        branchC.conVMod.PositionPt = p;
                        Canvas.SetLeft(branchC, p.X);
                        Canvas.SetTop(branchC, p.Y);
                        Point position, tangent;
                        // Samples the parent connection's path at the source connector's stored
                        // fraction of its length, to get the line's direction at the branch point.
                        newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.PathGeometryPG.GetPointAtFractionLength(newConnection.connVMod.SourceCt.conVMod.ConnectorLocationFractionDB, out position, out tangent);
                        // Negating both tangent components and multiplying by 180/π gives the
                        // angle in degrees pointing back against the line's direction. For a
                        // tangent of (0, 1), a line running downward, Atan2(-1, -0) is -π/2,
                        // giving -90.
                        newConnection.connVMod.AnchorAngleSourceDbl = Math.Atan2(-tangent.Y, -tangent.X) * 57.295779513082323;
                        branchC.conVMod.branchConnectionSource = newConnection.connVMod.SourceCt.conVMod.branchConnectionSource;
                        branchC.conVMod.isConnectionConnector = newConnection.connVMod.SourceCt.conVMod.isConnectionConnector;
                        // The angle is matched exactly. Only -90, -180 and 90 map to Right, Bottom
                        // and Left; every other angle, including any non-axis-aligned one, falls
                        // to Top.
                        if (newConnection.connVMod.AnchorAngleSourceDbl == -90)
                        {
                            branchC.conVMod.Orientation = ConnectorOrientation.Right;
                        }
                        else if (newConnection.connVMod.AnchorAngleSourceDbl == -180)
                        {
                            branchC.conVMod.Orientation = ConnectorOrientation.Bottom;
                        }
                        else if (newConnection.connVMod.AnchorAngleSourceDbl == 90)
                        {
                            branchC.conVMod.Orientation = ConnectorOrientation.Left;
                        }
                        else
                        {
                            branchC.conVMod.Orientation = ConnectorOrientation.Top;
                        }
                        // Branch numbering continues from the parent's counter. With
                        // NumOfBranchCon at 2 this connector is named "BranchConnector3", and the
                        // counter is then stored as 3.
                        int branchNum = newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.NumOfBranchCon + 1;
                        branchC.Name = "BranchConnector" + branchNum;

                        newConnection.connVMod.SourceCt = branchC;
                        // The containment check keeps the new connection from being listed twice
                        // in the branch connector's own connection list.
                        if (!newConnection.connVMod.SourceCt.conVMod.ConnectionsLt.Contains(newConnection))
                        {
                            newConnection.connVMod.SourceCt.conVMod.ConnectionsLt.Add(newConnection);
                        }
                        newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.NumOfBranchCon = branchNum;
                        // Any connector already in the parent's branchConns with the same name is
                        // removed before the new one is added, so each branch name appears at most
                        // once in that list.
                        Connector removeC = null;
                        foreach (Connector c in newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.branchConns)
                        {
                            if (c.Name == branchC.Name)
                            {
                                removeC = c;
                            }
                        }
                        if (removeC != null)
                        {
                            newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.branchConns.Remove(removeC);
                        }

                        newConnection.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.branchConns.Add(newConnection.connVMod.SourceCt);
                        // Refreshes the parent connection's branch-point decorations now that its
                        // branch list has changed.
                        designerCanvas.canVMod.setConnectionConnectorDecoratorTemplate(newConnection.connVMod.SourceCt.conVMod.branchConnectionSource);
                    }
                    // Connections produced by MultiTagPage are committed the same way, each one
                    // stacked above everything added before it.
                    if (needsAddedToCanvas.Count > 0)
                    {
                        foreach (Connection addC in needsAddedToCanvas)
                        {
                            Canvas.SetZIndex(addC, designerCanvas.Children.Count);
                            designerCanvas.Children.Add(addC);
                            designerCanvas.canVMod.ConnectionsLt.Add(addC);
                        }
                    }
                }
                else if(newConnection != null)
                {
                    newConnection.unloadConnection();
                    if (designerCanvas.Children.Contains(newConnection))
                    {
                        designerCanvas.Children.Remove(newConnection);
                    }
                    if (designerCanvas.canVMod.ConnectionsLt.Contains(newConnection))
                    {
                        designerCanvas.canVMod.ConnectionsLt.Remove(newConnection);
                    }
                }
            }

            // This cleanup runs after every drop, whether a connection was made, cancelled or
            // never attempted. Dots under or at the start of the drag are brought to the front, so
            // they draw above the lines that meet them.
            if (HitDesignerItem != null)
            {
                HitDesignerItem.IsDragConnectionOver = false;
                if (HitDesignerItem.itemType == "AdjoinerDot")
                {
                    designerCanvas.canVMod.BringToFront(designerCanvas, HitDesignerItem);
                }
            }
            if(sourceConnector.conVMod.ParentDesignerItemDI != null)
            {
                if (sourceConnector.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                {
                    designerCanvas.canVMod.BringToFront(designerCanvas, sourceConnector.conVMod.ParentDesignerItemDI);
                }
            }

            // Releases capture and removes the adorner, which ends this drag. A new drag needs a
            // new adorner, since nothing here re-adds this one to the layer.
            if (this.IsMouseCaptured) this.ReleaseMouseCapture();

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
            if (layer != null)
                layer.Remove(this);
            // Runs after every drop, committed or not, so it also sees the state after a rollback.
            designerCanvas.canVMod.MDBUSLINK.checkForDuplicates();
            firstTouch = true;
        }

        /// <summary>
        /// Updates the geometry of the drawing pathes.
        /// Hit tests DesignerItems to fing the DesignerItem under the mouse pointer
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Work happens only while the left button is held. A move without it releases any
            // capture and leaves the preview as it is.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A branch point on a line has no fixed side, so its orientation follows the
                // dominant axis of the pointer offset. With the source at (100,100) and the
                // pointer at (40,120), dx 60 exceeds dy 20 and X is smaller, so the result is
                // Left. Equal offsets satisfy none of the strict comparisons and keep the previous
                // orientation.
                if (sourceConnector.conVMod.isConnectionConnector)
                {
                    if (e.GetPosition(this).X < sourceConnector.conVMod.PositionPt.X)
                    {
                        if (Math.Abs(sourceConnector.conVMod.PositionPt.X - e.GetPosition(this).X) > Math.Abs(sourceConnector.conVMod.PositionPt.Y - e.GetPosition(this).Y))
                        {
                            sourceConnector.conVMod.Orientation = ConnectorOrientation.Left;
                        }
                    }
                    if (e.GetPosition(this).X > sourceConnector.conVMod.PositionPt.X)
                    {
                        if (Math.Abs(sourceConnector.conVMod.PositionPt.X - e.GetPosition(this).X) > Math.Abs(sourceConnector.conVMod.PositionPt.Y - e.GetPosition(this).Y))
                        {
                            sourceConnector.conVMod.Orientation = ConnectorOrientation.Right;
                        }
                    }
                    if (e.GetPosition(this).Y < sourceConnector.conVMod.PositionPt.Y)
                    {
                        if (Math.Abs(sourceConnector.conVMod.PositionPt.X - e.GetPosition(this).X) < Math.Abs(sourceConnector.conVMod.PositionPt.Y - e.GetPosition(this).Y))
                        {
                            sourceConnector.conVMod.Orientation = ConnectorOrientation.Top;
                        }
                    }
                    if (e.GetPosition(this).Y > sourceConnector.conVMod.PositionPt.Y)
                    {
                        if (Math.Abs(sourceConnector.conVMod.PositionPt.X - e.GetPosition(this).X) < Math.Abs(sourceConnector.conVMod.PositionPt.Y - e.GetPosition(this).Y))
                        {
                            sourceConnector.conVMod.Orientation = ConnectorOrientation.Bottom;
                        }
                    }
                }

                // Capturing the mouse keeps move and up events arriving at this adorner even when
                // the pointer leaves its area, so the release still ends the drag.
                if (!this.IsMouseCaptured) this.CaptureMouse();

                // hit test to find a Connector
                HitTesting(e.GetPosition(this));

                // update the geometry
                pathGeometry = GetPathGeometry(e.GetPosition(this));
                // Requests a redraw, which makes OnRender draw the new geometry.
                this.InvalidateVisual();
            }
            else
            {
                // Releasing capture when the button is no longer pressed lets other elements
                // receive mouse input again.
                if (this.IsMouseCaptured) this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Draws the drawing pathes.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            
            // Draws only the outline of the preview line, with no fill.
            dc.DrawGeometry(null, drawingPen, pathGeometry);

            // without a background the OnMouseMove event would not be fired
            // Alternative: implement a Canvas as a child of this adorner, like
            // the DragThumb does.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>
        /// Builds the preview polyline from the source connector to the pointer. When a connector
        /// is hit, its orientation is passed as the sink orientation; otherwise None is passed.
        /// After any connection has been hit during the drag, the source info also carries that
        /// connection's source arrow symbol. PathFinder returns the corner points.
        /// </summary>
        PathGeometry GetPathGeometry(Point position)
        {
            PathGeometry geometry = new PathGeometry();
            ConnectorOrientation sinkOrientation;
            if (HitConnector != null)
            {
                sinkOrientation = HitConnector.conVMod.Orientation;
            }
            else
            {
                sinkOrientation = ConnectorOrientation.None;
            }
            List<Point> geometryPoints;
            if (hitConnection != null)
            {
                geometryPoints = PathFinder.GetConnectionLine(sourceConnector.conVMod.GetInfo(hitConnection.connVMod.SourceArrowSymbolAS), position, sinkOrientation);
            }
            else
            {
                geometryPoints = PathFinder.GetConnectionLine(sourceConnector.conVMod.GetInfo(), position, sinkOrientation);
            }
            // An empty point list yields an empty geometry, so nothing is drawn for that move.
            if (geometryPoints.Count > 0)
            {
                PathFigure figure = new PathFigure();
                // The first point becomes the figure's start, and the remaining points form one
                // stroked PolyLineSegment. Removing by value takes out the first equal element,
                // which is index 0 itself.
                figure.StartPoint = geometryPoints[0];
                geometryPoints.Remove(geometryPoints[0]);
                figure.Segments.Add(new PolyLineSegment(geometryPoints, true));
                geometry.Figures.Add(figure);
            }
            return geometry;
        }

        /// <summary>
        /// Hit tests DesignerItems and Connectors
        /// </summary>
        private void HitTesting(Point hitPoint)
        {
            bool hitConnectorFlag = false;

            // InputHitTest returns the topmost hit-testable element at the point, which is where
            // the walk up the tree starts.
            DependencyObject hitObject = designerCanvas.InputHitTest(hitPoint) as DependencyObject;
            while (hitObject != null &&
                   hitObject != sourceConnector.conVMod.ParentDesignerItemDI &&
                   hitObject.GetType() != typeof(DesignerCanvas))
            {
                if (hitObject is Connector)
                {
                    // Assigning through the property moves the drag-over highlight onto this
                    // connector.
                    HitConnector = hitObject as Connector;
                    hitConnectorFlag = true;
                }
                if (hitObject is DesignerItem)
                {
                    HitDesignerItem = hitObject as DesignerItem;
                    // When the pointer is over an item's body rather than one of its connectors,
                    // the connector is cleared. OnMouseUp then creates nothing, even though the
                    // item stays highlighted.
                    if (!hitConnectorFlag) HitConnector = null;
                    return;
                }
                if (hitObject is Connection)
                {
                    // Recorded for GetPathGeometry only. The walk continues past a Connection, so
                    // an item or connector further up can still be found.
                    HitConnection = hitObject as Connection;
                }
                hitObject = VisualTreeHelper.GetParent(hitObject);
            }
            // Reached when the walk ends without finding an item: on empty canvas, on the source's
            // own item, or when the parent chain runs out. Both hit targets and their highlights
            // are cleared.
            HitConnector = null;
            HitDesignerItem = null;
        }
    }
}
