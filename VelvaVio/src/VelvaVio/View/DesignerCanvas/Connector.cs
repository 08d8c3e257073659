/*
 * A WPF control that marks one attachment point on a designer item and keeps its state in a
 * ConnectorVM created with it. After each layout pass it finds the nearest enclosing
 * DesignerCanvas and stores its own centre, in that canvas's coordinates, as the view model's
 * position. When its data context is a DesignerItem, that item becomes the view model's parent.
 * Left-button presses and mouse moves are handed to static ConnectorVM handlers together with that
 * canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelvaVio.View.DesignerCanvas
{
    public class Connector : Control
    {
        #region private members
                public ViewModel.ConnectorVM conVMod;
        #endregion
        #region public properties        
        public VelvaVio.ViewModel.Base.ConnectorOrientation OrientationCO
        {
            get
            {
                return conVMod.Orientation;
            }
            set
            {
                if (conVMod.Orientation != value)
                {
                    conVMod.Orientation = value;

                }
            }
        }
        #endregion 
        #region constructor
        public Connector()
        {            
            // LayoutUpdated fires after layout passes anywhere in the window, not only this
            // control's, so the stored position follows its item whenever anything moves.
            LayoutUpdated += new EventHandler(Connector_LayoutUpdated);
            conVMod = new ViewModel.ConnectorVM();
            base.DataContextChanged += new DependencyPropertyChangedEventHandler(DataContextChanged);
          
            
        }
        #endregion
        #region dependency properties
        public static readonly DependencyProperty IsDragConnectionOverProperty = DependencyProperty.Register("IsDragConnectionOver", typeof(bool), typeof(Connector), new FrameworkPropertyMetadata(false));
        public bool IsDragConnectionOver
        {
            get { return (bool)GetValue(IsDragConnectionOverProperty); }
            set { SetValue(IsDragConnectionOverProperty, value); }
        }

        #endregion

        static void DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
          var connector = (Connector)sender;

          // The "as" cast gives null when the new data context is not a DesignerItem, which clears
          // the parent.
          connector.conVMod.ParentDesignerItemDI = connector.DataContext as DesignerItem;
        }

        public void Connector_LayoutUpdated(object sender, EventArgs e)
        {
            var designer = GetDesignerCanvas(this);
                if (designer != null)
                {
                    // The centre (Width/2, Height/2) is mapped through every ancestor transform;
                    // for example, a 10×10 connector placed at canvas offset (100, 40) stores
                    // (105, 45).
                    conVMod.PositionPt = TransformToAncestor(designer).Transform(new Point(Width / 2, Height / 2));

                }
        }

        /// <summary>
        /// A parameterless form of the same update, so ForceGeometryUpdate can call it right after
        /// UpdateLayout instead of waiting for the event.
        /// </summary>
        public void Connector_LayoutUpdated()
        {
            var designer = GetDesignerCanvas(this);
            if (designer != null)
            {
                conVMod.PositionPt = TransformToAncestor(designer).Transform(new Point(Width / 2, Height / 2));

            }
        }

        private static DesignerCanvas GetDesignerCanvas(DependencyObject element)
        {
          // Walks up visual parents; the result is null when the connector is not inside a canvas,
          // and the stored position is then left as it was.
          while (element != null && !(element is DesignerCanvas))
            element = VisualTreeHelper.GetParent(element);

          return element as DesignerCanvas;
        }

        #region events
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
          base.OnMouseLeftButtonDown(e);
          ViewModel.ConnectorVM.OnMouseLeftButtonDown(e, GetDesignerCanvas(this));          
        }        
        protected override void OnMouseMove(MouseEventArgs e)
        {
          base.OnMouseMove(e);
          ViewModel.ConnectorVM.OnMouseMove(e , GetDesignerCanvas(this), this);
        }
        #endregion
    }
}
