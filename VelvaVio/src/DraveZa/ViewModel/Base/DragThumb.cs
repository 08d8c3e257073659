/*
 * Handles each drag step of a designer item's thumb. Every selected item moves by a clamped delta
 * and snaps to the canvas grid, using a snap rule chosen from its type, and then its connections
 * are updated. Moving a block recomputes branch positions on its sink connections. Moving any
 * other item in close-offpages mode rewires connections into data tag flags straight to the blocks
 * behind matching off-page connectors, through a new junction. New connections, replaced
 * connections and off-page items are queued and applied only after the item loop, and then the
 * detours of selected connections shift by the last snap offset.
 */
using DraveZa.ViewModel.Adorners;
using DraveZa.ViewModel;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Resources;
using DraveZa.View.DesignerCanvas;
using DraveZa.View.OffPageConnectorCanvas;
using DraveZa.ViewModel.DesignerCanvasVM;

namespace DraveZa.ViewModel.Base
{
  /// <summary>
  /// Reads the dragged DesignerItem from its DataContext and works only when that item's visual
  /// parent is a DesignerCanvas.
  /// </summary>
  class DragThumb : Thumb
  {
    public DragThumb()
    {
      // The handler is hooked once per instance, so every DragDelta step of this thumb runs the
      // move logic below.
      DragDelta += new DragDeltaEventHandler(DragThumb_DragDelta);
    }

    private bool isnonBlock;
    /// <summary>
    /// Returns false only when itemType is exactly "Block" (a case-sensitive compare), so every
    /// other type, null included, counts as a non-block and takes a different snap rule.
    /// </summary>
    public bool IsNonBlock(DesignerItem item)
    {
      if (item.itemType == "Block")
        {
         return false;
      }
      else
      return true;
    }

    /// <summary>
    /// Rounds Canvas.Left and Canvas.Top to the nearest multiple of the grid size; a remainder of
    /// exactly half a cell rounds down.
    /// </summary>
    private void SnapToGrid(UIElement element, DesignerCanvas.DesignerCanvas dc)
    {
      var dimens = dc.GetSnapGridSize();
      // Convert.ToInt32 rounds the grid size to a whole number, sending halves to the even
      // neighbour, so a 9.5 grid cell snaps as 10.
      int width = Convert.ToInt32(dimens.Width);
      int height = Convert.ToInt32(dimens.Height);


      double leftover_left = Canvas.GetLeft(element) % width;
      double leftover_top = Canvas.GetTop(element) % height;

      //if less than grid/2, change to negative leftover
      if (leftover_left <= width / 2.0)
        {
        // With a 10 grid and Left 23, the remainder 3 is at most 5, so the adjustment is -3 and
        // Left becomes 20.
        leftover_left = leftover_left * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        // With Left 27, the remainder 7 exceeds 5, so the adjustment is +3 and Left becomes 30.
        leftover_left = width - leftover_left;
      }

      //if less than grid/2, change to negative leftover
      if (leftover_top <= height / 2.0)
      {
        leftover_top = leftover_top * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        leftover_top = height - leftover_top;
      }

      // The adjustments are relative, so adding them to the still-unchanged current position gives
      // the snapped coordinate.
      leftover_left += Canvas.GetLeft(element);
      leftover_top += Canvas.GetTop(element);

      Canvas.SetLeft(element, leftover_left);
      Canvas.SetTop(element, leftover_top);
    }

    /// <summary>
    /// Snaps horizontally like SnapToGrid, but vertically it measures the remainder from Top minus
    /// half a cell, so Top lands halfway between grid lines.
    /// </summary>
    private void NonBlockSnapToGrid(UIElement element, DesignerCanvas.DesignerCanvas dc)
    {
      var dimens = dc.GetSnapGridSize();
      int width = Convert.ToInt32(dimens.Width);
      int height = Convert.ToInt32(dimens.Height);


      double leftover_left = Canvas.GetLeft(element) % width;
      // height/2 is integer division. With height 10 and Top 27 the remainder is (27 - 5) % 10 =
      // 2, so Top becomes 25. With height 15 the shift is 7, not 7.5.
      double leftover_top = (Canvas.GetTop(element) - height/2) % height;

      //if less than grid/2, change to negative leftover
      if (leftover_left <= width / 2.0)
        {
        leftover_left = leftover_left * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        leftover_left = width - leftover_left;
      }

      //if less than grid/2, change to negative leftover
      if (leftover_top <= height / 2.0)
      {
        leftover_top = leftover_top * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        leftover_top = height - leftover_top;
      }

      leftover_left += Canvas.GetLeft(element);
      leftover_top += Canvas.GetTop(element);

      Canvas.SetLeft(element, leftover_left);
      Canvas.SetTop(element, leftover_top);
    }

