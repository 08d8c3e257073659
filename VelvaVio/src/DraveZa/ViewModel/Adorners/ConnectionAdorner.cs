/*
 * Lets the user edit one selected connection on the designer canvas through thumbs: two end thumbs
 * move an endpoint to another connector, and one thumb per horizontal or vertical segment shifts
 * that segment. During a drag the adorner hit-tests the canvas, asks PathFinder for a preview
 * route, snaps it to the grid and draws it in OnRender. The connection's connVMod is the shared
 * state that every handler reads and writes, including Detours, SourceCt, SinkCt, the arrow symbol
 * and the dash pattern. Each DragStarted handler sets fixConnector and dragConnector, which
 * DragDelta and DragCompleted then rely on. When an end drag ends over a connector, the item types
 * at both ends pick a dialog or branch rule, and a refused or unsupported pairing removes the
 * connection.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using DraveZa.ViewModel.Helpers;
using DraveZa.View.DesignerCanvas;
using System.Windows.Controls.Primitives;
using DraveZa.View;
using DraveZa.ViewModel.Sim;
using DraveZa.ViewModel.Base;

namespace DraveZa.ViewModel.Adorners
{
    /// <summary>
    /// Adorner placed over a DesignerCanvas for a single Connection. Its only visual child is an
    /// inner Canvas that holds the thumbs, positioned in canvas coordinates by Canvas.Left and
    /// Canvas.Top. The preview route is drawn directly in OnRender. After an end drag the instance
    /// removes itself from the adorner layer, while a segment drag rebuilds the thumbs and keeps
    /// the adorner in place.
    /// </summary>
    public class ConnectionAdorner : Adorner
    {
        #region private fields
        /// <summary>
        /// The adorned canvas. It is used for hit testing, for the snap grid size, for
        /// GetConnectors, for removing a refused connection, and for finding the adorner layer this
        /// instance belongs to.
        /// </summary>
        private DesignerCanvas designerCanvas;
        /// <summary>
        /// Sole visual child of the adorner. It holds the end thumbs and the segment thumbs, and
        /// ArrangeOverride sizes it to the designer canvas so thumb coordinates match the canvas
        /// coordinates.
        /// </summary>
        private Canvas adornerCanvas;
        private DraveZa.View.DesignerCanvas.Connection connection;
        /// <summary>
        /// Preview route built during a drag and drawn by OnRender. Both start handlers and both
        /// completion paths reset it to null, so no preview remains after a drag ends.
        /// </summary>
        private PathGeometry pathGeometry;
        /// <summary>
        /// The end that stays put during a drag. For the end thumbs it is the end opposite the
        /// dragged thumb, and for segment thumbs it is always SourceCt. PathFinder routes from this
        /// connector, and HitTesting stops climbing the tree at its parent item.
        /// </summary>
        private DraveZa.View.DesignerCanvas.Connector fixConnector;
        /// <summary>
        /// The end that the pointer stands in for during a drag. Its orientation shapes the preview
        /// route whenever no connector is under the pointer.
        /// </summary>
        private DraveZa.View.DesignerCanvas.Connector dragConnector;
        private Point detour;
        private Thumb sourceDragThumb;
        private Thumb sinkDragThumb;
        /// <summary>
        /// Segment thumbs, one per horizontal or vertical segment of the current path.
        /// InitializeDragThumbs creates them afresh each time it runs, so the list always matches
        /// the last committed geometry.
        /// </summary>
        private List<Thumb> repositionDragThumbs;
        /// <summary>
        /// Maps each segment thumb to the point it controls in connVMod.Detours. Lookups into
        /// Detours go by Point value (IndexOf, Contains), so this entry has to be rewritten
        /// whenever the detour moves, or later drags lose track of their point.
        /// </summary>
        private Dictionary<Thumb, Point> ThumbToDetour = new Dictionary<Thumb, Point>();
        
        /// <summary>
        /// A one-pixel LightSlateGray pen with round joins, used only to stroke the preview
        /// geometry. OnRender draws no fill.
        /// </summary>
        private Pen drawingPen;
        #endregion

        #region hit result tracking
        private DesignerItem hitDesignerItem;
        private View.DesignerCanvas.Connector hitConnection;
        private View.DesignerCanvas.Connector hitConnector;

        /// <summary>
        /// Hover target among designer items. The setter clears IsDragConnectionOver on the
        /// previous item and sets it on the new one. It does this only when the value actually
        /// changes, so repeated hits on the same item during DragDelta do not toggle the flag.
        /// </summary>
        private DesignerItem HitDesignerItem
        {
            get { return this.hitDesignerItem; }
            set
            {
                if (this.hitDesignerItem != value)
                {
                    if (this.hitDesignerItem != null)
                        this.hitDesignerItem.IsDragConnectionOver = false;
                    this.hitDesignerItem = value;
                    if (this.hitDesignerItem != null)
                        this.hitDesignerItem.IsDragConnectionOver = true;
                }
            }
        }
        private View.DesignerCanvas.Connector HitConnection
        {
            get { return this.hitConnection; }
            set
            {
                if (this.hitConnection != value)
                {
                    this.hitConnection = value;
                }
            }
        }
        /// <summary>
        /// Connector under the pointer, kept in step with its IsDragConnectionOver flag in the same
        /// way as HitDesignerItem. Its value after the last DragDelta decides whether
        /// thumbDragThumb_DragCompleted re-attaches the connection or takes the no-connector path.
        /// </summary>
        private View.DesignerCanvas.Connector HitConnector
        {
            get { return this.hitConnector; }
            set
            {
                if (this.hitConnector != value)
                {
                    if (this.hitConnector != null)
                        this.hitConnector.IsDragConnectionOver = false;
                    this.hitConnector = value;
                    if (this.hitConnector != null)
                        this.hitConnector.IsDragConnectionOver = true;
                }
            }
        }
        #endregion
        #region visual children
        /// <summary>
        /// Holds adornerCanvas as the adorner's single child. The two overrides below expose it so
        /// WPF includes the thumbs in layout, hit testing and rendering.
        /// </summary>
        private VisualCollection visualChildren;

        protected override int VisualChildrenCount
        {
            get { return this.visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visualChildren[index];
        }
        #endregion
        /// <summary>
        /// Builds the adorner canvas before anything is added to it, then subscribes to the
        /// connection's view model. InitializeDragThumbs needs this.connection already assigned,
        /// because it reads the anchor points and PathGeometryPG and it rewrites connVMod.Detours.
        /// </summary>
        public ConnectionAdorner(DesignerCanvas designer, DraveZa.View.DesignerCanvas.Connection connection) : base(designer)
        {
            designerCanvas = designer;
            adornerCanvas = new Canvas();
            this.visualChildren = new VisualCollection(this);
            this.visualChildren.Add(adornerCanvas);
            this.connection = connection;
            // Keeps the end thumbs over the anchors when the anchor points change outside this
            // adorner, for example when a connected item moves.
            this.connection.connVMod.PropertyChanged += AnchorPositionChanged;
            // InitializeDragThumbs reads Figures[0].Segments[0] of the connection's PathGeometryPG
            // as a PolyLineSegment, so the connection needs such a geometry before the adorner is
            // built.
            InitializeDragThumbs();
            this.drawingPen = new Pen(Brushes.LightSlateGray, 1);
            this.drawingPen.LineJoin = PenLineJoin.Round;
            // The Unloaded handler takes the drag handlers off the thumbs when the adorner leaves
            // the visual tree.
            this.Unloaded += ConnectionAdorner_Unloaded;
        }

        /// <summary>
        /// Reacts only to the two anchor property names and moves the matching end thumb to the new
        /// anchor point. A change to any other property is ignored, and each name moves only its
        /// own thumb.
        /// </summary>
        private void AnchorPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("AnchorPositionSourcePt"))
            {
                Canvas.SetLeft(sourceDragThumb, this.connection.connVMod.AnchorPositionSourcePt.X);
                Canvas.SetTop(sourceDragThumb, this.connection.connVMod.AnchorPositionSourcePt.Y);
            }

            if (e.PropertyName.Equals("AnchorPositionSinkPt"))
            {
                Canvas.SetLeft(sinkDragThumb, this.connection.connVMod.AnchorPositionSinkPt.X);
                Canvas.SetTop(sinkDragThumb, this.connection.connVMod.AnchorPositionSinkPt.Y);
            }
        }

        #region overriden methods
        /// <summary>
        /// Runs when an end thumb is released. If the final DragDelta left a connector in
        /// HitConnector, the dragged end is re-attached there and the item types at the source and
        /// sink select a dialog, a branch rule or a rejection. Any rejection leaves cancel set, and
        /// the connection is then removed. If no connector was hit, the connection is kept and only
        /// re-routed. Both paths then clear the hover and preview state, remove the adorner from
        /// its layer and run checkForDuplicates.
        /// </summary>
        private void thumbDragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Every refusal below sets this flag: a declined dialog, a failed BIT check, a missing
            // source, or an unsupported type pairing. It is read once, after the switches have
            // finished.
            bool cancel = false;
            if (this.HitConnector != null)
            {
                if (connection != null)
                {
                    // fixConnector was set in DragStarted. If the stationary end is the source,
                    // the sink thumb was dragged, so the hit connector becomes the new sink;
                    // otherwise it becomes the new source. For example, dragging the sink thumb
                    // sets fixConnector to SourceCt, so SinkCt becomes HitConnector.
                    if (connection.connVMod.SourceCt == fixConnector)
                    {
                        connection.connVMod.SinkCt = HitConnector;
                    }
                    else
                    {
                        connection.connVMod.SourceCt = HitConnector;
                    }
                    // The arrow is set before the type checks. The cases that end on an
                    // AdjoinerDot set it back to None.
                    connection.connVMod.SinkArrowSymbolAS = ArrowSymbol.Arrow;
                    // A source connector with no parent item sits on a branch line. Its
                    // branchConnection leads back toward the connection that feeds the branch.
                    if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                    {
                        //We know this is a branch, so follow the branch to find 
                        //the block that generated it.
                        Connection source = connection.connVMod.SourceCt.conVMod.branchConnection;

                        // Each step moves to the connection that feeds the current branch. The
                        // loop stops at the first connection whose source connector has a parent
                        // item, and that item becomes sourceDesignerItem.
                        while (source.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                        {
                            source = source.connVMod.SourceCt.conVMod.branchConnection;
                        }
                        DesignerItem sourceDesignerItem = source.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                        // The sink item's type string selects the handling. Block,
                        // OffPageConnector, DataTagFlag and AlarmTagFlag are accepted, and any
                        // other type cancels. In every accepted case the branch's OutputBi is
                        // copied from the upstream connection found above, and only after the
                        // dialog, if one is shown, returns true.
                        switch (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType)
                        {
                            case "Block":
                                //Let the user assign input bits
                                InScreen i = new InScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI,  this.connection);
                                // ShowDialog returns a nullable bool, and comparing it with true
                                // treats both false and null as a refusal.
                                if (i.ShowDialog() == true)
                                {
                                    connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                    break;
                                }
                                else
                                {
                                    cancel = true;
                                    break;
                                }
                            // An offpage connector that already has an OffPageName is accepted
                            // without a dialog. Otherwise OffPageScreen must return true. On
                            // success the offpage colours are refreshed through NMtoUse, and
                            // cleanIncomingConnections runs on the sink item with the new source
                            // connector.
                            case "OffPageConnector":
                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName != null)
                                {
                                    connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                    this.designerCanvas.canVMod.NMtoUse.colorOffpages();
                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                }
                                else
                                {
                                    OffPageScreen o = new OffPageScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                    if (o.ShowDialog() == true)
                                    {
                                        connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                        this.designerCanvas.canVMod.NMtoUse.colorOffpages();
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                    }
                                    else
                                    {
                                        cancel = true;
                                    }
                                }
                                break;
                            case "DataTagFlag":
                                //If this is a new DataTag or the source is a different defaultTagType than
                                //this data tag's default tag type, open a data tag screen with sink source  block with city and state names
                                //as default. 
                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt == null || 
                                    source.connVMod.OutputBi.DefaultTagType != connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                {
                                    // The existing data tag is deleted before the dialog opens, so
                                    // declining the dialog leaves the sink item without it.
                                    if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                                    {
                                        //Because it is a branch, there can't be a conflict.
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.deleteDataTag();
                                    }
                                    // The first DataTagPage constructor takes the originating
                                    // item, its OutputBi, the sink item, false, the connection and
                                    // an empty string. The second constructor, used when the
                                    // default tag types match, starts from the sink's existing dt
                                    // instead.
                                    DataTagPage dt = new DataTagPage(sourceDesignerItem, source.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false,  this.connection, "");
                                    if (dt.ShowDialog() == true)
                                    {
                                        connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                    }
                                    else
                                    {
                                        cancel = true;
                                    }
                                }
                                else
                                {
                                    //If it's the same defaultTagType, use the same name and description as a starting point
                                    DataTagPage dt = new DataTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt, false, source.connVMod.OutputBi, sourceDesignerItem, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                    if (dt.ShowDialog() == true)
                                    {
                                        connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                    }
                                    else
                                    {
                                        cancel = true;
                                    }
                                }
                                break;
                            case "AlarmTagFlag":
                                // Only an upstream output whose InternalType is "BIT" may feed an
                                // AlarmTagFlag. Any other type shows a message and cancels before
                                // any dialog is shown.
                                if (source.connVMod.OutputBi.InternalType != "BIT")
                                {
                                    MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                    cancel = true;
                                    break;
                                }
                                // This follows the same pattern as the data tag case, with a new
                                // AlarmTagPage when at is null or the default tag type differs.
                                // Unlike that case, an existing at is not deleted before the
                                // dialog.
                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at == null || source.connVMod.OutputBi.DefaultTagType !=
                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                {
                                    AlarmTagPage a = new AlarmTagPage(sourceDesignerItem, source.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false, this.connection);
                                    if (a.ShowDialog() == true)
                                    {
                                        connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                    }
                                    else
                                    {
                                        cancel = true;
                                    }
                                }
                                else
                                {
                                    AlarmTagPage a = new AlarmTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at, false, source.connVMod.OutputBi, sourceDesignerItem, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                    if (a.ShowDialog() == true)
                                    {
                                        connection.connVMod.OutputBi = source.connVMod.OutputBi;
                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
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
                    else
                    {
                        // The source connector belongs to an item, so the source item's type picks
                        // the rules. AdjoinerDot, Block, OffPageConnector and DataTagFlag are
                        // handled, and AlarmTagFlag or any other type as source always cancels.
                        switch (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType)
                        {
                            case "AdjoinerDot":
                                //Find the incoming connection to the adjoinerdot, then make it a branch of that.
                                //There should only be one source connection, so should find it quickly
                                Connection dot_source = connection.connVMod.SourceCt.conVMod.branchConnection;

                                // Unlike the branch walk above, this walk stops on a null link.
                                // dot_source then stays null, and x stays null, which the sink
                                // cases below turn into a cancel.
                                while (dot_source != null && dot_source.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                {
                                    dot_source = dot_source.connVMod.SourceCt.conVMod.branchConnection;
                                }
                                DesignerItem x = null;
                                if (dot_source != null)
                                {
                                    x = dot_source.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                }

                                // This inner switch has no default case, so a sink of any type
                                // other than the five listed keeps the connection without further
                                // setup.
                                switch (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType)
                                {
                                    case "AdjoinerDot":
                                        // Chains the second dot to the same feeding connection as
                                        // the first. Every connector that GetConnectors returns
                                        // for the sink dot is pointed at dot_source as well, so
                                        // later branches taken from either dot resolve to one
                                        // source.
                                        connection.connVMod.SinkCt.conVMod.branchConnection = dot_source;
                                        connection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                        connection.connVMod.Detours = new List<Point>();
                                        List<Connector> plist = new List<Connector>();
                                        designerCanvas.GetConnectors(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, plist);
                                        //Also update all non-branch conectors to fall along this new line.
                                        foreach (Connector con in plist)
                                        {
                                            con.conVMod.branchConnection = dot_source;
                                        }
                                        break;
                                    case "Block":
                                        //Let the user assign input bits
                                        if (dot_source != null)
                                        {
                                            InScreen i = new InScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, connection);
                                            if (i.ShowDialog() == true)
                                            {
                                                connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                connection.connVMod.Detours = new List<Point>();
                                            }
                                            else
                                            {
                                                cancel = true;
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            cancel = true;
                                            break;
                                        }
                                    case "OffPageConnector":
                                        if (dot_source != null)
                                        {
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName != null)
                                            {
                                                connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                this.designerCanvas.canVMod.NMtoUse.colorOffpages();
                                                connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                connection.connVMod.Detours = new List<Point>();
                                            }
                                            else
                                            {
                                                OffPageScreen o = new OffPageScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (o.ShowDialog() == true)
                                                {
                                                    connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                    this.designerCanvas.canVMod.NMtoUse.colorOffpages();
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            cancel = true;
                                            break;
                                        }
                                    case "DataTagFlag":
                                        // Both the feeding connection and its item are needed,
                                        // because x is passed to DataTagPage as the originating
                                        // item.
                                        if (dot_source != null && x != null)
                                        {

                                            //If this is a new DataTag or the source is a different defaultTagType than
                                            //this data tag's default tag type, open a data tag screen with sink source  block with city and state names
                                            //as default. 
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt == null ||
                                                dot_source.connVMod.OutputBi.DefaultTagType != connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                            {
                                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    //Because it is a branch, there can't be a conflict.
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                DataTagPage dt = new DataTagPage(x, dot_source.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false,  this.connection, "");
                                                if (dt.ShowDialog() == true)
                                                {
                                                    connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            else
                                            {
                                                //If it's the same defaultTagType, use the same name and description as a starting point
                                                DataTagPage dt = new DataTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt, false, dot_source.connVMod.OutputBi, x, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (dt.ShowDialog() == true)
                                                {
                                                    connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                        }
                                        break;
                                    case "AlarmTagFlag":
                                        if (dot_source != null)
                                        {
                                            // Here a null x cancels silently before the BIT check.
                                            // The data tag case instead tests dot_source and x
                                            // together in one condition.
                                            if (x == null)
                                            {
                                                cancel = true;
                                                break;
                                            }
                                            if (dot_source.connVMod.OutputBi.InternalType != "BIT")
                                            {
                                                MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                cancel = true;
                                                break;
                                            }
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at == null || dot_source.connVMod.OutputBi.DefaultTagType !=
                                                connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                            {
                                                AlarmTagPage a = new AlarmTagPage(x, dot_source.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false, this.connection);
                                                if (a.ShowDialog() == true)
                                                {
                                                    connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                            else
                                            {
                                                AlarmTagPage a = new AlarmTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at, false, dot_source.connVMod.OutputBi, x, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (a.ShowDialog() == true)
                                                {
                                                    connection.connVMod.OutputBi = dot_source.connVMod.OutputBi;
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    connection.connVMod.Detours = new List<Point>();
                                                }
                                                else
                                                {
                                                    cancel = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                        }
                                        break;
                                }
                                // Runs after every dot-source sink case, whether or not it
                                // cancelled.
                                connection.connVMod.OutputShortNameTxT = "";
                                break;
                            case "Block":
                                //We don't have to worry about the connection going into a dot, as it will
                                //already be set to the branchLine of what it was attached to. We also don't
                                //have to worry about a matching defaultTagType from a block to a block, 
                                //since only OUT and IO connections are allowed on a block
                                switch (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType)
                                {
                                    // InOutScreen is shown only when its valid flag is true. An
                                    // invalid setup cancels without showing any dialog.
                                    case "Block":
                                        //OutScreen dialog for source output selection
                                        InOutScreen io = new InOutScreen(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, this.connection);
                                        if (io.valid == true)
                                        {
                                            if (io.ShowDialog() != true)
                                            {
                                                cancel = true;
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                        }
                                        break;
                                    case "AdjoinerDot":
                                        // When OutScreen reports AutoAssigned, its dialog is
                                        // skipped and the result counts as accepted. The initial
                                        // false is always overwritten by one of the two branches.
                                        OutScreen ss = new OutScreen(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection);

                                        Nullable<bool> resultss = false;
                                        if (ss.AutoAssigned == true)
                                            resultss = true;
                                        else
                                            resultss = ss.ShowDialog();
                                        if (resultss == true)
                                        {
                                            //Originating block output has been assigned in the above dialog. If connecting to dot,
                                            //make all future connections from dot use same info.
                                            connection.connVMod.SourceCt.conVMod.branchConnection = this.connection;
                                            connection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                            connection.connVMod.Detours = new List<Point>();
                                            //Then connect all other branches to it
                                            List<Connector> blist = new List<Connector>();
                                            designerCanvas.GetConnectors(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, blist);
                                            //Also update all non-branch conectors to fall along this new line.
                                            foreach (Connector con in blist)
                                            {
                                                con.conVMod.branchConnection = this.connection;
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                        }
                                        break;
                                    case "DataTagFlag":
                                        // The OutScreen step comes first. The default tag type
                                        // checks that follow read
                                        // this.connection.connVMod.OutputBi after it.
                                        OutScreen os = new OutScreen(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection);
                                        Nullable<bool> result = false;
                                        if (os.AutoAssigned == true)
                                            result = true;
                                        else
                                            result = os.ShowDialog();
                                        if (result == true)
                                        {
                                            //If this is a new DataTag or the source is a different defaultTagType than
                                            //this data tag's default tag type, open a data tag screen with source block with city and state names
                                            //as default. 
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt == null ||
                                                this.connection.connVMod.OutputBi.DefaultTagType != connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                            {
                                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    //Because it is a branch, there can't be a conflict.
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                DataTagPage dt = new DataTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false,  this.connection, "");
                                                if (dt.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    //Originating block output has been assigned in the above dialog. If connecting to tag,
                                                    //make all future connections from dot use same info.
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                }
                                            }
                                            else
                                            {
                                                //If it's the same defaultTagType, use the same name and description as a starting point
                                                DataTagPage dt = new DataTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt, false, this.connection.connVMod.OutputBi, connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (dt.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                }
                                                else
                                                {
                                                    //Originating block output has been assigned in the above dialog. If connecting to tag,
                                                    //make all future connections from dot use same info.
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                        }
                                        break;
                                    case "AlarmTagFlag":
                                        OutScreen os_at = new OutScreen(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection);
                                        Nullable<bool> result_at = false;
                                        if (os_at.AutoAssigned == true)
                                            result_at = true;
                                        else
                                            result_at = os_at.ShowDialog();
                                        if (result_at == true)
                                        {
                                            //Check for validity (no BIT outputs to analog alarms)
                                            if (this.connection.connVMod.OutputBi.InternalType != "BIT")
                                            {
                                                MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                cancel = true;
                                                break;
                                            }

                                            //If this is a new DataTag or the source is a different defaultTagType than
                                            //this data tag's default tag type, open a data tag screen with source block with city and state names
                                            //as default. 
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at == null ||
                                                this.connection.connVMod.OutputBi.DefaultTagType != connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.defaultTagType)
                                            {
                                                AlarmTagPage a = new AlarmTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection.connVMod.OutputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false, this.connection);
                                                if (a.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    //Clean up all the other stuff
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                }
                                            }
                                            else
                                            {
                                                //If it's the same defaultTagType, use the same name and description as a starting point
                                                AlarmTagPage a = new AlarmTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at, false, this.connection.connVMod.OutputBi, connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (a.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            cancel = true;
                                            break;
                                        }
                                        break;
                                    default:
                                        cancel = true;
                                        break;
                                }
                                break;
                            case "OffPageConnector":
                                // Starts as true, so a source offpage that already has a name
                                // skips OffPageScreen. Only an explicit false cancels, so a null
                                // dialog result is treated as accepted.
                                Nullable<bool> result_op = true;
                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.OffPageName == null)
                                {
                                    OffPageScreen o = new OffPageScreen(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI);
                                    result_op = o.ShowDialog();
                                }
                                if (result_op == false)
                                {
                                    cancel = true;
                                }
                                else
                                {
                                    switch (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType)
                                    {
                                        case "AdjoinerDot":
                                            //Start a new branch off the connection being created.
                                            connection.connVMod.SourceCt.conVMod.branchConnection = this.connection;
                                            connection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                            List<Connector> kl = new List<Connector>();
                                            connection.connVMod.Detours = new List<Point>();
                                            designerCanvas.GetConnectors(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, kl);
                                            //Also update all non-branch conectors to fall along this new line.
                                            foreach (Connector con in kl)
                                            {
                                                con.conVMod.branchConnection = this.connection;
                                            }
                                            break;
                                        case "Block":
                                            InScreen i = new InScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, this.connection);
                                            if (i.ShowDialog() != true)
                                            {
                                                cancel = true;
                                                break;
                                            }
                                            break;
                                        case "DataTagFlag":
                                            // Unlike the other data tag checks, this one compares
                                            // the connection's OutputBi.InternalType with the
                                            // existing tag's valueType rather than the default tag
                                            // types.
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt == null || 
                                                connection.connVMod.OutputBi.InternalType
                                                != connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.valueType)
                                            {
                                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }

                                                // The tag dialog needs the block and output recorded
                                                // in the offpage's offscreenBlock. Without a
                                                // SourceBlock a message is shown and the connection
                                                // is cancelled.
                                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    DataTagPage dt = new DataTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false,  this.connection, "");
                                                    if (dt.ShowDialog() != true)
                                                    {
                                                        cancel = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    // This two-argument constructor reuses the sink's
                                                    // existing dt unchanged, and no source block or
                                                    // output is passed to it.
                                                    DataTagPage dt = new DataTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt, false);
                                                    if (dt.ShowDialog() != true)
                                                    {
                                                        cancel = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                            break;
                                        case "AlarmTagFlag":
                                            // Both branches require offscreenBlock.SourceBlock and
                                            // a SourceOut whose InternalType is "BIT". They differ
                                            // only in whether a new AlarmTagPage is built from the
                                            // source or the existing at is reused.
                                            if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at == null)
                                            {
                                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    //Check for validity (no BIT outputs to analog alarms)
                                                    if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT")
                                                    {
                                                        MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                        cancel = true;
                                                        break;
                                                    }

                                                    AlarmTagPage a = new AlarmTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, false, this.connection);
                                                    if (a.ShowDialog() != true)
                                                    {
                                                        cancel = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                                {
                                                    //Check for validity (no BIT outputs to analog alarms)
                                                    if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.InternalType != "BIT")
                                                    {
                                                        MessageBox.Show(Application.Current.MainWindow, "You can not connect an Alarm tag to an analog output", "Invalid Operation", MessageBoxButton.OK);
                                                        cancel = true;
                                                        break;
                                                    }

                                                    AlarmTagPage a = new AlarmTagPage(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at, false);
                                                    if (a.ShowDialog() != true)
                                                    {
                                                        cancel = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.cleanIncomingConnections(connection.connVMod.SourceCt);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show(Application.Current.MainWindow, "An Offpage Connector can not be connected to a Tag until the offpage connector has a source.", "Invalid Operation", MessageBoxButton.OK);
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                            break;
                                        default:
                                            cancel = true;
                                            break;
                                    }
                                }
                                // Offpage colours are refreshed after every
                                // OffPageConnector-source case, including cancelled ones.
                                this.designerCanvas.canVMod.NMtoUse.colorOffpages();
                                break;
                            case "DataTagFlag":
                                switch (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType)
                                {
                                    // A data tag flag may feed a dot, which starts a branch owned
                                    // by this connection, or a Block. Any other sink cancels.
                                    case "AdjoinerDot":
                                        //Start a new branch off the connection being created.
                                        connection.connVMod.SourceCt.conVMod.branchConnection = this.connection;
                                        connection.connVMod.SinkArrowSymbolAS = ArrowSymbol.None;
                                        List<Connector> jl = new List<Connector>();
                                        connection.connVMod.Detours = new List<Point>();
                                        designerCanvas.GetConnectors(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, jl);
                                        //Also update all non-branch conectors to fall along this new line.
                                        foreach (Connector con in jl)
                                        {
                                            con.conVMod.branchConnection = this.connection;
                                        }
                                        break;
                                    case "Block":
                                        InScreen i = new InScreen(connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, this.connection);
                                        if (i.ShowDialog() != true)
                                        {
                                            cancel = true;
                                            break;
                                        }
                                        else
                                        {
                                            //If this is a new DataTag or the source is a different default type than
                                            //this data tag's default type, open a data tag screen with source block with city and state names
                                            //as default. 
                                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt == null ||
                                                this.connection.connVMod.InputBi.DefaultTagType !=
                                                connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt.defaultTagType)
                                            {
                                                if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt != null)
                                                {
                                                    connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.deleteDataTag();
                                                }
                                                DataTagPage dt = new DataTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, this.connection.connVMod.InputBi, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI, true,  this.connection, "");
                                                if (dt.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                //If it's the same default type, use the same name and description as a starting point
                                                DataTagPage dt = new DataTagPage(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt, true, this.connection.connVMod.InputBi, connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI, connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI);
                                                if (dt.ShowDialog() != true)
                                                {
                                                    cancel = true;
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        cancel = true;
                                        break;
                                }
                                break;
                            case "AlarmTagFlag":
                                // An AlarmTagFlag is accepted only as a sink, so dragging an end
                                // so that it becomes the source always cancels.
                                cancel = true;
                                break;
                            default:
                                cancel = true;
                                break;
                        }
                    }

                    // A refused connection is taken off the canvas, unloaded, and removed from
                    // ConnectionsLt. The Contains check leaves the list untouched when the
                    // connection was never added.
                    if (cancel == true)
                    {
                        designerCanvas.Children.Remove(connection);
                        connection.unloadConnection();
                        if (designerCanvas.canVMod.ConnectionsLt.Contains(connection))
                            designerCanvas.canVMod.ConnectionsLt.Remove(connection);
                    }
                }
            }
            else
            {
                //If user connects to the desktop space, remove the connection, unless you're modifying its geometry.
                if (connection != null)
                {
                    if (connection.connVMod.SinkCt == fixConnector)
                    {
                        // The connection's visual parent is expected to be a DesignerCanvas. Its
                        // canVMod reapplies the connector decorator template after the geometry is
                        // rebuilt.
                        DesignerCanvas mycanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;
                        Point snapss = SnapToGrid(Mouse.GetPosition(this));
                        if (connection.connVMod.SourceCt.conVMod.branchConnection != null)
                        {
                            connection.connVMod.SourceCt.conVMod.ConnectorLocationFractionDB = 
                                connection.connVMod.SourceCt.conVMod.branchConnection.connVMod.findLengthUpToPoint(snapss)  / connection.connVMod.SourceCt.conVMod.branchConnection.connVMod.PathGeomLengthDbl;
                            connection.connVMod.SourceCt.conVMod.branchConnection.connVMod.forceAnchorUpdate(connection.connVMod.SourceCt);

                        }
                        // Clearing Detours before forceGeometryUpdate makes the route be rebuilt
                        // without the points left over from segment dragging.
                        connection.connVMod.Detours = new List<Point>();
                        connection.connVMod.forceGeometryUpdate();
                        mycanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
                    }
                    else if (connection.connVMod.SourceCt == fixConnector)
                    {
                        DesignerCanvas mycanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;
                        connection.connVMod.Detours = new List<Point>();
                        connection.connVMod.forceGeometryUpdate();
                        mycanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
                    }
                }
            }
            // This cleanup runs on every path. The property setters clear the hover flags, the
            // preview is dropped, and the dash pattern set in DragStarted is removed.
            this.HitDesignerItem = null;
            this.HitConnector = null;
            this.pathGeometry = null;
            connection.connVMod.StrokeDashArrayDbC = null;
            this.InvalidateVisual();

            // remove the adorner
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
            if (layer != null)
            {
                layer.Remove(this);
            }
            // Runs after every end drag, including cancelled ones and drops on empty space.
            designerCanvas.canVMod.NMtoUse.MDBList.checkForDuplicates();
        }

        /// <summary>
        /// Clears hover and preview state, switches to a cross cursor and gives the connection a
        /// dotted stroke (dash 1, gap 2) while dragging. The thumb that raised the event decides
        /// the roles: the source thumb makes SinkCt the stationary end and SourceCt the dragged
        /// one, and the sink thumb does the reverse.
        /// </summary>
        private void thumbDragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.HitDesignerItem = null;
            this.HitConnector = null;
            this.pathGeometry = null;
            this.Cursor = Cursors.Cross;
            connection.connVMod.StrokeDashArrayDbC = new DoubleCollection(new double[] { 1, 2 });
            if (sender == this.sourceDragThumb)
            {
                this.fixConnector = connection.connVMod.SinkCt;
                this.dragConnector = connection.connVMod.SourceCt;
            }
            else if (sender == this.sinkDragThumb)
            {
                this.dragConnector = connection.connVMod.SinkCt;
                this.fixConnector = connection.connVMod.SourceCt; 
            }
        }

        /// <summary>
        /// The pointer position is taken relative to the adorner and snapped to the grid.
        /// HitTesting must run first, because UpdatePathGeometry reads HitConnector to choose the
        /// end orientation of the preview.
        /// </summary>
        private void thumbDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point position = Mouse.GetPosition(this);
            Point snappedPos = SnapToGrid(position);
            this.HitTesting(snappedPos);
            this.pathGeometry = this.UpdatePathGeometry(snappedPos);
             
            this.InvalidateVisual();
        }

        /// <summary>
        /// Commits the preview through cleanupPaths as the connection's new PathGeometryPG, when a
        /// preview exists. InitializeDragThumbs then rebuilds every thumb and Detours from that
        /// geometry, so the number of segment thumbs can change after each reshape.
        /// </summary>
        private void reshapeDragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.None;
            connection.connVMod.StrokeDashArrayDbC = null;
            if (this.pathGeometry != null)
            {
                connection.connVMod.PathGeometryPG = connection.connVMod.cleanupPaths(pathGeometry);
            }
            this.pathGeometry = null;
            this.InvalidateVisual();
            InitializeDragThumbs();
        }

        /// <summary>
        /// Whichever segment thumb is used, the route is recomputed from SourceCt to SinkCt, so the
        /// roles here do not depend on the sender.
        /// </summary>
        private void reshapeDragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.HitDesignerItem = null;
            this.HitConnector = null;
            this.pathGeometry = null;
            this.Cursor = Cursors.Cross;
            connection.connVMod.StrokeDashArrayDbC = new DoubleCollection(new double[] { 1, 2 });
            this.dragConnector = connection.connVMod.SinkCt;
            this.fixConnector = connection.connVMod.SourceCt;
        }

        /// <summary>
        /// Moves the detour that belongs to the dragged segment thumb and inserts or rewrites its
        /// neighbours so the path stays made of horizontal and vertical runs. The position is read
        /// relative to the designer canvas. The detour's index is found by value through
        /// ThumbToDetour.
        /// </summary>
        private void reshapeDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point position = Mouse.GetPosition(designerCanvas);
            detour = position;
            Thumb thisT = sender as Thumb;
            int curIndex = connection.connVMod.Detours.IndexOf(ThumbToDetour[thisT]);
            if (curIndex < connection.connVMod.Detours.Count)
            {
                // "NS" thumbs were placed on horizontal segments, so the segment moves up or down.
                // X is pinned to the detour's current X and only Y follows the pointer. For
                // example, with detour (100,50), next (200,50) and the pointer at Y 80, the point
                // (200,80) is inserted after the detour.
                if (thisT.Tag.ToString() == "NS")
                {
                    position.X = connection.connVMod.Detours[curIndex].X;
                    if (connection.connVMod.Detours.Count > curIndex + 1)
                    {
                        if (connection.connVMod.Detours[curIndex + 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[curIndex + 1] = new Point { X = connection.connVMod.Detours[curIndex + 1].X, Y = position.Y };
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(curIndex + 1, new Point { X = connection.connVMod.Detours[curIndex + 1].X, Y = position.Y });
                            // The second comparison implies the first, so at least two points must
                            // follow the inserted one. The point at curIndex + 2 is then removed
                            // when its X is less than the next X, when curIndex is above 2, or
                            // when it shares X with the points on both sides of it.
                            if (connection.connVMod.Detours.Count > curIndex + 2 && connection.connVMod.Detours.Count > curIndex + 3)
                            {
                                if (connection.connVMod.Detours[curIndex + 2].X < connection.connVMod.Detours[curIndex + 3].X)
                                {
                                    connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                }
                                else if (curIndex > 2)
                                    connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                else if (connection.connVMod.Detours[curIndex + 1].X == connection.connVMod.Detours[curIndex + 2].X)
                                {
                                    if (connection.connVMod.Detours[curIndex + 2].X == connection.connVMod.Detours[curIndex + 3].X)
                                    {
                                        connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                    }
                                }
                            }
                           
                        }
                    }
                    else
                    {
                        // With no point after the detour, the new corner takes the sink
                        // connector's X.
                        connection.connVMod.Detours.Insert(curIndex + 1, new Point { X = connection.connVMod.SinkCt.conVMod.PositionPt.X, Y = position.Y });
                    }
                    // The previous neighbour is handled the same way. Its X is kept with the new
                    // Y, and when the Y differs the inserted corner replaces the old previous
                    // point. At index 0 the corner uses the source connector's X instead.
                    if (curIndex >= 1)
                    {
                        if (connection.connVMod.Detours[curIndex - 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[curIndex - 1] = new Point { X = connection.connVMod.Detours[curIndex - 1].X, Y = position.Y };
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(curIndex, new Point { X = connection.connVMod.Detours[curIndex - 1].X, Y = position.Y });
                            if (curIndex > 0)
                                connection.connVMod.Detours.RemoveAt(curIndex - 1);
                        }
                    }
                    else
                    {
                        connection.connVMod.Detours.Insert(curIndex, new Point { X = connection.connVMod.SourceCt.conVMod.PositionPt.X, Y = position.Y });
                    }
                }
                else
                {
                    // "WE" thumbs sit on vertical segments, so the segment moves sideways. Y is
                    // pinned to the detour's current Y and only X follows the pointer, and each
                    // neighbour keeps its own Y with the new X.
                    position.Y = connection.connVMod.Detours[curIndex].Y;
                    if (connection.connVMod.Detours.Count > curIndex + 1)
                    {
                        if (connection.connVMod.Detours[curIndex + 1].X == position.X)
                        {
                            connection.connVMod.Detours[curIndex + 1] = new Point { X = position.X, Y = connection.connVMod.Detours[curIndex + 1].Y };
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(curIndex + 1, new Point { X = position.X, Y = connection.connVMod.Detours[curIndex + 1].Y });
                            if (connection.connVMod.Detours.Count > curIndex + 2 && connection.connVMod.Detours.Count > curIndex + 3)
                            {
                                // Mirrors the removal rule of the "NS" branch on the Y axis,
                                // removing curIndex + 2 when its Y is greater than the next Y.
                                if (connection.connVMod.Detours[curIndex + 2].Y > connection.connVMod.Detours[curIndex + 3].Y)
                                {
                                    connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                }
                                else if (curIndex > 2)
                                    connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                else if (connection.connVMod.Detours[curIndex + 1].Y == connection.connVMod.Detours[curIndex + 2].Y)
                                {
                                    if (connection.connVMod.Detours[curIndex + 2].Y == connection.connVMod.Detours[curIndex + 3].Y)
                                    {
                                        connection.connVMod.Detours.RemoveAt(curIndex + 2);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no point after the detour, the new corner takes the sink
                        // connector's Y.
                        connection.connVMod.Detours.Insert(curIndex + 1, new Point { X = position.X, Y = connection.connVMod.SinkCt.conVMod.PositionPt.Y });
                    }
                    if (curIndex > 0)
                    {
                        if (connection.connVMod.Detours[curIndex - 1].Y == position.Y)
                        {
                            connection.connVMod.Detours[curIndex - 1] = new Point { X = position.X, Y = connection.connVMod.Detours[curIndex - 1].Y };
                        }
                        else
                        {
                            connection.connVMod.Detours.Insert(curIndex, new Point { X = position.X, Y = connection.connVMod.Detours[curIndex - 1].Y });
                            if (curIndex > 0)
                                connection.connVMod.Detours.RemoveAt(curIndex - 1);
                        }
                    }
                    else
                    {
                        connection.connVMod.Detours.Insert(curIndex, new Point { X = position.X, Y = connection.connVMod.SourceCt.conVMod.PositionPt.Y});
                    }
                }
            }
            // Hit testing uses the unsnapped pointer, while UpdatePathGeometryReshape snaps the
            // position itself before storing it in Detours.
            this.HitTesting(position);
            this.pathGeometry = this.UpdatePathGeometryReshape(position, sender as Thumb);
            this.InvalidateVisual();
            // When more than one branch connector hangs on this connection, each one is
            // re-anchored. The point at its stored fraction is read from the committed
            // PathGeometryPG, not the preview, and its fraction is recomputed from the length up
            // to that point. For example, 45 out of 180 gives 0.25. The geometry update runs once
            // per connector inside the loop.
            if (connection.connVMod.NumOfBranchCon > 1)
            {
                foreach (Connector con in connection.connVMod.branchConns)
                {
                    Point myP;
                    Point tan;
                    connection.connVMod.PathGeometryPG.GetPointAtFractionLength(con.conVMod.ConnectorLocationFractionDB, out myP, out tan);
                    con.conVMod.ConnectorLocationFractionDB = connection.connVMod.findLengthUpToPoint(myP) / connection.connVMod.PathGeomLengthDbl;
                    connection.connVMod.forceAnchorUpdate(con);
                    connection.connVMod.forceGeometryUpdate();  
                }
                DesignerCanvas mycanvas = VisualTreeHelper.GetParent(connection) as DesignerCanvas;
                mycanvas.canVMod.setConnectionConnectorDecoratorTemplate(connection);
            }
        }
        #endregion

        #region overriden rendering
        /// <summary>
        /// Strokes the preview route with drawingPen and no fill. The thumbs are drawn by the child
        /// canvas, not here.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            dc.DrawGeometry(null, this.drawingPen, this.pathGeometry);
        }
        #endregion

        #region arrange override
        /// <summary>
        /// Arranges the inner canvas at the designer canvas's actual size at origin 0,0, so thumb
        /// coordinates taken from anchor and path points line up with the canvas. The size granted
        /// to the adorner is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            this.adornerCanvas.Arrange(new Rect(0, 0, this.designerCanvas.ActualWidth, this.designerCanvas.ActualHeight));
            return finalSize;
        }
        #endregion

        #region Unloaded
        /// <summary>
        /// Event handler for Unloaded event.  Un subscribes to events so that this object and be garbage collected
        /// </summary>
        void ConnectionAdorner_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with new delegate instances works because delegates compare equal by target
            // and method, so each line detaches the handler added in InitializeDragThumbs.
            this.sourceDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            this.sourceDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
            this.sourceDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);

            this.sinkDragThumb.DragDelta -= new DragDeltaEventHandler(thumbDragThumb_DragDelta);
            this.sinkDragThumb.DragStarted -= new DragStartedEventHandler(thumbDragThumb_DragStarted);
            this.sinkDragThumb.DragCompleted -= new DragCompletedEventHandler(thumbDragThumb_DragCompleted);
            foreach (Thumb myT in repositionDragThumbs)
            {
                myT.DragDelta -= new DragDeltaEventHandler(reshapeDragThumb_DragDelta);
                myT.DragStarted -= new DragStartedEventHandler(reshapeDragThumb_DragStarted);
                myT.DragCompleted -= new DragCompletedEventHandler(reshapeDragThumb_DragCompleted);
            }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Rebuilds all thumbs from the connection's current geometry: the source thumb, then one
        /// thumb at the midpoint of each horizontal or vertical segment, then the sink thumb. Along
        /// the way it replaces connVMod.Detours with those midpoints and the segment end points.
        /// The constructor calls it once, and reshapeDragThumb_DragCompleted calls it again after
        /// each reshape.
        /// </summary>
        private void InitializeDragThumbs()
        {
            // The styles are looked up through the connection's resources, and a missing one
            // becomes null. The end thumbs then keep the default Thumb style, and the segment
            // thumbs depend on the style comparison further down.
            Style connectionAdornerThumbStyle = this.connection.FindResource("ConnectionAdornerThumbStyle") as Style;
            Style ReshapeAdornerThumbStyleNS = this.connection.FindResource("ReshapeAdornerThumbStyleNS") as Style;
            Style ReshapeAdornerThumbStyleWE = this.connection.FindResource("ReshapeAdornerThumbStyleWE") as Style;
            Style ReshapeAdornerThumbStyle = this.connection.FindResource("ReshapeAdornerThumbStyle") as Style;

            

            // Old segment thumbs are taken off the canvas before new ones are made, so repeated
            // calls do not stack thumbs.
            if (this.repositionDragThumbs != null && this.repositionDragThumbs.Count > 0)
            {
                foreach (Thumb myT in repositionDragThumbs)
                {
                    this.adornerCanvas.Children.Remove(myT);
                }
            }

            // The end thumbs are detached and removed before being replaced, so a rebuild leaves
            // exactly one source thumb and one sink thumb.
            if (this.sourceDragThumb != null)
            {
                this.sourceDragThumb.DragDelta -= new DragDeltaEventHandler(this.thumbDragThumb_DragDelta);
                this.sourceDragThumb.DragStarted -= new DragStartedEventHandler(this.thumbDragThumb_DragStarted);
                this.sourceDragThumb.DragCompleted -= new DragCompletedEventHandler(this.thumbDragThumb_DragCompleted);
                this.adornerCanvas.Children.Remove(this.sourceDragThumb);
            }
            if (this.sinkDragThumb != null)
            {
                this.sinkDragThumb.DragDelta -= new DragDeltaEventHandler(this.thumbDragThumb_DragDelta);
                this.sinkDragThumb.DragStarted -= new DragStartedEventHandler(this.thumbDragThumb_DragStarted);
                this.sinkDragThumb.DragCompleted -= new DragCompletedEventHandler(this.thumbDragThumb_DragCompleted);
                this.adornerCanvas.Children.Remove(this.sinkDragThumb);
            }

            // The source thumb is added before the segment thumbs and the sink thumb after them.
            // Later children of a Canvas draw on top, so the sink thumb sits above any segment
            // thumb at the same spot.
            this.sourceDragThumb = new Thumb();
            Canvas.SetLeft(this.sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.X);
            Canvas.SetTop(this.sourceDragThumb, connection.connVMod.AnchorPositionSourcePt.Y);
            this.adornerCanvas.Children.Add(this.sourceDragThumb);
            if (connectionAdornerThumbStyle != null)
                this.sourceDragThumb.Style = connectionAdornerThumbStyle;
            this.sourceDragThumb.DragDelta += new DragDeltaEventHandler(this.thumbDragThumb_DragDelta);
            this.sourceDragThumb.DragStarted += new DragStartedEventHandler(this.thumbDragThumb_DragStarted);
            this.sourceDragThumb.DragCompleted += new DragCompletedEventHandler(this.thumbDragThumb_DragCompleted);

           repositionDragThumbs = new List<Thumb>();
            // The map is replaced rather than cleared, matching the new thumb list built in the
            // loop below.
            ThumbToDetour = new Dictionary<Thumb, Point>();
            Point startPoint;
            // The start point followed by the polyline points, with every repeated point dropped
            // by Contains, not only consecutive repeats.
            PolyLineSegment myPL = connection.connVMod.PathGeometryPG.Figures[0].Segments[0] as PolyLineSegment;
            startPoint = connection.connVMod.PathGeometryPG.Figures[0].StartPoint;
            List<Point> pointss = new List<Point>();
            pointss.Add(startPoint);
            foreach (Point thisP in myPL.Points)
            {
                if (!pointss.Contains(thisP))
                    pointss.Add(thisP);
            }
            // Detours is rebuilt from scratch here, so any detour edits not yet written back into
            // PathGeometryPG are lost on each rebuild.
            connection.connVMod.Detours = new List<Point>();
            
            // Example: points (0,0), (100,0), (100,60). The first segment is horizontal, giving an
            // "NS" thumb at (50,0). The second is vertical, giving a "WE" thumb at (100,30).
            // Detours becomes (50,0), (100,0), (100,30), (100,60).
            for (int x = 0; x < pointss.Count-1; x++)
            {
                Point pT = pointss[x];
                Point nP = pointss[x + 1];
                Point newDetour = new Point();
                Thumb dragRS = new Thumb();
                if (pT.X < nP.X && pT.Y == nP.Y)
                {
                    // Half the span added to the left end gives the midpoint. The mirrored formula
                    // for right-to-left segments at the next check yields the same midpoint.
                    double newX = ((nP.X - pT.X) / 2) + pT.X;
                    newDetour = new Point(newX, pT.Y);
                    if (ReshapeAdornerThumbStyleNS != null)
                    {
                        dragRS.Style = ReshapeAdornerThumbStyleNS;
                        dragRS.Tag = "NS";
                    }
                }
                if (pT.X > nP.X && pT.Y == nP.Y)
                {
                    double newX = (pT.X - ((pT.X - nP.X) / 2));
                    newDetour = new Point(newX, pT.Y);
                    if (ReshapeAdornerThumbStyleNS != null)
                    {
                        dragRS.Style = ReshapeAdornerThumbStyleNS;
                        dragRS.Tag = "NS";
                    }
                }
                if (pT.Y < nP.Y  && pT.X == nP.X)
                {
                    double newY = ((nP.Y - pT.Y) / 2) + pT.Y;
                    newDetour = new Point(pT.X, newY);
                    if (ReshapeAdornerThumbStyleWE != null)
                    {
                        dragRS.Style = ReshapeAdornerThumbStyleWE;
                        dragRS.Tag = "WE";
                    }
                }
                if (pT.Y > nP.Y && pT.X == nP.X)
                {
                    double newY = pT.Y - ((pT.Y - nP.Y) / 2);
                    newDetour = new Point(pT.X, newY);
                    if (ReshapeAdornerThumbStyleWE != null)
                    {
                        dragRS.Style = ReshapeAdornerThumbStyleWE;
                        dragRS.Tag = "WE";
                    }
                }
                // A thumb is kept only when its Style equals one of the two reshape styles. It is
                // then placed at the midpoint, wired to the reshape handlers and recorded in
                // ThumbToDetour.
                if (dragRS.Style == ReshapeAdornerThumbStyleNS || dragRS.Style == ReshapeAdornerThumbStyleWE)
                {
                    Canvas.SetLeft(dragRS, newDetour.X);
                    Canvas.SetTop(dragRS, newDetour.Y);
                    adornerCanvas.Children.Add(dragRS);
                    dragRS.DragDelta += new DragDeltaEventHandler(this.reshapeDragThumb_DragDelta);
                    dragRS.DragStarted += new DragStartedEventHandler(this.reshapeDragThumb_DragStarted);
                    dragRS.DragCompleted += new DragCompletedEventHandler(this.reshapeDragThumb_DragCompleted);
                    repositionDragThumbs.Add(dragRS);
                    ThumbToDetour.Add(dragRS, newDetour);
                    if (!connection.connVMod.Detours.Contains(newDetour))
                    {
                        connection.connVMod.Detours.Add(newDetour);
                    }
                }
                // The segment's end point is added to Detours after its midpoint unless the
                // midpoint equals the segment start. Contains keeps a shared corner from being
                // added twice.
                if ((pT.X != newDetour.X || pT.Y != newDetour.Y))
                {
                    if (!connection.connVMod.Detours.Contains(nP))
                    {
                        connection.connVMod.Detours.Add(nP);
                    }
                }
            }

            // The sink thumb is rebuilt last and placed at the sink anchor. It shares the same
            // three handlers as the source thumb.
            this.sinkDragThumb = new Thumb();
            Canvas.SetLeft(this.sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.X);
            Canvas.SetTop(this.sinkDragThumb, connection.connVMod.AnchorPositionSinkPt.Y);
            this.adornerCanvas.Children.Add(this.sinkDragThumb);
            if (connectionAdornerThumbStyle != null)
                this.sinkDragThumb.Style = connectionAdornerThumbStyle;
            this.sinkDragThumb.DragDelta += new DragDeltaEventHandler(this.thumbDragThumb_DragDelta);
            this.sinkDragThumb.DragStarted += new DragStartedEventHandler(this.thumbDragThumb_DragStarted);
            this.sinkDragThumb.DragCompleted += new DragCompletedEventHandler(this.thumbDragThumb_DragCompleted);
        }

        /// <summary>
        /// Routes from the stationary connector to the pointer through
        /// PathFinder.GetConnectionLine. A connector under the pointer supplies the end
        /// orientation, and otherwise the dragged connector's own orientation is used. The first
        /// returned point becomes the figure start and the rest become one polyline. An empty route
        /// gives an empty geometry.
        /// </summary>
        private PathGeometry UpdatePathGeometry(Point position)
        {
            PathGeometry geometry = new PathGeometry();
            ConnectorOrientation fillOrientation;
            if (this.HitConnector != null)
                fillOrientation = this.HitConnector.conVMod.Orientation;
            else
            {
                fillOrientation = this.dragConnector.conVMod.Orientation;
            }
            List<Point> linePoints = PathFinder.GetConnectionLine(this.fixConnector.conVMod.GetInfo(connection.connVMod.SourceArrowSymbolAS), position, fillOrientation);
            if (linePoints.Count > 0)
            {
                PathFigure figure = new PathFigure();
                figure.StartPoint = linePoints[0];
                linePoints.Remove(linePoints[0]);
                figure.Segments.Add(new PolyLineSegment(linePoints, true));
                geometry.Figures.Add(figure);
            }

            return geometry;
        }

        /// <summary>
        /// Routes from the stationary connector to the dragged connector through the current
        /// detours, with the dragged segment's detour replaced by the snapped pointer. It also
        /// writes that new point into connVMod.Detours and ThumbToDetour, so later DragDelta calls
        /// find it again.
        /// </summary>
        private PathGeometry UpdatePathGeometryReshape(Point position, Thumb thisT)
        {
            PathGeometry geometry = new PathGeometry();
            ConnectorOrientation fillOrientation;
            if (this.HitConnector != null)
                fillOrientation = this.HitConnector.conVMod.Orientation;
            else if (this.dragConnector.conVMod != null)
                fillOrientation = this.dragConnector.conVMod.Orientation;
            else
            {
                // Fallback orientation from the vector between the two connectors, taken from the
                // larger axis. For example, a stationary end at (200,100) and a dragged end at
                // (50,120) give dx 150 and dy -20, so Left. Equal magnitudes give None.
                double myDx = this.fixConnector.conVMod.PositionPt.X - this.dragConnector.conVMod.PositionPt.X;
                double myDy = this.fixConnector.conVMod.PositionPt.Y - this.dragConnector.conVMod.PositionPt.Y;
                if (myDx > 0 && Math.Abs(myDy) < Math.Abs(myDx))
                {
                    fillOrientation = ConnectorOrientation.Left;
                }
                else if (myDx < 0 && Math.Abs(myDy) < Math.Abs(myDx))
                {
                    fillOrientation = ConnectorOrientation.Right;
                }
                else if (myDy > 0 && Math.Abs(myDx) < Math.Abs(myDy))
                {
                    fillOrientation = ConnectorOrientation.Top;
                }
                else if (myDy < 0 && Math.Abs(myDx) < Math.Abs(myDy))
                {
                    fillOrientation = ConnectorOrientation.Bottom;
                }
                else
                {
                    fillOrientation = ConnectorOrientation.None;
                }
            }
            

            // A working copy, so the pointer can be appended for routing without adding it to
            // connVMod.Detours.
            List<Point> detourList = new List<Point>();
            foreach (Point p in connection.connVMod.Detours)
            {
                detourList.Add(p);
            }
            // Snapping before storing keeps Detours and ThumbToDetour holding grid points, and the
            // value lookups on the next DragDelta depend on that.
            position = SnapToGrid(position);
            if (detourList.Count > 0)
            {
                if (detourList.Contains(ThumbToDetour[thisT]))
                {
                    detourList[detourList.IndexOf(ThumbToDetour[thisT])] = position;
                    connection.connVMod.Detours[connection.connVMod.Detours.IndexOf(ThumbToDetour[thisT])] = position;
                    ThumbToDetour[thisT] = position;
                }
                // When the thumb's point was replaced above, the position is already in the copy.
                // The pointer is therefore appended only when the thumb's point was not found.
                if (!detourList.Contains(position))
                {
                    detourList.Add(position);
                }
            }
            else if (!detourList.Contains(position))
            {
                detourList.Add(position);
            }


            List<Point> linePoints = PathFinder.GetConnectionLineWithDetours(fixConnector.conVMod.GetInfo(connection.connVMod.SourceArrowSymbolAS), detourList, dragConnector.conVMod.GetInfo(connection.connVMod.SinkArrowSymbolAS), fillOrientation);
            if (linePoints.Count > 0)
            {
                // Every route point is snapped to the grid, including the ones PathFinder produced
                // at the connector ends.
                for (int x=0;x<linePoints.Count;x++)
                {
                    linePoints[x] =  SnapToGrid(linePoints[x]);
                }
                PathFigure figure = new PathFigure();
                figure.StartPoint = linePoints[0];
                linePoints.Remove(linePoints[0]);
                figure.Segments.Add(new PolyLineSegment(linePoints, true));
                geometry.Figures.Add(figure);
            }

            if (detourList.Count > 0)
            {
                // cleanupPaths runs on the preview only when there were detours. The committed
                // geometry passes through it again in reshapeDragThumb_DragCompleted.
                geometry = this.connection.connVMod.cleanupPaths(geometry);
            }

            return geometry;
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of the grid size, with an exact half
        /// rounding down, then adds b to both axes. Grid sizes are first rounded to whole numbers
        /// by Convert.ToInt32. With a grid of 10, X 23 gives remainder 3, goes down to 20 and
        /// returns 22. X 27 goes up to 30 and returns 32. X -3 keeps its sign under %, goes to 0
        /// and returns 2.
        /// </summary>
        private Point SnapToGrid(Point element)
        {
            Size mysgs = designerCanvas.GetSnapGridSize();
            double b = 2;
            int wid = Convert.ToInt32(mysgs.Width);
            int heigh = Convert.ToInt32(mysgs.Height);
            double xval = element.X % wid;
            double yval = element.Y % heigh;
            if (xval <= wid / 2.0)
                xval *= -1;
            else
                xval = wid - xval;

            if (yval <= heigh / 2.0)
                yval *= -1;
            else
                yval = heigh - yval;
            xval = xval + element.X;
            yval = yval + element.Y;
            element.X = xval + b;
            element.Y = yval + b;
            return element;
        }
        /// <summary>
        /// Finds the deepest element under the point and climbs its visual parents. The first
        /// Connector found is recorded. On reaching a DesignerItem, that item is recorded,
        /// HitConnector is cleared unless a connector was found beneath it, and the method returns.
        /// Climbing to a DesignerCanvas, to the stationary connector's own item, or past the root
        /// clears both results, so pointing at the stationary end's item counts as no hit.
        /// </summary>
        private void HitTesting(Point hitPoint)
        {
            bool hitConnection = false;
            DependencyObject hitObject = designerCanvas.InputHitTest(hitPoint) as DependencyObject;
            // The type test is an exact match, so a subclass of DesignerCanvas does not stop the
            // climb. A null fixConnector, or one whose parent item is null, never matches the
            // middle condition.
            while (hitObject != null && (this.fixConnector == null || hitObject != this.fixConnector.conVMod.ParentDesignerItemDI) && hitObject.GetType() != typeof(DesignerCanvas))
            {

                if (hitObject is View.DesignerCanvas.Connector)
                {
                    this.HitConnector = hitObject as View.DesignerCanvas.Connector;
                    hitConnection = true;
                }
                if (hitObject is DesignerItem)
                {
                    this.HitDesignerItem = hitObject as DesignerItem;
                    if (!hitConnection)
                        this.HitConnector = null;
                    return;
                }
                hitObject = VisualTreeHelper.GetParent(hitObject);
            }
            this.HitConnector = null;
            this.HitDesignerItem = null;
        }

        #endregion
    }
}
