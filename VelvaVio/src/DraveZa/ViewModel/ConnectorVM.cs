/*
 * Holds a connector's position, placement fraction, connection list and owning designer item in a
 * ConnectorModel, and exposes them as properties. GetInfo builds the ConnectorInfo that describes
 * where the connector sits. When an owning item is set, it uses that item's canvas placement and
 * size. Otherwise it uses the connector's own point with a 1x1 size. The static mouse handlers
 * share one drag start point across all connectors. OnMouseLeftButtonDown must record that point
 * before OnMouseMove, with the button still held, adds a ConnectorAdorner to the canvas.
 */
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.Base;
using DraveZa.ViewModel.Commands;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using DraveZa.ViewModel.Adorners;

namespace DraveZa.ViewModel
{
    public class ConnectorVM : ViewModelBase
    {
        /// <summary>
        /// Static, so one pending drag is shared by every connector; null means no drag has
        /// started.
        /// </summary>
        private static Point? dragStartPoint = null;
        public DraveZa.View.DesignerCanvas.Connection branchConnection = null;
        public bool isConnectionConnector = false;
        public ConnectorOrientation Orientation { get; set; }
        public double ConnectorLocationFractionDB
        {
            get { return conMod.ConnectorLocationFraction; }
            set { conMod.ConnectorLocationFraction = value; }
        }
        /// <summary>
        /// Every property below reads and writes this model, so the view model keeps no separate
        /// copy of these values.
        /// </summary>
        ConnectorModel conMod = new ConnectorModel();
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectorVM()
            : base()
        {
            // Build model
            conMod = new ConnectorModel();
        }
        /// <summary>
        /// Get the location/orientation information for this connector.
        /// </summary>
        /// <returns>ConnectorInfo object containing the information</returns>
        public ConnectorInfo GetInfo()
        {
            ConnectorInfo info = new ConnectorInfo();
            // Canvas.GetLeft and GetTop return NaN if the item was never placed, and ActualWidth
            // and ActualHeight are 0 before layout, so those values pass straight into the info.
            if (ParentDesignerItemDI != null) // Typical type connector
            {
                info.DesignerItemLeft = Canvas.GetLeft(ParentDesignerItemDI);
                info.DesignerItemTop = Canvas.GetTop(ParentDesignerItemDI);
                info.DesignerItemSize = new Size(ParentDesignerItemDI.ActualWidth, ParentDesignerItemDI.ActualHeight);
                info.Orientation = this.Orientation;
                info.Symbol = ArrowSymbol.None;
                info.Position = this.PositionPt;
            }
            else // Standalone connector, isn't bound to anything
            {
                // A connector with no owning item is treated as a 1x1 box at its own point, so a
                // position of (40, 25) yields left 40, top 25 and size 1x1.
                info.DesignerItemLeft = this.PositionPt.X; // Absolute
                info.DesignerItemTop = this.PositionPt.Y; // Absolute 
                info.DesignerItemSize = new Size(1.0, 1.0); // Fake dimensions   
                info.Orientation = this.Orientation;
                info.Symbol = ArrowSymbol.None;
                info.Position = this.PositionPt;
            }

            return info;
        }
        /// <summary>
        /// Get the location/orientation information for this connector.
        /// </summary>
        /// <param name="Symbol">The arrow symbol to use with this connector.</param>
        /// <returns>ConnectorInfo object containing the information</returns>
        public ConnectorInfo GetInfo(ArrowSymbol Symbol)
        {
            ConnectorInfo info = new ConnectorInfo();
            if (ParentDesignerItemDI != null) // Typical type connector
            {
                info.DesignerItemLeft = Canvas.GetLeft(ParentDesignerItemDI);
                info.DesignerItemTop = Canvas.GetTop(ParentDesignerItemDI);
                info.DesignerItemSize = new Size(ParentDesignerItemDI.ActualWidth, ParentDesignerItemDI.ActualHeight);
                info.Orientation = this.Orientation;
                info.Symbol = Symbol;
                info.Position = this.PositionPt;
            }
            else // Standalone connector, isn't bound to anything
            {
                info.DesignerItemLeft = this.PositionPt.X; // Absolute
                info.DesignerItemTop = this.PositionPt.Y; // Absolute 
                info.DesignerItemSize = new Size(1.0, 1.0); // Fake dimensions   
                info.Orientation = this.Orientation;
                info.Symbol = Symbol;
                info.Position = this.PositionPt;
            }

            return info;
        }

        /// <summary>
        /// Position for this connector
        /// </summary>
        public Point PositionPt
        {
            get
            {
                return conMod.Position;
            }
            set
            {
                // Skipping equal values stops redundant notifications; listeners must watch the
                // name "Position", not "PositionPt".
                if (conMod.Position != value)
                {
                    conMod.Position = value;
                    RaisePropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// List containing the connections to this connector
        /// </summary>
        public List<DraveZa.View.DesignerCanvas.Connection> ConnectionsLt
        {
            get
            {
                // The model's list is returned with no copy made here, so callers that add or
                // remove entries change this connector's connections.
                return conMod.Connections;
            }
        }

        /// <summary>
        /// Reference to the designer item that owns this connector.
        /// </summary>
        public DesignerItem ParentDesignerItemDI
        {
            get
            {
                return conMod.ParentDesignerItem;
            }
            set
            {
                conMod.ParentDesignerItem = value;
            }
        }


        /// <summary>
        /// The start point is relative to the canvas. Handled stays false so the press keeps
        /// routing to other handlers. A null canvas records nothing.
        /// </summary>
        public static void OnMouseLeftButtonDown(MouseButtonEventArgs e, DraveZa.View.DesignerCanvas.DesignerCanvas canvas)
        {
            if (canvas != null)
            {
                dragStartPoint = new Point?(e.GetPosition(canvas));
                e.Handled = false;
            }
        }
        public static void OnMouseMove(MouseEventArgs e, DraveZa.View.DesignerCanvas.DesignerCanvas canvas, Connector connector)
        {
            // Moving without the left button cancels any recorded start, so a later move cannot
            // create an adorner without a new press.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStartPoint = null;
            }
            // There is no distance threshold, so any move after the press starts the drag. Marking
            // the event handled stops it from routing further.
            if (dragStartPoint.HasValue)
            {
                createConnectorAdorner(canvas, connector);
                e.Handled = true;
            }
        }
        /// <summary>
        /// If the canvas is null or has no adorner layer above it, nothing is added and no error is
        /// raised.
        /// </summary>
        public static void createConnectorAdorner(DraveZa.View.DesignerCanvas.DesignerCanvas canvas, Connector connector)
        {
            if (canvas != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(canvas);
                if (layer != null)
                {
                    ConnectorAdorner adorner = new ConnectorAdorner(canvas, connector);
                    if (adorner != null){ layer.Add(adorner); }
                }
            }
        }
    }
}