    /// <summary>
    /// Snaps so that Left and Top each sit 3.5 units before a grid line rather than on it.
    /// </summary>
    private void DotSnapToGrid(UIElement element, DesignerCanvas.DesignerCanvas dc)
    {
      var dimens = dc.GetSnapGridSize();
      double offset = -3.5;
      int width = Convert.ToInt32(dimens.Width);
      int height = Convert.ToInt32(dimens.Height);


     // Subtracting the negative offset adds 3.5. With a 10 grid and Left 15, (15 + 3.5) % 10 = 8.5
     // exceeds 5, so 1.5 is added and Left becomes 16.5, which is 20 - 3.5.
     double leftover_left = (Canvas.GetLeft(element) - offset) % width;
     double leftover_top = (Canvas.GetTop(element) - offset) % height;

      //if less than grid/2, change to negative leftover
      if (leftover_left <= width / 2.0)
        {
        leftover_left = leftover_left * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        leftover_left = width - leftover_left;
      }

      //if less than grid/2, change to negative leftover
      if (leftover_top <= height / 2.0)
      {
        leftover_top = leftover_top * -1.0;
      }
      else //if greater than grid/2, change to less than half grid - rounding up by rounding down.
      {
        leftover_top = height - leftover_top;
      }

      leftover_left += Canvas.GetLeft(element);
      leftover_top += Canvas.GetTop(element);

      Canvas.SetLeft(element, leftover_left);
      Canvas.SetTop(element, leftover_top);
    }



    private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
     

      DesignerItem designerItem = this.DataContext as DesignerItem;
      DesignerCanvas.DesignerCanvas designerCanvas = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas.DesignerCanvas;
      // Work is done only when the thumb's DataContext is a selected DesignerItem whose visual
      // parent is a DesignerCanvas.
      if (designerItem != null && designerCanvas != null && designerItem.IsSelected)
      {
        // Any change that adds or removes canvas children or connections is collected in these
        // three lists and applied after all items have moved.
        List<Connection> rubberBandconnections = new List<Connection>();
        List<DesignerItem> dotsForDeletion = new List<DesignerItem>();
        List<Connection> connectionForDeletion = new List<Connection>();

        double minLeft = double.MaxValue, minTop = double.MaxValue;


        // The selection is copied into lists before anything changes, so the loops below work from
        // the selection as it stood at the start of this step.
        IEnumerable<DesignerItem> selectedDesignerItems = designerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>();
        List<DesignerItem> selected = new List<DesignerItem>();
        foreach (DesignerItem item1 in selectedDesignerItems)
        {
          selected.Add(item1);
        }
        IEnumerable<Connection> selectedConnections = designerCanvas.SelectionService.CurrentSelection.OfType<Connection>();
        List<Connection> con = new List<Connection>();
        foreach (Connection item2 in selectedConnections)
        {
          con.Add(item2);
        }

        foreach (DesignerItem item in selected)
        {
          double left = Canvas.GetLeft(item);
          double top = Canvas.GetTop(item);

          // An unset (NaN) Left or Top sets the running minimum to 0 instead of skipping the item.
          minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
          minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);
        }

        // Clamping to minus the smallest coordinate keeps the whole group at or beyond zero. With
        // minLeft 12 and a change of -20, the group moves only -12, so the leftmost item stops at
        // 0.
        double deltaHorizontal = Math.Max(-minLeft, e.HorizontalChange);
        double deltaVertical = Math.Max(-minTop, e.VerticalChange);
        // Both start as the raw delta. Each item's snap overwrites them with that item's total
        // shift, so after the loop they hold the shift of the last item processed.
        double snapLeft = deltaHorizontal;
        double snapTop = deltaVertical;

