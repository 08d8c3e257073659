/*
 * Draws a dashed rubber-band rectangle over the designer canvas while the left button is held,
 * rebuilding the canvas selection on every move from the children that lie wholly inside it. On
 * mouse up it removes itself from the adorner layer. If left Ctrl is down and both corners are
 * known, it also animates the zoom control to the dragged rectangle.
 */
using DraveZa.ViewModel.DesignerCanvasVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ZoomAndPan;
using DraveZa.View.DesignerCanvas;

namespace DraveZa.ViewModel.Base
{
  public class RubberbandAdorner : Adorner
  {
    private Point? startPoint;
    private Point? endPoint;
    private Pen rubberbandPen;
    DesignerCanvas.DesignerCanvas designerCanvas;
    Border designBorder;
    ZoomAndPanControl designZoomer;

    public RubberbandAdorner(DesignerCanvas.DesignerCanvas designerCanvas, Point? dragStartPoint)
        : base(designerCanvas)
    {
      this.designerCanvas = designerCanvas;
      // The casts require the canvas to sit inside a Border whose parent is a ZoomAndPanControl;
      // any other layout throws InvalidCastException here.
      this.designBorder = (Border)designerCanvas.Parent;
      this.designZoomer = (ZoomAndPanControl)designBorder.Parent;

      startPoint = dragStartPoint;

      rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
      // A dash array of { 2 } draws dashes and gaps that are each two pen widths long.
      rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // Capturing the mouse keeps move and up events coming to the adorner even when the pointer
        // leaves it.
        if (!this.IsMouseCaptured) this.CaptureMouse();
        endPoint = e.GetPosition(this);
        UpdateSelection();
        this.InvalidateVisual();
      }
      else
      {
        if (this.IsMouseCaptured) this.ReleaseMouseCapture();
      }

      e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      if (this.IsMouseCaptured) this.ReleaseMouseCapture();

      AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(designerCanvas);
      if (adornerLayer != null)
        adornerLayer.Remove(this);

      // Only the left Ctrl key triggers the zoom; the selection made while dragging stays either
      // way.
      if (Keyboard.IsKeyDown(Key.LeftCtrl))
      {
        if (startPoint.HasValue && endPoint.HasValue)
          ZoomaboutSelection(startPoint, endPoint);
      }

      e.Handled = true;
    }

    private void ZoomaboutSelection(Point? startPoint, Point? endPoint)
    {
      Rect selectedArea = new Rect(startPoint.Value, endPoint.Value);
      designZoomer.AnimatedZoomTo(selectedArea);
    }

    protected override void OnRender(System.Windows.Media.DrawingContext dc)
    {
      base.OnRender(dc);

      // The full-size transparent fill makes the whole adorner hit-testable, so it receives mouse
      // events anywhere over the canvas.
      dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

      if(startPoint.HasValue && endPoint.HasValue)
        dc.DrawRectangle(Brushes.Transparent, rubberbandPen, new Rect(startPoint.Value, endPoint.Value));
    }

    private void UpdateSelection()
    {
      // The selection is cleared and rebuilt on each move, so items drop out of it as soon as the
      // band shrinks past them.
      designerCanvas.SelectionService.ClearSelection();

      Rect rubberBand = new Rect(startPoint.Value, endPoint.Value);
      
      // The foreach casts every canvas child to Control, so all children must be controls.
      foreach (Control item in designerCanvas.Children)
      {
        Rect itemRect = VisualTreeHelper.GetDescendantBounds(item);
        Rect itemBounds = item.TransformToAncestor(designerCanvas).TransformBounds(itemRect);

        Point testPoint = item.TransformToAncestor(designerCanvas).Transform(new Point(0, 0));

        if (item is Connection)
        {
          // A connection's box spans its source and sink connector positions, so only its end
          // points are tested, not its drawn path.
          itemBounds = new Rect((item as Connection).connVMod.SourceCt.conVMod.PositionPt, 
            (item as Connection).connVMod.SinkCt.conVMod.PositionPt);
        }

        // Other items are tested with a box built from their top-left corner on the canvas plus
        // their Width and Height, and that box must lie fully inside the band.
        Rect testBounds = new Rect(testPoint.X, testPoint.Y, item.Width, item.Height);

        if (item is Connection)
        {
          if (rubberBand.Contains(itemBounds))
            designerCanvas.SelectionService.AddToSelection(item as Connection);
        }
        else
        {
          if (rubberBand.Contains(testBounds))
          {
            DesignerItem asItem = item as DesignerItem;
            designerCanvas.SelectionService.AddToSelection(asItem);
          }
        }
      }
    }
  }
}
