/*
 * Connection is the control for a wire on a DesignerCanvas, joining two Connectors or two points,
 * and keeps its state in a ConnectionVM that every constructor creates and hands this control.
 * Changing selection toggles the view model's flag and shows or hides an adorner kept in the
 * element's adorner layer. The context menu offers Delete, Insert Junction and Insert Offpage; the
 * two insert actions reach the canvas through the sink connector's designer item and call the
 * canvas view model at the connection's ConnectorLocationPt. Once the template is applied, the
 * branch connector inside the decorator template is linked back to this connection, and
 * unloadConnection detaches that branch before unloading the wire. Mouse presses record a drag
 * start point relative to the canvas and forward to the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using DraveZa.View.Resources;

namespace DraveZa.View.DesignerCanvas
{
    public class Connection : Control, ViewModel.DesignerCanvasVM.ISelectable
    {
        #region private properties
        private ViewModel.ConnectionVM connvmod;
        private bool isSelected;
        /// <summary>
        /// Null until ShowAdorner adds an adorner; removeAdorner clears it only when it can find an
        /// adorner layer.
        /// </summary>
        private Adorner connectionAdorner;
        public ViewModel.ConnectionVM connVMod
        {
            get { return connvmod; }
            set { if (connvmod != value) { connvmod = value; } }
        }
        #endregion
        #region constructor
        /// <summary>
        /// The connectors are assigned before makeContextMenu runs, because the menu reads SinkCt
        /// to pick its Delete target; reversing the order would build the menu without that target.
        /// </summary>
        public Connection(Connector source, Connector sink)
        {            
            connVMod = new ViewModel.ConnectionVM(this);
            connVMod.SourceCt = source;
            connVMod.SinkCt = sink;
            this.ContextMenu = makeContextMenu();
        }

        public Connection(Connector source, Connector sink, bool hide)
        {
            connVMod = new ViewModel.ConnectionVM(this);
            connVMod.SourceCt = source;
            connVMod.SinkCt = sink;
            connVMod.HideConnection = hide;
            this.ContextMenu = makeContextMenu();
        }
        /// <summary>
        /// Only the anchor positions are set here and no connector is assigned, so the menu is
        /// built without a sink.
        /// </summary>
        public Connection(Point source, Point sink)
        {            
            connVMod = new ViewModel.ConnectionVM(this);
            this.connVMod.AnchorPositionSourcePt = source;
            this.connVMod.AnchorPositionSinkPt = sink;            
            this.ContextMenu = makeContextMenu();
        }
        #endregion
        #region ISelectable Members        
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // The guard calls toggleIsSelected only on a real change, so assigning the same
                // value twice does not flip the view model's flag out of step with isSelected.
                if (isSelected != value)
                {
                    isSelected = value;
                        connVMod.toggleIsSelected();
                    if (isSelected) ShowAdorner();
                    else HideAdorner();
                }
            }
        }
        #endregion
        private void ShowAdorner()
        {
            // The adorner is rebuilt from the current path, so the previous one leaves the layer.
            removeAdorner();
            var designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            var layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                connectionAdorner = new ViewModel.Adorners.ConnectionAdorner(designer, this);
                layer.Add(connectionAdorner);
               
            }
            // When no layer was found, removeAdorner left any earlier adorner in place, and this
            // line makes that one visible again.
            if (connectionAdorner != null) connectionAdorner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The adorner is only hidden, not removed, so it stays in the layer until the next
        /// ShowAdorner or removeAdorner call.
        /// </summary>
        internal void HideAdorner()
        {
            if (connectionAdorner != null) connectionAdorner.Visibility = Visibility.Hidden;
        }
        private ContextMenu makeContextMenu()
        {
            ContextMenu putemup = new ContextMenu();
            MenuItem delete = new MenuItem();
            putemup.Items.Add(delete);
            delete.Header = "Delete";
            delete.Command = ApplicationCommands.Delete;            
            // The canvas is reached through the sink connector's designer item, whose item must be
            // a direct child of a DesignerCanvas, or this cast throws. A wire anchored to points
            // has no sink, and its Delete routes from the focused element.
            if (connVMod.SinkCt != null)
            {
                DesignerCanvas root = (DesignerCanvas)connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                delete.CommandTarget = root;
            }

            MenuItem insertJoiner = new MenuItem();
            putemup.Items.Add(insertJoiner);
            insertJoiner.Header = "Insert Junction";
            insertJoiner.Click += new RoutedEventHandler(InsertJoiner_Click);

            MenuItem insertOffpage = new MenuItem();
            putemup.Items.Add(insertOffpage);
            insertOffpage.Header = "Insert Offpage";
            insertOffpage.Click += new RoutedEventHandler(InsertOffpage_Click);
            return putemup;
        }

        /// <summary>
        /// Does nothing for a wire with no sink; otherwise the canvas view model inserts a junction
        /// at the connection's ConnectorLocationPt, with the same canvas passed as the target.
        /// </summary>
        private void InsertJoiner_Click(object sender, RoutedEventArgs e)
        {
            if (connVMod.SinkCt == null)
                return;
            DesignerCanvas root = (DesignerCanvas)connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
            Point clickpoint = connvmod.ConnectorLocationPt;
            root.canVMod.insertJunctionAtPoint(this,connvmod.ConnectorLocationPt, root);
        }
        /// <summary>
        /// Same route as InsertJoiner_Click, but inserts an off-page connector instead of a
        /// junction.
        /// </summary>
        private void InsertOffpage_Click(object sender, RoutedEventArgs e)
        {
            if (connVMod.SinkCt == null)
                return;
            DesignerCanvas root = (DesignerCanvas)connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
            Point clickpoint = connvmod.ConnectorLocationPt;
            root.canVMod.insertOffpageAtPoint(this, connvmod.ConnectorLocationPt, root);
        }

        /// <summary>
        /// The template must contain PART_ConnectorDec, whose own template must contain
        /// BranchConnector. ApplyTemplate on the decorator is needed so that inner template is
        /// built before FindName looks in it. The branch connector is then flagged as a connection
        /// connector and pointed back at this wire.
        /// </summary>
        public override void OnApplyTemplate()
        {  
            base.OnApplyTemplate();
            Control decorator = Template.FindName("PART_ConnectorDec",this) as Control;
            decorator.ApplyTemplate();
            Connector conn = decorator.Template.FindName("BranchConnector", decorator) as Connector;
            conn.conVMod.isConnectionConnector = true;
            conn.conVMod.branchConnection = this;
        }


        /// <summary>
        /// Walks up the visual tree until it finds a DesignerCanvas; returns null when the root is
        /// passed without finding one.
        /// </summary>
        private static DesignerCanvas GetDesignerCanvas(DependencyObject element)
        {
          while (element != null && !(element is DesignerCanvas))
            element = VisualTreeHelper.GetParent(element);

          return element as DesignerCanvas;
        }

        /// <summary>
        /// The branches on the decorator's connector are unloaded first, then the wire itself. A
        /// control whose template was never applied has no decorator, so only the view model unload
        /// runs.
        /// </summary>
        public void unloadConnection()
        {            
            if (this.Template != null)
            {
                Control decorator = this.Template.FindName("PART_ConnectorDec", this) as Control;
                decorator.ApplyTemplate();
                Connector branchCon = decorator.Template.FindName("BranchConnector", decorator) as Connector;
                connVMod.unloadBranches(branchCon);
            }
            connVMod.unloadConnection(this);
        }

        public void removeAdorner()
        {
            if (connectionAdorner != null)
            {
                var designer = VisualTreeHelper.GetParent(this);
                var layer = AdornerLayer.GetAdornerLayer(this);

                if (layer != null)
                {
                    layer.Remove(connectionAdorner);
                    connectionAdorner = null;
                }
                
            }
        }

        #region events

        /// <summary>
        /// The start point is recorded and the press marked handled only when the direct visual
        /// parent is a DesignerCanvas.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
         
          var canvas = VisualTreeHelper.GetParent(this) as DesignerCanvas;
          if (canvas != null)
          {
            connVMod.dragStartPoint = e.GetPosition(canvas);
            e.Handled = true;
          }
        }

        /// <summary>
        /// Records the press position before the base call and leaves the event unhandled, so it
        /// keeps routing.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var canvas = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (canvas != null)
            {
                connVMod.dragStartPoint = e.GetPosition(canvas);
            }
            base.OnMouseRightButtonDown(e);

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            connVMod.OnMouseMove(this, e);
        }

        /// <summary>
        /// Forwards to the view model without calling the base implementation.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {  
          connVMod.OnMouseDown(this, e);
        }
        #endregion

    }
}
