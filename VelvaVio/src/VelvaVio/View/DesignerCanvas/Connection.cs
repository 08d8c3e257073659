/*
 * A connection control drawn between two connectors, or between two fixed anchor points, on a
 * DesignerCanvas. Its endpoints and state live in a ConnectionVM that each constructor creates
 * with a back-reference to the control. Selection changes are passed to the view model and shown
 * through a ConnectionAdorner in the adorner layer. Mouse input is either recorded as a drag start
 * in canvas coordinates or forwarded to the view model. The template must supply a connector
 * decorator whose BranchConnector gets this connection as its branch source, and unloadConnection
 * detaches those branches before the connection itself.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.ViewModel;
using VelvaVio.ViewModel.Adorners;

namespace VelvaVio.View.DesignerCanvas
{
    public class Connection : Control, ViewModel.DesignerCanvasVM.ISelectable
    {
        /// <summary>
        /// Backing field for connVMod; the click handlers read it directly, while other members go
        /// through the property.
        /// </summary>
        ConnectionVM connvmod;

        public ConnectionVM connVMod
        {
            get
            {
                return connvmod;
            }
            set
            {
                if (connvmod != value)
                {
                    connvmod = value;
                }
            }
        }

        /// <summary>
        /// The view model has to exist before the endpoints are assigned on it; the context menu is
        /// built last.
        /// </summary>
        public Connection(Connector source, Connector sink)
        {
            connVMod = new ConnectionVM(this);
            this.connVMod.SourceCt = source;
            this.connVMod.SinkCt = sink;
            this.ContextMenu = makeContextMenu();
        }

        /// <summary>
        /// Same as the two-connector constructor, but also passes the hide flag to the view model's
        /// HideConnection.
        /// </summary>
        public Connection(Connector source, Connector sink, bool hide)
        {
            connVMod = new ConnectionVM(this);
            this.connVMod.SourceCt = source;
            this.connVMod.SinkCt = sink;
            this.connVMod.HideConnection = hide;
            this.ContextMenu = makeContextMenu();
        }

        /// <summary>
        /// Point-based variant: only anchor positions are set, and SourceCt and SinkCt are not
        /// assigned here; the insert handlers return early whenever SinkCt is null.
        /// </summary>
        public Connection(Point source, Point sink)
        {
            connVMod = new ConnectionVM(this);
            this.connVMod.AnchorPositionSourcePt = source;
            this.connVMod.AnchorPositionSinkPt = sink;
            this.ContextMenu = makeContextMenu();
        }

        bool isSelected;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Only a real change reaches toggleIsSelected and the adorner, so assigning the
                // same value again has no effect.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.connVMod.toggleIsSelected();

                    if (this.isSelected)
                    {
                        this.ShowAdorner();
                    }
                    else
                    {
                        this.HideAdorner();
                    }
                }
            }
        }

        Adorner connectionAdorner;
        /// <summary>
        /// Each call takes the previous adorner out of the layer, then builds a new one from the
        /// current path and adds it. HideAdorner only hides it; removeAdorner is what detaches it.
        /// </summary>
        private void ShowAdorner()
        {
            // Clearing the old adorner first keeps repeated calls from stacking adorners in the
            // layer; designer is null when the visual parent is not a DesignerCanvas, and it is
            // passed on as is.
            this.removeAdorner();
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer != null)
            {
                this.connectionAdorner = new ConnectionAdorner(designer, this);
                adornerLayer.Add(this.connectionAdorner);
            }

            // If no adorner layer was found, an adorner kept from an earlier call is still made
            // visible here, because removeAdorner only clears the field when it finds a layer.
            if (this.connectionAdorner != null)
            {
                this.connectionAdorner.Visibility = Visibility.Visible;
            }
        }

        internal void HideAdorner()
        {
            if (this.connectionAdorner != null)
            {
                this.connectionAdorner.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Built once per connection in the constructors. Delete raises ApplicationCommands.Delete,
        /// while the two insert items call this control's click handlers.
        /// </summary>
        private ContextMenu makeContextMenu()
        {
            ContextMenu menu = new ContextMenu();

            MenuItem deleteItem = new MenuItem();
            menu.Items.Add(deleteItem);
            deleteItem.Header = "Delete";
            deleteItem.Command = ApplicationCommands.Delete;
            // CommandTarget is set only if the control already has a parent when the menu is
            // built, and that parent must then be a DesignerCanvas for the cast to succeed.
            if (Parent != null)
            {
                deleteItem.CommandTarget = (DesignerCanvas)Parent;
            }

            MenuItem insertJoin = new MenuItem();
            menu.Items.Add(insertJoin);
            insertJoin.Header = "Insert Junction";
            insertJoin.Click += InsertJoiner_Click;

            MenuItem insertOffpage = new MenuItem();
            menu.Items.Add(insertOffpage);
            insertOffpage.Header = "Insert Offpage";
            insertOffpage.Click += InsertOffpage_Click;

            return menu;
        }

        /// <summary>
        /// The canvas is reached through the sink connector's parent designer item rather than
        /// through this control's own parent, so a sink is required; the junction is placed at the
        /// view model's ConnectorLocationPt.
        /// </summary>
        void InsertJoiner_Click(object sender, RoutedEventArgs e)
        {
            if (this.connVMod.SinkCt == null)
                return;
            DesignerCanvas designer = (DesignerCanvas)this.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
            designer.canVMod.insertJunctionAtPoint(this, this.connvmod.ConnectorLocationPt, designer);
        }

        /// <summary>
        /// Same lookup as InsertJoiner_Click, but inserts an off-page connector instead.
        /// </summary>
        void InsertOffpage_Click(object sender, RoutedEventArgs e)
        {
            if (this.connVMod.SinkCt == null)
                return;
            DesignerCanvas designer = (DesignerCanvas)this.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
            designer.canVMod.insertOffpageAtPoint(this, this.connvmod.ConnectorLocationPt, designer);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // ApplyTemplate is forced on the decorator so that its BranchConnector exists before
            // the lookup; both FindName results are used without null checks, so the template must
            // supply PART_ConnectorDec and BranchConnector.
            Control conDec = this.Template.FindName("PART_ConnectorDec", this) as Control;
            conDec.ApplyTemplate();
            Connector cntBranch = conDec.Template.FindName("BranchConnector", conDec) as Connector;
            cntBranch.conVMod.isConnectionConnector = true;
            cntBranch.conVMod.branchConnectionSource = this;
        }

        /// <summary>
        /// Walks up the visual tree until it reaches a DesignerCanvas; returns null when there is
        /// none above the element, or when element itself is null.
        /// </summary>
        private static DesignerCanvas GetDesignerCanvas(DependencyObject element)
        {
            while (element != null && !(element is DesignerCanvas))
                element = VisualTreeHelper.GetParent(element);

            return element as DesignerCanvas;
        }

        /// <summary>
        /// Branches on the decorator's BranchConnector are unloaded before the connection itself;
        /// with no template or decorator, only the connection is unloaded. cntBranch is passed to
        /// unloadBranches even if the lookup returned null.
        /// </summary>
        public void unloadConnection()
        {
            if (this.Template != null)
            {
                Control conDec = this.Template.FindName("PART_ConnectorDec", this) as Control;
                if (conDec != null)
                {
                    conDec.ApplyTemplate();

                    Connector cntBranch = conDec.Template.FindName("BranchConnector", conDec) as Connector;
                    this.connVMod.unloadBranches(cntBranch);
                }
            }

            this.connVMod.unloadConnection(this);
        }


        /// <summary>
        /// The field is cleared only after a successful removal, so with no adorner layer the
        /// reference is kept.
        /// </summary>
        public void removeAdorner()
        {
            if (this.connectionAdorner != null)
            {
                DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(this.connectionAdorner);
                    this.connectionAdorner = null;
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

            if (designer != null)
            {
                // The drag start is stored in canvas coordinates, and marking the event handled
                // stops it from bubbling further up to the canvas.
                this.connVMod.dragStartPoint = new Nullable<Point>(e.GetPosition(designer));
                e.Handled = true;
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

            if (designer != null)
            {
                // Unlike the left button, the event is left unhandled here, and base handling runs
                // after the start point is recorded.
                this.connVMod.dragStartPoint = new Nullable<Point>(e.GetPosition(designer));
            }
            base.OnMouseRightButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.connVMod.OnMouseMove(this, e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The base implementation is not called; mouse-down handling beyond the
            // button-specific overrides is left entirely to the view model.
            this.connVMod.OnMouseDown(this, e);
        }
    }
}
