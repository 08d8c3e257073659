using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.DesignerCanvasVM;
using ZoomAndPan;
namespace VelvaVio.ViewModel.Base
{
  /// <summary>
  /// Adorner over the designer canvas that draws a dashed rectangle while the left button is
  /// dragged. It selects the items fully inside the rectangle, or zooms the view to it on release
  /// when left Ctrl is held.
  /// </summary>
  public class RubberbandAdorner : Adorner
  {
    private Point? startPoint;
    private Point? endPoint;
    private Pen rubberbandPen;

    
     private View.DesignerCanvas.DesignerCanvas designerCanvas;
      private Border designBorder;
      private ZoomAndPanControl designZoomer;
    /// <summary>Initializes a new instance of the <see cref="RubberbandAdorner"/> class.</summary>
    /// <param name="designerCanvas">The designer canvas.</param>
    /// <param name="dragStartPoint">The drag start point.</param>
    public RubberbandAdorner(View.DesignerCanvas.DesignerCanvas designerCanvas, Point? dragStartPoint)
      : base(designerCanvas)
    {
     this.designerCanvas = designerCanvas;
                // The canvas must sit in a Border whose parent is a ZoomAndPanControl, or these
                // casts throw during construction.
                designBorder =(Border)designerCanvas.Parent;
                designZoomer = (ZoomAndPanControl)designBorder.Parent;
      this.startPoint = dragStartPoint;
      this.rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
      this.rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
    }

    /// <summary>Called when the mouse cursor moves.</summary>
    /// <param name="e">The event data.</param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // Capturing keeps moves arriving when the cursor leaves the canvas, so the rectangle still
        // follows it.
        if (!this.IsMouseCaptured) this.CaptureMouse();

        endPoint = e.GetPosition(this);
        UpdateSelection();
        InvalidateVisual();
      }
      else
      {
        // The button was released without an up event reaching here, so capture is dropped.
        if (IsMouseCaptured) ReleaseMouseCapture();
      }

      e.Handled = true;
    }

    /// <summary>Called when a <see cref="MouseUp"/> is routed via an unhandled input event. This allows derived classes to handle mouse input without attaching a handler.</summary>
    /// <param name="e">The event data.</param>
    /// <remarks>
    /// When <see cref="OnMouseLeftButtonUp" /> is overridden in a derived class, unlike attaching a
    /// <see cref="MouseUp" /> handler, the base class implementation should still be called
    /// in order to maintain the <see cref="MouseUp" /> functionality.
    ///
    /// In WPF, events do not route if the event data is marked as handled, using the
    /// <see cref="RoutedEventArgs.Handled" /> property. Performing actions in the class handler
    /// for <see cref="UIElement.MouseUp"/>, or updating the base implementation and setting
    /// <see cref="RoutedEventArgs.Handled" /> to true, will cause tunneling and bubbling events
    /// for the mouse up event to halt. Other event handlers on this object and its parents
    /// may not receive the event notification as expected.
    /// </remarks>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      if (IsMouseCaptured) ReleaseMouseCapture();
      //
      // remove this adorner from adorner layer
      //
              var adorner = AdornerLayer.GetAdornerLayer(designerCanvas);
      if (adorner != null)
        adorner.Remove(this);
     
      // Only left Ctrl zooms, and only after at least one move has set endPoint.
      if (Keyboard.IsKeyDown(Key.LeftCtrl) && startPoint.HasValue && endPoint.HasValue)
      {
          ZoomaboutSelection(startPoint, endPoint);
      };

      e.Handled = true;
    }

    private void ZoomaboutSelection(Point? startPoint, Point? endPoint)
    {
       // Rect orders the two corners, so dragging in any direction works: (50,40) and (10,10) give
       // X=10, Y=10, W=40, H=30.
       Rect adornedElementRect = new Rect(startPoint.Value,endPoint.Value);
       this.designZoomer.AnimatedZoomTo(adornedElementRect);
    }
    /// <summary>When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.</summary>
    /// <param name="dc">The drawing instructions for a specific element. This context is provided to the layout system.</param>
    protected override void OnRender(DrawingContext dc)
    {
      base.OnRender(dc);
            // without a background the OnMouseMove event would not be fired!
            // Alternative: implement a Canvas as a child of this adorner, like
            // the ConnectionAdorner does.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

      // Nothing is outlined until the first move sets endPoint.
      if (startPoint.HasValue && endPoint.HasValue)
        dc.DrawRectangle(Brushes.Transparent, this.rubberbandPen, new Rect(this.startPoint.Value, this.endPoint.Value));
        
    }

    private void UpdateSelection()
    {
      // Without left Shift, selection is rebuilt on every move; with Shift, it is added to the
      // existing selection.
      if (!Keyboard.IsKeyDown(Key.LeftShift))
        designerCanvas.SelectionService.ClearSelection();
      // startPoint must be non-null here, or Value throws.
      Rect rubberBand = new Rect(startPoint.Value, endPoint.Value);

      // Every child must be a Control, or the cast throws.
      foreach (Control item in designerCanvas.Children)
      {
        Rect itemRect = VisualTreeHelper.GetDescendantBounds(item);
                Point itemLocation = item.TransformToAncestor(designerCanvas).Transform(new Point(0, 0));
                Rect itemBounds = item.TransformToAncestor(designerCanvas).TransformBounds(itemRect);
        // A connection is measured by its two end positions rather than its visual bounds.
        if (item is Connection)
          itemBounds = new Rect(((item as Connection).connVMod.SourceCt.conVMod.PositionPt), ((item as Connection).connVMod.SinkCt.conVMod.PositionPt));

        // Items are measured from their top-left corner using their Width and Height.
        Rect itemRect2 = new Rect(itemLocation.X, itemLocation.Y, item.Width, item.Height);
        if (item is Connection)
        {
          // Contains requires the whole rectangle to lie inside, so partly covered items are not
          // selected.
          if (rubberBand.Contains(itemBounds))
          {
            designerCanvas.SelectionService.AddToSelection(item as ISelectable);
          }
        }
        else
        {
          if (rubberBand.Contains(itemRect2))
          {
                        DesignerItem designerItem = item as DesignerItem;
                        designerCanvas.SelectionService.AddToSelection(designerItem);
                    }
        }        
      }
    }
  }
}
