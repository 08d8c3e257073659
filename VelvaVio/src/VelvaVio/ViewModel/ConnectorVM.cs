/*
 * Holds the view-model for one connection point on the designer canvas, backed by a ConnectorModel
 * that stores its position, location fraction, parent item and connections, with each property
 * reading or writing through that model. GetInfo turns the current state into a ConnectorInfo
 * snapshot that describes the owning item's box, orientation and arrow symbol. The static mouse
 * handlers share one dragStartPoint across all connectors. A left-button press records that point,
 * and a later move with the button still held adds a ConnectorAdorner to the canvas's adorner
 * layer.
 */
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Adorners;
using VelvaVio.ViewModel.Base;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelvaVio.ViewModel
{
    public class ConnectorVM : ViewModelBase, INotifyPropertyChanged
    {
        public ConnectorOrientation Orientation { get; set; }

        public double ConnectorLocationFractionDB
        {
            get
            {
                return conMod.ConnectorLocationFraction;
            }
            set
            {
                conMod.ConnectorLocationFraction = value;
            }
        }

        /// <summary>
        /// Backing model for every property below; the constructor assigns a new instance again
        /// over this initializer.
        /// </summary>
        private ConnectorModel conMod = new ConnectorModel();
        public ConnectorVM()
        {
            conMod = new ConnectorModel();
        }

        /// <summary>
        /// With a parent item, the box is the parent's canvas Left/Top and rendered size, so
        /// Left/Top are NaN if the attached properties were never set. Without a parent, a 1x1 box
        /// is placed at the connector's own point, e.g. PositionPt (40,60) gives Left 40, Top 60,
        /// size 1x1. The arrow symbol is always None.
        /// </summary>
        public ConnectorInfo GetInfo()
        {
            ConnectorInfo Info = new ConnectorInfo();
            if (ParentDesignerItemDI != null)
            {
                Info.DesignerItemLeft = Canvas.GetLeft(ParentDesignerItemDI);
                Info.DesignerItemTop = Canvas.GetTop(ParentDesignerItemDI);
                Info.DesignerItemSize = new Size(ParentDesignerItemDI.ActualWidth, ParentDesignerItemDI.ActualHeight);
                Info.Orientation = this.Orientation;
                Info.Symbol = ArrowSymbol.None;
                Info.Position = PositionPt;

            }
            else
            {
                Info.DesignerItemLeft = PositionPt.X;
                Info.DesignerItemTop = PositionPt.Y;
                Info.DesignerItemSize = new Size(1, 1);
                Info.Orientation = this.Orientation;
                Info.Symbol = ArrowSymbol.None;
                Info.Position = PositionPt;
            }

            return Info;
        }
        /// <summary>
        /// Builds the same snapshot as the parameterless overload but carries the caller's arrow
        /// symbol instead of None.
        /// </summary>
        public ConnectorInfo GetInfo(ArrowSymbol Symbol)
        {
            ConnectorInfo Info = new ConnectorInfo();
            if (ParentDesignerItemDI != null)
            {
                Info.DesignerItemLeft = Canvas.GetLeft(ParentDesignerItemDI);
                Info.DesignerItemTop = Canvas.GetTop(ParentDesignerItemDI);
                Info.DesignerItemSize = new Size(ParentDesignerItemDI.ActualWidth, ParentDesignerItemDI.ActualHeight);
                Info.Orientation = this.Orientation;
                Info.Symbol = Symbol;
                Info.Position = PositionPt;

            }
            else
            {
                Info.DesignerItemLeft = PositionPt.X;
                Info.DesignerItemTop = PositionPt.Y;
                Info.DesignerItemSize = new Size(1, 1);
                Info.Orientation = this.Orientation;
                Info.Symbol = Symbol;
                Info.Position = PositionPt;
            }

            return Info;
        }
        /// <summary>
        /// Static, so one pending drag is shared by every connector; null means no press has been
        /// recorded or the drag was abandoned.
        /// </summary>
        private static Point? dragStartPoint = null;

        public Point PositionPt
        {
            get
            {
                return conMod.Position;
            }
            set
            {
                // The notification is raised only when the point actually changes, so assigning an
                // equal point is silent.
                if (conMod.Position != value)
                {
                    conMod.Position = value;
                    this.RaisePropertyChanged("Position");
                }
            }
        }

        public System.Collections.Generic.List<Connection> ConnectionsLt
        {
            get
            {
                return conMod.Connections;
            }
        }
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

        public Connection branchConnectionSource;

        public bool isConnectionConnector;



        /// <summary>
        /// Records the press in canvas coordinates and leaves the event unhandled so it keeps
        /// routing; a null canvas leaves any earlier start point in place.
        /// </summary>
        public static void OnMouseLeftButtonDown(MouseButtonEventArgs e, DesignerCanvas canvas)
        {
            if (canvas != null)
            {
                dragStartPoint = e.GetPosition(canvas);
                e.Handled = false;
            }
        }

        public static void OnMouseMove(MouseEventArgs e, DesignerCanvas canvas, Connector connector)
        {
            // if mouse button is not pressed anymore, we have missed the mouseup event (because user has released outside of canvas)
            // --> reset dragStartPoint-value so that we dont "go into drag mode" when we enter the canvas while the mouse-btn is still not pressed
            if (e.LeftButton != MouseButtonState.Pressed)
                dragStartPoint = null;
            // Only the presence of a start point is tested, not how far the mouse has moved, so
            // any move with the button held after a press starts the adorner.
            if (dragStartPoint.HasValue)
            {
                createConnectorAdorner(canvas, connector);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Does nothing when the canvas is null or has no adorner layer above it in the visual
        /// tree, because GetAdornerLayer then returns null.
        /// </summary>
        public static void createConnectorAdorner(DesignerCanvas canvas, Connector connector)
        {
            if (canvas != null)
            {
                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(canvas);
                if (layer != null)
                {
                    ConnectorAdorner adorner = new ConnectorAdorner(canvas, connector);
                    if (adorner != null)
                        layer.Add(adorner);
                }
            }
        }
    }
}