        foreach (DesignerItem item in selected)
        {
          double left = Canvas.GetLeft(item);
          double top = Canvas.GetTop(item);

          // An item without a set position is treated as starting at 0.
          if (double.IsNaN(left)) left = 0;
          if (double.IsNaN(top)) top = 0;

          Canvas.SetLeft(item, left + deltaHorizontal);
          Canvas.SetTop(item, top + deltaVertical);

          // Blocks snap to grid lines and then have the branch positions on their sink connections
          // recomputed; every other item type takes the else branch.
          if (IsNonBlock(item) == false)
          {
            SnapToGrid(item, designerCanvas);
            // The shift is measured from the position before the delta, so it includes both the
            // drag and the snap. For example, Left 23 with a delta of 4 snaps from 27 to 30,
            // giving snapLeft 7.
            snapLeft = Canvas.GetLeft(item) - left;
            snapTop = Canvas.GetTop(item) - top;

            List<Connector> Connectors = new List<Connector>();
            designerCanvas.GetConnectors(item, Connectors);
            foreach (Connector connect in Connectors)
            {
              List<Connection> conAll = new List<Connection>();
              List<Connection> conSinks = new List<Connection>();

              // Only connections whose sink is this connector go into conSinks.
              foreach (Connection con2 in connect.conVMod.ConnectionsLt)
              {
                conAll.Add(con2);
                if (connect == con2.connVMod.SinkCt)
                {
                  conSinks.Add(con2);
                }
              }

              foreach (Connection consink in conSinks)
              {
                // Branch positions are recalculated only on sink connections that have more than
                // one branch connection.
                if (consink.connVMod.NumOfBranchCon > 1)
                {
                  for (int i = 0; i < consink.connVMod.branchConns.Count; i++)
                  {
                    //find point on main geometry, and use that to recalculate the connections
                    if (consink.connVMod.branchConns[i].conVMod.ConnectionsLt.Count > 0)
                    {
                      // The choice depends on whether the branch's first connection is itself
                      // among the selected connections; a branch with no connections goes to the
                      // final else.
                      if (con.Contains(consink.connVMod.branchConns[i].conVMod.ConnectionsLt.First<Connection>()))
                      {
                        double loca = consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                        Point poiAdd;
                        Point throwAway;

                        // The second out value of GetPointAtFractionLength is the tangent, which
                        // isn't needed here; poiAdd is the point at the branch's stored fraction
                        // of the path.
                        consink.connVMod.PathGeometryPG.GetPointAtFractionLength(consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out poiAdd, out throwAway);
                        // The stored fraction is rebuilt as the length along the path up to that
                        // point, divided by the path's total length.
                        consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = consink.connVMod.findLengthUpToPoint(poiAdd) / consink.connVMod.PathGeomLengthDbl;

                        // Forcing the anchor update and then the geometry update redraws the
                        // branch at its new fraction.
                        consink.connVMod.forceAnchorUpdate(consink.connVMod.branchConns[i]);
                        consink.connVMod.forceGeometryUpdate();
                        //snapping doesn't update connectionconnector location
                        (VisualTreeHelper.GetParent(consink) as DesignerCanvas.DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(consink);
                      }
                      else
                      {
                        double loca = consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                        Point poiAdd;
                        Point throwAway;

                        consink.connVMod.PathGeometryPG.GetPointAtFractionLength(consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out poiAdd, out throwAway);
                        // Here the divisor is the path length plus snapLeft plus snapTop, the
                        // current item's snap shift. With length 200, snaps of 10 and 0, and a
                        // length-to-point of 50, the fraction becomes 50 / 210.
                        consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = consink.connVMod.findLengthUpToPoint(poiAdd) / (consink.connVMod.PathGeomLengthDbl + snapLeft + snapTop);

                        consink.connVMod.forceAnchorUpdate(consink.connVMod.branchConns[i]);
                        consink.connVMod.forceGeometryUpdate();
                        //snapping doesn't update connectionconnector location
                        (VisualTreeHelper.GetParent(consink) as DesignerCanvas.DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(consink);
                      }
                    }
                    else
                    {
                      // A branch without any connection uses the same widened divisor as an
                      // unselected one.
                      double loca = consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB;
                      Point poiAdd;
                      Point throwAway;

                      consink.connVMod.PathGeometryPG.GetPointAtFractionLength(consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB, out poiAdd, out throwAway);
                      consink.connVMod.branchConns[i].conVMod.ConnectorLocationFractionDB = consink.connVMod.findLengthUpToPoint(poiAdd) / (consink.connVMod.PathGeomLengthDbl + snapLeft + snapTop);

                      consink.connVMod.forceAnchorUpdate(consink.connVMod.branchConns[i]);
                      consink.connVMod.forceGeometryUpdate();
                      //snapping doesn't update connectionconnector location
                      (VisualTreeHelper.GetParent(consink) as DesignerCanvas.DesignerCanvas).canVMod.setConnectionConnectorDecoratorTemplate(consink);
                    }
                  }
                }
              }
            }

          }
          else
          {
            // Adjoiner dots use the 3.5-offset snap and all other non-block items use the
            // half-cell vertical snap; both record the item's total shift as blocks do.
            if (item.itemType == "AdjoinerDot")
            {
              DotSnapToGrid(item, designerCanvas);
              snapLeft = Canvas.GetLeft(item) - left;
              snapTop = Canvas.GetTop(item) - top;
            }
            else 
            {
              NonBlockSnapToGrid(item, designerCanvas);
              snapLeft = Canvas.GetLeft(item) - left;
              snapTop = Canvas.GetTop(item) - top;
            }

            // For each connector of the moved item, its connections and the canvas's designer
            // items are copied into fixed lists before the loop that inserts junctions and creates
            // connections.
            List<Connector> Connectors = new List<Connector>();
            designerCanvas.GetConnectors(item, Connectors);
            foreach (Connector connect in Connectors)
            {
              List<Connection> con2 = new List<Connection>();
              foreach (Connection con3 in connect.conVMod.ConnectionsLt)
              {
                con2.Add(con3);
              }

              List<DesignerItem> items2 = new List<DesignerItem>();
              foreach (DesignerItem item3 in designerCanvas.Children.OfType<DesignerItem>())
              {
                items2.Add(item3);
              }

              foreach (Connection con3 in con2)
              {
                // Rewiring happens only in close-offpages mode, and only for connections whose
                // sink item is a data tag flag.
                if (designerCanvas.canVMod.NMtoUse.closeOffpagesMode == true
                  && (((con3.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag"))) )
                {
                  Tag tag = con3.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt;
                  // The off-page connector group is looked up by the flag tag's display name; its
                  // members are the off-page items on this canvas that get replaced.
                  OffPageConnector off = designerCanvas.canVMod.NMtoUse.offpageconnectors.getOFFpageConnector(tag.DisplayName);
                  foreach (DesignerItem item2 in items2)
                  {
                    if(item2.itemType == "OffPageConnector")
                    if (off.theseOffpages.Contains(item2) )
                    {
                      List<Connector> Connectors2 = new List<Connector>();
                      designerCanvas.GetConnectors(item2, Connectors2);
                      foreach (Connector connect2 in Connectors2)
                        {
                          foreach (Connection tooffpage in connect2.conVMod.ConnectionsLt)
                          {
                            // Only connections that leave this off-page item and end at a block
                            // are replaced.
                            if (tooffpage.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item2
                              && tooffpage.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                              Connector Sink2 = tooffpage.connVMod.SinkCt;
                              // The replacement runs from the flag connection's source straight to
                              // the block's sink connector. It takes its input-side names, numbers
                              // and binding from the off-page connection, and its output-side ones
                              // from the flag connection.
                              Connection fromoffpage = new Connection(con3.connVMod.SourceCt, Sink2);
                              fromoffpage.connVMod.ID = Guid.NewGuid();
                              fromoffpage.connVMod.InputNameTxT = tooffpage.connVMod.InputNameTxT;
                              fromoffpage.connVMod.OutputNameTxT = con3.connVMod.OutputNameTxT;
                              fromoffpage.connVMod.sourceaddNum = con3.connVMod.sourceaddNum;
                              fromoffpage.connVMod.sinkaddNum = tooffpage.connVMod.sinkaddNum;


                              fromoffpage.connVMod.InputBi = tooffpage.connVMod.InputBi;
                              fromoffpage.connVMod.InputShortNameTxT = fromoffpage.connVMod.InputBi.shortName;
                              fromoffpage.connVMod.InputNameTxT = fromoffpage.connVMod.InputBi.DisplayName;

                              fromoffpage.connVMod.OutputBi = con3.connVMod.OutputBi;
                              fromoffpage.connVMod.OutputShortNameTxT = fromoffpage.connVMod.OutputBi.shortName;
                              fromoffpage.connVMod.OutputNameTxT = fromoffpage.connVMod.OutputBi.DisplayName;

                              // These changes are queued rather than applied: after the item loop
                              // the new connection is added, the old one removed and the off-page
                              // item deleted. The same item is queued once for each connection it
                              // loses.
                              rubberBandconnections.Add(fromoffpage);
                              connectionForDeletion.Add(tooffpage);
                              dotsForDeletion.Add(item2);

                              // A junction item is inserted halfway along the new connection, and
                              // percOp2 is the junction's position as a fraction of the path
                              // length.
                              DesignerItem connection2 = designerCanvas.canVMod.insertJunctionhalfway(fromoffpage, designerCanvas);
                              Point referencePoint;
                              Point throwAway;
                              double percOp2 = fromoffpage.connVMod.findLengthUpToPoint(new Point(Canvas.GetLeft(connection2),
                                Canvas.GetTop(connection2))) / fromoffpage.connVMod.PathGeomLengthDbl;
                              //referencePoint needs some explaining. PathGeometryPG.GetPointAtFractionLength has an out but it's useful, so the out is being ignored. 
                              fromoffpage.connVMod.PathGeometryPG.GetPointAtFractionLength(percOp2, out referencePoint, out throwAway);

                              ConnectorOrientation NEWoriToUse = ConnectorOrientation.Left; ;
                              Point twoBefore;
                              Point twoFuture;
                              // Points 0.1 of the path length before and after the junction give
                              // the path's direction there, and that direction picks the junction
                              // connector that con3 moves onto.
                              fromoffpage.connVMod.PathGeometryPG.GetPointAtFractionLength(percOp2 - 0.1, out twoBefore, out throwAway);
                              fromoffpage.connVMod.PathGeometryPG.GetPointAtFractionLength(percOp2 + 0.1, out twoFuture, out throwAway);

                              // For straight runs, leftward gives Bottom, rightward Top, downward
                              // (Y growing) Right and upward Left. The diagonal cases are corners,
                              // settled by whether the later sample point shares the junction's X.
                              if (twoBefore.X > twoFuture.X && twoBefore.Y == twoFuture.Y)
                              {
                                NEWoriToUse = ConnectorOrientation.Bottom;
                              }
                              else if (twoBefore.X < twoFuture.X && twoBefore.Y == twoFuture.Y)
                              {
                                NEWoriToUse = ConnectorOrientation.Top;
                              }
                              else if (twoBefore.Y < twoFuture.Y && twoBefore.X == twoFuture.X)
                              {
                                NEWoriToUse = ConnectorOrientation.Right;
                              }
                              else if (twoBefore.Y > twoFuture.Y && twoBefore.X == twoFuture.X)
                              {
                                NEWoriToUse = ConnectorOrientation.Left;
                              }
                              else if (twoBefore.X < twoFuture.X && twoBefore.Y < twoFuture.Y)
                              //upper left corner - starts out facing down
                              {
                                if (twoFuture.X == referencePoint.X)
                                {
                                  NEWoriToUse = ConnectorOrientation.Left;
                                }
                                else
                                {
                                  NEWoriToUse = ConnectorOrientation.Bottom;
                                }
                              }
                              else if (twoBefore.X > twoFuture.X && twoBefore.Y < twoFuture.Y)
                              //upper right corner - starts out facing left
                              {
                                if (twoFuture.X == referencePoint.X)
                                {
                                  NEWoriToUse = ConnectorOrientation.Left;
                                }
                                else
                                {
                                  NEWoriToUse = ConnectorOrientation.Top;
                                }
                              }
                              else if (twoBefore.X < twoFuture.X && twoBefore.Y > twoFuture.Y)
                              //lower left corner - starts out facing right
                              {
                                if (twoFuture.X == referencePoint.X)
                                {
                                  NEWoriToUse = ConnectorOrientation.Right;
                                }
                                else
                                {
                                  NEWoriToUse = ConnectorOrientation.Bottom;
                                }
                              }
                              else if (twoBefore.X > twoFuture.X && twoBefore.Y > twoFuture.Y)
                              //lower right corner - starts out facing up
                              {
                                if (twoFuture.X == referencePoint.X)
                                {
                                  NEWoriToUse = ConnectorOrientation.Left;
                                }
                                else
                                {
                                  NEWoriToUse = ConnectorOrientation.Top;
                                }
                              }
                              else
                              {
                                // Any other combination, such as two equal sample points, falls
                                // back to Bottom.
                                NEWoriToUse = ConnectorOrientation.Bottom;
                              }

                              List<Connector> Connectors3 = new List<Connector>();
                              designerCanvas.GetConnectors(connection2, Connectors3);
                              foreach (Connector connectX in Connectors3)
                              {
                                // The flag connection's source becomes the junction connector
                                // facing that way. If several match, the last one wins; if none
                                // match, the source stays unchanged.
                                if (connectX.OrientationCO == NEWoriToUse)
                                {
                                  con3.connVMod.SourceCt = connectX;
                                }
                              }

                              con3.connVMod.Detours = new List<Point>();

                            }
                          }

                        }


                    }
                  }
                }
              }
            }
          }
        }

        // After all items have moved, the detour points of every selected connection shift by
        // snapLeft and snapTop, the shift of the last item processed. A detour at (100, 40) with a
        // shift of (10, 0) moves to (110, 40).
        foreach(Connection con22 in con)
        {
          if (con.Contains(con22))
          {
            if (con22.connVMod.Detours.Count > 0)
            {
              List<Point> detoursAd = new List<Point>();
              foreach (Point det in con22.connVMod.Detours)
              {
                Point detAD = new Point(det.X + snapLeft, det.Y + snapTop);
                detoursAd.Add(detAD);
              }
              con22.connVMod.Detours = detoursAd;
            }
          }
        }

        foreach(Connection con22 in rubberBandconnections)
        {
          // A z-index equal to the current child count puts each new connection above the existing
          // children.
          Panel.SetZIndex(con22, designerCanvas.Children.Count);
          designerCanvas.canVMod.ConnectionsLt.Add(con22);
          designerCanvas.Children.Add(con22);
        }

        // Each replaced connection is unloaded and removed from both the canvas children and the
        // view model list. For each connection, the selection is cleared, the z-order rebuilt,
        // duplicates checked and the file marked as changed.
        foreach(Connection con22 in connectionForDeletion)
        {
          con22.unloadConnection();
          designerCanvas.Children.Remove(con22);
          designerCanvas.canVMod.ConnectionsLt.Remove(con22);

          designerCanvas.SelectionService.ClearSelection();
          designerCanvas.UpdateZIndex();
          designerCanvas.canVMod.NMtoUse.MDBList.checkForDuplicates();
          // App.Instance may be null, so the status text is reset only when an app instance
          // exists.
          App tag = App.Instance;
          DrawFileInfo.ChangesMade = true;
          if (tag != null) 
            tag.StartWindow.changeStatus("");
        }

        // Only off-page connector items are deleted. Each first has every connection on its
        // decorator's connectors removed, then leaves its offscreen block, the canvas and the view
        // model list.
        foreach (DesignerItem item2 in dotsForDeletion)
        {
          if (item2.itemType == "OffPageConnector")
          {
            // The connectors are found through the template part named PART_ConnectorDecorator, so
            // the item's template must define that part.
            Control partOfPart = item2.Template.FindName("PART_ConnectorDecorator", item2) as Control;

            List<Connector> Connectors2 = new List<Connector>();
            designerCanvas.GetConnectors(partOfPart, Connectors2);
            
            foreach (Connector connect2 in Connectors2)
            {
              // The loop ends only once this connector's list is empty, so the calls inside must
              // take toDelete out of it.
              while(connect2.conVMod.ConnectionsLt.Count > 0)
                {
                Connection toDelete = connect2.conVMod.ConnectionsLt[0];

                toDelete.unloadConnection();
                designerCanvas.Children.Remove(toDelete);
                designerCanvas.canVMod.ConnectionsLt.Remove(toDelete);
              }
            }
            if (item2.offscreenBlock != null)
            { item2.offscreenBlock.removeItem(item2); }

            designerCanvas.Children.Remove(item2);
            designerCanvas.canVMod.DItemsLt.Remove(item2);
            designerCanvas.SelectionService.ClearSelection();
            designerCanvas.UpdateZIndex();
            designerCanvas.canVMod.NMtoUse.MDBList.checkForDuplicates();
            App tag = App.Instance;
            DrawFileInfo.ChangesMade = true;
            if (tag != null)
              tag.StartWindow.changeStatus("");


          }
        }

        // Item positions have changed, so the canvas is asked to measure itself again.
        designerCanvas.InvalidateMeasure();

        // Marking the step handled stops DragDelta from routing further up the tree.
        e.Handled = true;
      }
    }
  }
}
