/*
 * Keeps one diagram connection's route, end markers, labels and line style in step with the
 * connectors it joins. Most properties pass through to a private ConnectionModel and raise change
 * notifications for binding. Assigning an endpoint connector registers the host in that
 * connector's list, subscribes to its position changes and reroutes: UpdatePathGeometry asks
 * PathFinder for points, snaps them to the grid, simplifies detoured routes and stores the
 * geometry, whose setter recomputes anchors, labels and the dotted or solid pattern. Mouse
 * handlers slide a branch connector along the path as a fraction of its length, and the unload
 * methods detach the connection from its connectors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Base;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa_Library;
using System.Printing;

namespace VelvaVio.ViewModel
{
    /// <summary>
    /// One instance belongs to one Connection control, passed in as the host; that host, not this
    /// view model, is what gets added to and removed from each connector's ConnectionsLt.
    /// </summary>
    public class ConnectionVM : VelvaVio.ViewModel.Base.ViewModelBase, INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Backing store for nearly every property below; it is created empty in the constructor,
        /// so reads before any assignment return the model's defaults.
        /// </summary>
        private ConnectionModel connMod;
        /// <summary>
        /// The Connection control this view model serves; it is the object registered with
        /// connectors, and its Parent is cast to DesignerCanvas for grid size and connector
        /// lookups.
        /// </summary>
        private Connection Host;

        public List<Guid> depConsGuid = new List<Guid>();
        public List<Connection> dependentConns = new List<Connection>();
        public List<Connector> branchConns = new List<Connector>();

        /// <summary>
        /// Reset to null by OnMouseMove whenever the left button is not held down.
        /// </summary>
        public Nullable<Point> dragStartPoint;

        public int sourceaddNum;
        public int sinkaddNum;

        /// <summary>
        /// Starts at 1; NumOfBranchCon exposes it without raising change notifications.
        /// </summary>
        private Int32 numofbranchcon = 1;

        /// <summary>
        /// When true, UpdateConnectionPattern hides both line styles, both end labels and both
        /// arrow symbols instead of choosing dotted or solid.
        /// </summary>
        public bool HideConnection;

        /// <summary>
        /// Backing field for ID; the constructor fills it with a fresh Guid.
        /// </summary>
        private Guid id;
        #endregion

        #region Constructor

        /// <summary>
        /// Host should be the Connection that owns this instance, because the connector setters add
        /// and remove Host from connector lists and cleanupPaths and traceBackAdjoiner read
        /// Host.Parent.
        /// </summary>
        public ConnectionVM(Connection host)
        {
            connMod = new ConnectionModel();
            this.ID = Guid.NewGuid();
            this.Host = host;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Plain read and write with no notification; the inequality test only skips a redundant
        /// store.
        /// </summary>
        public Int32 NumOfBranchCon
        {
            get
            {
                return numofbranchcon;
            }
            set
            {
                if(value!=numofbranchcon)
                    numofbranchcon = value;
            }
        }

        /// <summary>
        /// Lazily creates an empty list in the model so callers never get null; UpdatePathGeometry
        /// routes through these points and then runs cleanupPaths whenever the list is non-empty.
        /// </summary>
        public List<Point> Detours
        {
            get
            {
                if(connMod.DetourPoints == null)
                {
                    connMod.DetourPoints = new List<Point>();
                }
                return connMod.DetourPoints;
            }
            set
            {
                // Reference comparison: setting the same list instance does nothing, and no change
                // notification is raised in either case.
                if (connMod.DetourPoints != value)
                    connMod.DetourPoints = value;
            }
        }

        /// <summary>
        /// Identity of this connection; the constructor assigns a new Guid and the setter lets a
        /// caller replace it.
        /// </summary>
        public Guid ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }


        public BlockItem OutputBi
        {
            get
            {
                return connMod.Output;
            }
            set
            {
                // Null is ignored, so OutputBi can be replaced but not cleared through this
                // setter; a real change re-evaluates dotted versus solid, and OutputBi is the
                // first thing UpdateConnectionPattern checks.
                if(connMod.Output != value && value != null)
                {
                    connMod.Output = value;
                    UpdateConnectionPattern();
                }
            }
        }

        public BlockItem InputBi
        {
            get
            {
                return connMod.Input;
            }
            set
            {
                // As with OutputBi, null is ignored; a change also copies the block's shortName
                // into InputShortNameTxT, which raises its own notification, before the line
                // pattern is re-evaluated.
                if(connMod.Input!=value && value!= null)
                {
                    connMod.Input = value;
                    InputShortNameTxT = InputBi.shortName;
                    UpdateConnectionPattern();
                }
            }
        }

        /// <summary>
        /// Unlike the short-name properties, the full names raise no change notification, so bound
        /// views only see a new value when they re-read for another reason.
        /// </summary>
        public string OutputNameTxT
        {
            get
            {
                return connMod.OutputName;
            }
            set
            {
                connMod.OutputName = value;
            }
        }
        public string OutputShortNameTxT
        {
            get
            {
                // setBranchOriginGraphic blanks this at the start of a branch.
                return connMod.OutputShortName;
            }
            set
            {
                connMod.OutputShortName = value;
                this.RaisePropertyChanged("OutputShortNameTxT");
             }
        }

        /// <summary>
        /// Raises LiveValueTxT on every set, even when the text has not changed.
        /// </summary>
        public string LiveValueTxT
        {
            get
            {
                return connMod.LiveValue;
            }
            set
            {
                connMod.LiveValue = value;
                this.RaisePropertyChanged("LiveValueTxT");
            }
        }


        public string InputNameTxT
        {
            get
            {
                return connMod.InputName;
            }
            set
            {
                connMod.InputName = value;
            }
        }

        public string InputShortNameTxT
        {
            get
            {
                // Also filled from InputBi.shortName whenever InputBi changes.
                return connMod.InputShortName;
            }
            set
            {
                connMod.InputShortName = value;
                this.RaisePropertyChanged("InputShortNameTxT");
            }
        }




        /// <summary>
        /// Filled by findPathGeometryLength as the sum of straight distances between path points;
        /// OnMouseMove divides by the stored model value to turn a distance along the path into a
        /// fraction. No notification is raised.
        /// </summary>
        public Double PathGeomLengthDbl
        {
            get
            {
                return connMod.pathGeomLength;
            }
            set
            {
                if(value != connMod.pathGeomLength)
                {
                    connMod.pathGeomLength = value;
                }
            }
        }

        public PathGeometry PathGeometryPG
        {
            get
            {
                return connMod.PathGeometry;
            }
            set
            {
                // A new geometry first recomputes anchor points, marker angles, label positions
                // and the line pattern through UpdateAnchorPosition, then notifies; assigning the
                // same instance skips all of this.
                if (connMod.PathGeometry != value)
                {

                    
                    connMod.PathGeometry = value;

                    
                    // With a null target only the end anchors, midpoint and labels move; no branch
                    // connector is repositioned.
                    UpdateAnchorPosition(null);
                    this.RaisePropertyChanged("PathGeometryPG");
                }
            }
        }
        /// <summary>
        /// An immutable Point that represents the location of the AnchorPositionSource
        /// endpoint of the PathGeometry. The point is in coordinates relative to 
        /// the DesignerCanvas.
        /// </summary>
        public Point AnchorPositionSourcePt
        {
            get
            {
                return connMod.AnchorPositionSource;
            }
            set
            {
                // Set by UpdateAnchorPosition to the point at fraction 0 of the path length.
                connMod.AnchorPositionSource = value;
                this.RaisePropertyChanged("AnchorPositionSourcePt");
            }
        }

        /// <summary>
        /// Set by UpdateAnchorPosition to the point at a branch connector's fraction along the
        /// path, shifted 4 units left and 4 units up.
        /// </summary>
        public Point ConnectorLocationPt
        {
            get
            {
                return connMod.ConnectorLocation;
            }
            set
            {
                connMod.ConnectorLocation = value;
                this.RaisePropertyChanged("ConnectorLocationPt");
            }
        }

        /// <summary>
        /// Set by UpdateAnchorPosition to the point halfway along the path length, shifted 4 units
        /// left and 4 units up.
        /// </summary>
        public Point MidpointConnectorLocationPt
        {
            get
            {
                return connMod.MidpointConnectorLocation;
            }
            set
            {
                connMod.MidpointConnectorLocation = value;
                this.RaisePropertyChanged("MidpointConnectorLocationPt");
            }
        }

        /// <summary>
        /// The angle of the AnchorPositionSource of the PathGeometry. This
        /// value is in degrees. It is used to draw Path Markers.
        /// </summary>
        public double AnchorAngleSourceDbl
        {
            get
            {
                return connMod.AnchorAngleSource;
            }
            set
            {
                // Set by UpdateAnchorPosition from the reversed tangent at the start of the path.
                connMod.AnchorAngleSource = value;
                this.RaisePropertyChanged("AnchorAngleSourceDbl");
            }
        }

        /// <summary>
        /// An immutable Point that represents the location of the AnchorPositionSink
        /// endpoint of the PathGeometry. The point is in coordinates relative to 
        /// the DesignerCanvas. It is used to draw Path Markers.
        /// </summary>
        public Point AnchorPositionSinkPt
        {
            get
            {
                return connMod.AnchorPositionSink;
            }
            set
            {
                // Set by UpdateAnchorPosition to the path end pulled back 5 units along the line.
                connMod.AnchorPositionSink = value;
                this.RaisePropertyChanged("AnchorPositionSinkPt");
            }
        }

        /// <summary>
        /// The angle of the AnchorPositionSink of the PathGeometry. This
        /// value is in degrees. It is used to draw Path Markers.
        /// </summary>
        public double AnchorAngleSinkDbl
        {
            get
            {
                return connMod.AnchorAngleSink;
            }
            set
            {
                // Set by UpdateAnchorPosition from the end tangent, so a line arriving heading
                // right gives 0.
                connMod.AnchorAngleSink = value;
                this.RaisePropertyChanged("AnchorAngleSinkDbl");
            }
        }

        /// <summary>
        /// An enumeration value that specifies the type of arrow symbol to 
        /// draw at the AnchorPositionSource endpoint of the PathGeometry.
        /// </summary>
        public ArrowSymbol SourceArrowSymbolAS
        {
            get
            {
                return connMod.SourceArrowSymbol;
            }
            set
            {
                // UpdatePathGeometry passes this to the source connector's route info, so a change
                // only affects the route on the next reroute; UpdateConnectionPattern resets it to
                // None for hidden connections and setBranchOriginGraphic sets CircleIndicator at
                // branch origins.
                connMod.SourceArrowSymbol = value;
                this.RaisePropertyChanged("SourceArrowSymbolAS");
            }
        }

        /// <summary>
        /// An enumeration value that specifies the type of arrow symbol to 
        /// draw at the AnchorPositionSink endpoint of the PathGeometry.
        /// </summary>
        public ArrowSymbol SinkArrowSymbolAS
        {
            get
            {
                return connMod.SinkArrowSymbol;
            }
            set
            {
                // Also passed to the sink connector's route info by UpdatePathGeometry; hidden
                // connections get None.
                connMod.SinkArrowSymbol = value;
                this.RaisePropertyChanged("SinkArrowSymbolAS");
            }
        }


        /// <summary>
        /// An immutable Point that represents the location of 
        /// a possible label that might be applied to 
        /// the AnchorPositionSource endpoint of the PathGeometry.
        /// The point is in coordinates relative to 
        /// the DesignerCanvas. It is used to position the label.
        /// </summary>
        public Point LabelPosition1Pt
        {
            get
            {
                return connMod.LabelPosition1;
            }
            set
            {
                // Chosen by UpdateAnchorPosition from SourceAngleIt and the start tangent.
                connMod.LabelPosition1 = value;
                this.RaisePropertyChanged("LabelPosition1Pt");
            }
        }

        /// <summary>
        /// An immutable Point that represents the location of 
        /// a possible label that might be applied to 
        /// the AnchorPositionSink endpoint of the PathGeometry.
        /// The point is in coordinates relative to 
        /// the DesignerCanvas. It is used to position the label.
        /// </summary>
        public Point LabelPosition2Pt
        {
            get
            {
                return connMod.LabelPosition2;
            }
            set
            {
                // Chosen by UpdateAnchorPosition from SinkAngleIt and the end tangent.
                connMod.LabelPosition2 = value;
                this.RaisePropertyChanged("LabelPosition2Pt");
            }
        }


        /// <summary>
        /// The angle, in degrees, of the 
        /// label of the AnchorPositionSource endpoint of the connection.
        /// </summary>
        public int SourceAngleIt
        {
            // Set by UpdateLabelAngles from the source connector's orientation to 0, -90 or 90;
            // UpdateAnchorPosition then picks the source label offset from it.
            get
            {
                return connMod.SourceAngle;
            }
            set
            {
                connMod.SourceAngle = value;
                this.RaisePropertyChanged("SourceAngleIt");
            }
        }

        /// <summary>
        /// The angle, in degrees, of the 
        /// label of the AnchorPositionSink endpoint of the connection.
        /// </summary>
        public int SinkAngleIt
        {
            // Set by UpdateLabelAngles; the sink uses 90 for Top and -90 for Bottom, the opposite
            // signs to the source.
            get
            {
                return connMod.SinkAngle;
            }
            set
            {
                connMod.SinkAngle = value;
                this.RaisePropertyChanged("SinkAngleIt");
            }
        }

        /// <summary>
        /// The visibility of the dotted line of the connection.
        /// </summary>
        public Visibility DottedPathVisibilityVb
        {
            // UpdateConnectionPattern sets this together with PathVisibilityVb, one Visible and
            // the other Hidden, unless HideConnection hides both.
            get
            {
                return connMod.DottedPathVisibility;
            }
            set
            {
                connMod.DottedPathVisibility = value;
                this.RaisePropertyChanged("DottedPathVisibilityVb");
            }
        }

        /// <summary>
        /// The visibility of the solid line of the connection.
        /// </summary>
        public Visibility PathVisibilityVb
        {
            get
            {
                return connMod.PathVisibility;
            }
            set
            {
                connMod.PathVisibility = value;
                this.RaisePropertyChanged("PathVisibilityVb");
            }
        }


        /// <summary>
        /// Hidden by UpdateConnectionPattern when HideConnection is true; no method here makes it
        /// visible again.
        /// </summary>
        public Visibility SinkTxtVisibilityVb
        {
            get
            {
                return connMod.SinkTxtVisibility;
            }
            set
            {
                connMod.SinkTxtVisibility = value;
                this.RaisePropertyChanged("SinkTxtVisibilityVb");
            }
        }

        /// <summary>
        /// Like SinkTxtVisibilityVb, only set to Hidden here, by the HideConnection branch.
        /// </summary>
        public Visibility SourceTxtVisibilityVb
        {
            get
            {
                return connMod.SourceTxtVisibility;
            }
            set
            {
                connMod.SourceTxtVisibility = value;
                this.RaisePropertyChanged("SourceTxtVisibilityVb");
            }
        }

        /// <summary>
        /// A DoubleCollection implementation that gets and sets the
        /// pattern that should be used to draw the line. If the line is not
        /// dotted, this pattern is ignored.
        /// </summary>
        public DoubleCollection StrokeDashArrayDbC
        {
            get
            {
                return connMod.StrokeDashArray;
            }
            set
            {
                connMod.StrokeDashArray = value;
                this.RaisePropertyChanged("StrokeDashArrayDbC");
            }
        }

        /// <summary>
        /// Changes no state; it only raises a notification for IsSelected so bindings re-read the
        /// selection.
        /// </summary>
        public void toggleIsSelected()
        {
            this.RaisePropertyChanged("IsSelected");
        }

        #endregion

        #region public methods

        /// <summary>
        /// recurses back through the source of connections until there is one
        /// whose parent is not null and is not an adjoiner dot.
        /// </summary>
        /// <returns></returns>
        public Connection traceBack()
        {
            // Starts at the host and looks at where the current connection's source connector
            // sits: with no parent item, or on an adjoiner dot, it moves to that connector's
            // branchConnectionSource. The first connection whose source lies on any other item is
            // returned, so a connection that already starts on a regular item comes back
            // unchanged.
            Connection thisConn = this.Host;
            while (thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
            {
                thisConn = thisConn.connVMod.SourceCt.conVMod.branchConnectionSource;
            }
            return thisConn;
        }

        /// <summary>
        /// recurses back through the source of connections until there is one
        /// whose parent is not null.
        /// </summary>
        /// <returns></returns>
        public Connection traceBackAdjoiner()
        {
            // Unlike traceBack, this walk takes at most 20 steps and can cross adjoiner dots by
            // searching the canvas for the connection that feeds the dot.
            Connection thisConn = this.Host;
            int loopCount = 20;
            bool foundOrigin;
            // Null when the host is not on a canvas; then no connectors are gathered and adjoiner
            // dots cannot be crossed.
            DesignerCanvas theDesigner = (DesignerCanvas)Host.Parent;
            // Items already passed through; a candidate whose source item is in this list is
            // skipped, so the walk does not step back into an item it came from.
            List<DesignerItem> itemList = new List<DesignerItem>();

            // The condition tests for a missing parent item before reading itemType.
            for (; (thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot") && loopCount > 0; loopCount--)
            {
                // A branch connector has no parent item, so the walk follows its branch source.
                if (thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                {
                    // A branch connector with no upstream connection ends the walk at the current
                    // connection.
                    if (thisConn.connVMod.SourceCt.conVMod.branchConnectionSource == null)
                    {
                        break;
                    }
                    thisConn = thisConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                    continue;
                }
                List<Connector> connectors = new List<Connector>();

                foundOrigin = false;
                // Records the item the current connection flows into before looking upstream;
                // walking back from a dot-to-B connection records B, so a connection from B into
                // the dot is never taken as the origin.
                itemList.Add(thisConn.connVMod.SinkCt.conVMod.ParentDesignerItemDI);

                if (theDesigner != null)
                {
                    // Fills connectors with the connectors of the dot item that the current
                    // connection starts from.
                    theDesigner.GetConnectors(thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI, connectors);
                }

                    foreach (var connector in connectors)
                    {
                        // Only the first matching connection found across all connectors is taken.
                        if (!foundOrigin)
                        {
                            foreach (var connection in connector.conVMod.ConnectionsLt)
                            {
                                // A match ends on the same dot item and starts on an unvisited
                                // item; it becomes the current connection and the loop re-tests
                                // whether its own source is still a dot or a branch.
                                if (connection.connVMod.SinkCt.conVMod.ParentDesignerItemDI == thisConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI && !itemList.Contains(connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI))
                                {
                                    thisConn = connection;
                                    foundOrigin = true;
                                    break;
                                }
                            }
                        }
                    }
            }
            // Returns the first connection whose source is on a regular item, the last one reached
            // when a branch source is missing, or whichever was current when the 20 steps ran out;
            // if the dot search finds nothing, the same search repeats until that budget is spent.
            return thisConn;
        }

        /// <summary>
        /// Removes redundant points from a path and returns the cleaned path.
        /// </summary>
        /// <returns></returns>
        public PathGeometry cleanupPaths(PathGeometry toClean)
        {
            // Half a grid cell in each axis: two points closer than this along X are treated as
            // vertically aligned, and likewise along Y.
            double xTolerance;
            double yTolerance;

            
            // Returned empty when the host has no parent canvas.
            PathGeometry toReturn = new PathGeometry();
            DesignerCanvas theDesigner = (DesignerCanvas)Host.Parent;
            if (theDesigner != null)
            {
                Size snapGridSize = theDesigner.GetSnapGridSize();
                xTolerance = snapGridSize.Width / 2;
                yTolerance = snapGridSize.Height / 2;

                // Only the first figure's first segment is read, and it is expected to be a
                // PolyLineSegment; the figure's start point is put in front so the whole route is
                // one point list.
                PolyLineSegment pls = toClean.Figures[0].Segments[0] as PolyLineSegment;
                Point startPoint = toClean.Figures[0].StartPoint;
                
                List<Point> sptlTemp = new List<Point>();
                List<Point> toRem = new List<Point>();
                sptlTemp.Add(startPoint);
                foreach (var p in pls.Points)
                    sptlTemp.Add(p);
               // Each pass removes the point marked by the previous pass, then scans for the first
               // redundant middle point and stops there; passes repeat until a scan marks nothing.
               // With a 10 by 10 grid (tolerance 5), (0,0),(0,20),(0,40),(30,40) loses (0,20)
               // because its X is within 5 of both neighbours; the next pass over
               // (0,0),(0,40),(30,40) marks nothing, leaving two segments.
               do
                {
                    if (toRem != null)
                    {
                        // Remove deletes the first point in the list equal to the marked one.
                        if(toRem.Count >0)
                        foreach (Point p in toRem)
                            sptlTemp.Remove(p);
                    }
                    // A fresh list each pass: the loop condition reads its count, so a pass that
                    // marks nothing ends the loop.
                    toRem = new List<Point>();
                    // With fewer than three points there is no middle point to test, so the
                    // do-loop ends after one pass.
                    if(sptlTemp.Count>2)
                    for (int i = 0; i < sptlTemp.Count - 2; i++)
                    {

                        // A corner whose neighbours share a Y: i to i+1 is vertical and i+2
                        // returns to i's height, so dropping i+1 leaves a straight horizontal run
                        // from i to i+2.
                        if (sptlTemp[i].X == sptlTemp[i + 1].X)
                        {
                            if (sptlTemp[i].Y != sptlTemp[i + 1].Y)
                            {
                                if (sptlTemp[i].Y == sptlTemp[i + 2].Y)
                                {
                                    toRem.Add(sptlTemp[i + 1]);
                                    break;
                                }
                            }
                        }
                        // Mirror case: i to i+1 is horizontal and i+2 returns to i's X, so
                        // dropping i+1 leaves a vertical run.
                        if (sptlTemp[i].Y == sptlTemp[i + 1].Y)
                        {
                            if (sptlTemp[i].X != sptlTemp[i + 1].X)
                            {
                                if (sptlTemp[i].X == sptlTemp[i + 2].X)
                                {
                                    toRem.Add(sptlTemp[i + 1]);
                                    break;
                                }
                            }
                        }
                        // Near-collinear vertically: the middle point's X is within half a cell of
                        // both neighbours, so it adds no visible bend.
                        if (Math.Abs(sptlTemp[i].X - sptlTemp[i + 1].X) < xTolerance)
                        {
                            if (Math.Abs(sptlTemp[i+1].X - sptlTemp[i+2].X)<xTolerance)
                            {
                                toRem.Add(sptlTemp[i + 1]);
                                break;
                            }
                        }
                        // Same test along Y for near-horizontal runs.
                        if (Math.Abs(sptlTemp[i].Y - sptlTemp[i + 1].Y) < yTolerance)
                        {
                            if (Math.Abs(sptlTemp[i + 1].Y - sptlTemp[i + 2].Y) < yTolerance)
                            {
                                toRem.Add(sptlTemp[i + 1]);
                                break;
                            }
                        }

                    }
                } while (toRem.Count > 0);
                        // Rebuilds a single figure: the first point becomes StartPoint and the
                        // rest a stroked polyline.
                        if (sptlTemp.Count > 0)
                {
                    PathFigure pFigOut = new PathFigure();
                    pFigOut.StartPoint = sptlTemp[0];
                    sptlTemp.Remove(sptlTemp[0]);
                    pFigOut.Segments.Add(new PolyLineSegment(sptlTemp, true));
                    toReturn.Figures.Add(pFigOut);
                }
            

        }
        
            return toReturn;
        }

        /// <summary>
        /// Updates the PathGeometry based on a new source of 
        /// -- and or destination for -- a connection 
        /// </summary>

        public void UpdatePathGeometry()
        {
            // Both ends are needed; when a connector setter runs while the other end is still
            // null, this returns without touching the geometry.
            if (this.SourceCt != null && this.SinkCt != null)
            {
                #region Non Manipulation

                PathGeometry routeGeometry = new PathGeometry();
                List<Point> routePoints;
                List<Point> sptlTemp = new List<Point>();

                // With detours PathFinder routes through them; either way each end's connector
                // supplies info that depends on the arrow symbol drawn at that end.
                if (Detours.Count > 0)
                {
                    routePoints = PathFinder.GetConnectionLineWithDetours(SourceCt.conVMod.GetInfo(this.SourceArrowSymbolAS), Detours, SinkCt.conVMod.GetInfo(this.SinkArrowSymbolAS), true);
                }
                else
                {
                    routePoints = PathFinder.GetConnectionLine(SourceCt.conVMod.GetInfo(this.SourceArrowSymbolAS), SinkCt.conVMod.GetInfo(this.SinkArrowSymbolAS), true);

                }

                // Routes with more than three points drop any point whose snapped X or Y is 40 or
                // less; shorter routes keep every snapped point. SnapToGrid is called up to three
                // times per point with the same input.
                if (routePoints.Count > 3)
                {
                    foreach (var routePoint in routePoints)
                    {
                        if (SnapToGrid(routePoint).X > 40)
                            if (SnapToGrid(routePoint).Y > 40)
                                sptlTemp.Add(SnapToGrid(routePoint));
                    }
                }
                else
                {
                    foreach (var routePoint in routePoints)
                    {
                        sptlTemp.Add(SnapToGrid(routePoint));
                    }
                }

                if (sptlTemp != null)
                {
                    if (sptlTemp.Count > 0)
                    {
                        // Remove(sptlTemp[0]) deletes index 0 because List.Remove finds the first
                        // equal item, leaving the rest for the polyline.
                        PathFigure pFigOut = new PathFigure();
                        pFigOut.StartPoint = sptlTemp[0];
                        sptlTemp.Remove(sptlTemp[0]);
                        pFigOut.Segments.Add(new PolyLineSegment(sptlTemp, true));
                        routeGeometry.Figures.Add(pFigOut);
                        // Detoured routes are simplified by cleanupPaths before storing; assigning
                        // PathGeometryPG then recomputes anchors, labels and pattern through its
                        // setter.
                        if (Detours.Count > 0)
                            PathGeometryPG = cleanupPaths(routeGeometry);
                        else
                            PathGeometryPG = routeGeometry;
                        // Runs after the assignment so the stored length matches the geometry just
                        // set.
                        findPathGeometryLength();
                    }
                }


                #endregion
            }
        }

        public Point SnapToGrid(Point element)
        {
            // Rounds each coordinate to the nearest grid line of the canvas holding the source
            // item, then adds 2. With a 10 by 10 grid and (23,37): X remainder 3 is at most half a
            // cell, so X goes down to 20; Y remainder 7 is over half, so Y goes up by 3 to 40; the
            // result is (22,42).
            try
            {
                DesignerItem di;

                // A branch connector has no parent item, so the canvas is found through the item
                // at the origin of the branch chain.
                if (connMod.Source.conVMod.ParentDesignerItemDI == null)
                {
                    di = connMod.Source.conVMod.branchConnectionSource.connVMod.traceBackAdjoiner().connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                }
                else
                {
                    di = connMod.Source.conVMod.ParentDesignerItemDI;
                }
                Size size = ((DesignerCanvas)di.Parent).GetSnapGridSize();

                // Fixed offset added after rounding, so snapped points sit 2 units past the grid
                // line on both axes.
                double SnapValue = 2;
                // Grid size is rounded to whole units before the remainders are taken.
                int snapGridX = Convert.ToInt32(size.Width);
                int snapGridY = Convert.ToInt32(size.Height);

                double xchange = element.X % snapGridX;
                double ychange = element.Y % snapGridY;

                if (xchange <= snapGridX / 2.0)
                    xchange *= -1;
                else xchange = snapGridX - xchange;

                if (ychange <= snapGridY / 2.0)
                    ychange *= -1;
                else ychange = snapGridY - ychange;

                xchange += element.X;
                ychange += element.Y;

                element.X = xchange + SnapValue;
                element.Y = ychange + SnapValue;


                return element;
            }
            catch
            {
                // Any failure along the lookup chain, such as no reachable item or canvas, returns
                // the point unsnapped.
                return element;
            }
        }


        /// <summary>
        /// Sums the straight distances between consecutive points of every PolyLineSegment,
        /// starting each segment from its figure's StartPoint. Start (0,0) with points
        /// (30,0),(30,40) gives 30 + 40 = 70. With no geometry the stored length becomes 0.
        /// </summary>
        private void findPathGeometryLength()
        {
            double length = 0;
            if (PathGeometryPG != null)
            {
                for (int i = 0; i < PathGeometryPG.Figures.Count; i++)
                {
                    for (int j = 0; j < PathGeometryPG.Figures[i].Segments.Count; j++)
                    {
                        // The figure's start is used for every segment; paths built in this class
                        // have one segment per figure.
                        Point prev = PathGeometryPG.Figures[i].StartPoint;
                        PolyLineSegment tempPls = PathGeometryPG.Figures[i].Segments[j] as PolyLineSegment;
                        for (int k = 0; k < tempPls.Points.Count; k++)
                        {
                            Point curr = tempPls.Points[k];
                            // Euclidean distance; taking Math.Abs before squaring does not change
                            // the value.
                            length = length + (Math.Sqrt((Math.Pow((Math.Abs(prev.X - curr.X)), 2) + (Math.Pow((Math.Abs(prev.Y - curr.Y)), 2)))));
                            prev = tempPls.Points[k];
                        }
                    }
                }
            }
            this.PathGeomLengthDbl = length;
        }

        /// <summary>
        /// The source endpoint of the connection.
        /// </summary>
        public Connector SourceCt
        {
            get
            {
                return connMod.Source;
            }
            set
            {
                // Assigning the current connector does nothing. Otherwise the old connector is
                // released first: unsubscribing stops its position changes from rerouting this
                // connection, and the host is taken off its list.
                if (connMod.Source != value)
                {
                    if (connMod.Source != null)
                    {
                        connMod.Source.conVMod.PropertyChanged -= OnConnectorPositionChanged;

                        connMod.Source.conVMod.ConnectionsLt.Remove(this.Host);


                    }
                    connMod.Source = value;
                    if (connMod.Source != null)
                    {
                        // The host joins the new connector's list, and position changes of the new
                        // connector now trigger UpdatePathGeometry.
                        connMod.Source.conVMod.ConnectionsLt.Add(this.Host);


                        connMod.Source.conVMod.PropertyChanged += OnConnectorPositionChanged;
                    }

                    DesignerItem di;
                    if (connMod.Source != null)
                        di = connMod.Source.conVMod.ParentDesignerItemDI;
                    else
                        di = null;

                    // Rerouting is skipped while the item's canvas reports Openning; connectors
                    // with no parent item, or a null assignment, always reroute. di.Parent is cast
                    // to DesignerCanvas.
                    if (di != null)
                    {
                        if (!((DesignerCanvas)di.Parent).Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                        UpdatePathGeometry();
                }
            }
        }
        /// <summary>
        /// Extra endpoint handled with the same detach, attach and reroute steps as SourceCt;
        /// unloadConnection also removes the host from its list.
        /// </summary>
        public Connector ConnectionSource1Ct
        {
            get
            {
                return connMod.ConnectionSource1;
            }
            set
            {
                if (connMod.ConnectionSource1 != value)
                {
                    if (connMod.ConnectionSource1 != null)
                    {
                        connMod.ConnectionSource1.conVMod.PropertyChanged -= OnConnectorPositionChanged;


                        connMod.ConnectionSource1.conVMod.ConnectionsLt.Remove(this.Host);


                    }
                    connMod.ConnectionSource1 = value;
                    if (connMod.ConnectionSource1 != null)
                    {
                        connMod.ConnectionSource1.conVMod.ConnectionsLt.Add(this.Host);


                        connMod.ConnectionSource1.conVMod.PropertyChanged += OnConnectorPositionChanged;
                    }

                    DesignerItem di;
                    if (connMod.ConnectionSource1 != null)
                        di = connMod.ConnectionSource1.conVMod.ParentDesignerItemDI;
                    else
                        di = null;

                    if (di != null)
                    {
                        if (!((DesignerCanvas)di.Parent).Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                        UpdatePathGeometry();
                }
            }
        }

        /// <summary>
        /// The sink endpoint of the connection.
        /// </summary>
        public Connector SinkCt
        {
            get
            {
                return connMod.Sink;
            }
            set
            {
                // Same steps as SourceCt for the sink end: release the old connector, register
                // with the new one, then reroute unless its canvas is opening.
                if (connMod.Sink != value)
                {
                    if (connMod.Sink != null)
                    {
                        connMod.Sink.conVMod.PropertyChanged -= OnConnectorPositionChanged;


                        connMod.Sink.conVMod.ConnectionsLt.Remove(this.Host);


                    }
                    connMod.Sink = value;
                    if (connMod.Sink != null)
                    {
                        connMod.Sink.conVMod.ConnectionsLt.Add(this.Host);


                        connMod.Sink.conVMod.PropertyChanged += OnConnectorPositionChanged;
                    }


                    DesignerItem di;
                    if (connMod.Sink != null)
                        di = connMod.Sink.conVMod.ParentDesignerItemDI;
                    else
                        di = null;

                    if (di != null)
                    {
                        if (!((DesignerCanvas)di.Parent).Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                        UpdatePathGeometry();
                }
            }
        }
        /// <summary>
        /// Second sink-side connector, handled with the same steps as ConnectionSource1Ct.
        /// </summary>
        public Connector ConnectionSink1Ct
        {
            get
            {
                return connMod.ConnectionSink1;
            }
            set
            {
                if (connMod.ConnectionSink1 != value)
                {
                    if (connMod.ConnectionSink1 != null)
                    {
                        connMod.ConnectionSink1.conVMod.PropertyChanged -= OnConnectorPositionChanged;


                        connMod.ConnectionSink1.conVMod.ConnectionsLt.Remove(this.Host);


                    }
                    connMod.ConnectionSink1 = value;
                    if (connMod.ConnectionSink1 != null)
                    {
                        connMod.ConnectionSink1.conVMod.ConnectionsLt.Add(this.Host);


                        connMod.ConnectionSink1.conVMod.PropertyChanged += OnConnectorPositionChanged;
                    }

                    DesignerItem di;
                    if (connMod.ConnectionSink1 != null)
                        di = connMod.ConnectionSink1.conVMod.ParentDesignerItemDI;
                    else
                        di = null;

                    if (di != null)
                    {
                        if (!((DesignerCanvas)di.Parent).Openning)
                        {
                            UpdatePathGeometry();
                        }
                    }
                    else
                        UpdatePathGeometry();
                }
            }
        }






        public void splitConnection(Point location)
        {

        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the connection path based the paths source --or destination 
        /// and then calls methods to update arrow path finders and label positions.
        /// </summary>
        /// <param name="fractionTarget">
        /// Specifies the source portion of the connection that should be updated
        /// by this action.
        /// </param>
        private void UpdateAnchorPosition(Connector fractionTarget)
        {
            // Every failure inside is swallowed, leaving whatever anchor, label and pattern values
            // were already set.
            try
            {
                if (PathGeometryPG != null)
                {
                    Point pointSource;
                    Point tangentSource;
                    // Fractions are of total path length, 0 the start, 1 the end and 0.5 the
                    // midpoint; each tangent is the direction of the path at that point.
                    PathGeometryPG.GetPointAtFractionLength(0.0, out pointSource, out tangentSource);
                    Point pointSink;
                    Point tangentSink;
                    PathGeometryPG.GetPointAtFractionLength(1, out pointSink, out tangentSink);
                    Point pointMidSource;
                    Point tangentMidSource;
                    PathGeometryPG.GetPointAtFractionLength(0.5, out pointMidSource, out tangentMidSource);

                    // With a target, the branch connector and ConnectorLocationPt move to the
                    // point at that connector's stored fraction, shifted 4 units left and up.
                    if (fractionTarget != null)
                    {
                        Point pointTarget;
                        Point tangentTarget;
                        PathGeometryPG.GetPointAtFractionLength(fractionTarget.conVMod.ConnectorLocationFractionDB, out pointTarget, out tangentTarget);
                        ConnectorLocationPt = new Point(pointTarget.X - 4, pointTarget.Y - 4);
                        fractionTarget.conVMod.PositionPt = new Point(pointTarget.X - 4, pointTarget.Y - 4);
                    }

                    // The source angle uses the reversed tangent so it points away from the line,
                    // the sink uses it as is. A path leaving and arriving rightward has tangent
                    // (1,0) at both ends, giving 180 degrees at the source and 0 at the sink.
                    AnchorAngleSourceDbl = Math.Atan2(-tangentSource.Y, -tangentSource.X) * 360 / (2 * Math.PI);
                    AnchorAngleSinkDbl = Math.Atan2(tangentSink.Y, tangentSink.X) * 360 / (2 * Math.PI);
                    // Pulls the sink anchor back 5 units along the line, so an end at (100,50)
                    // heading right becomes (95,50); the sink label below uses this moved point.
                    pointSink.Offset(-tangentSink.X * 5, -tangentSink.Y * 5);

                    MidpointConnectorLocationPt = new Point(pointMidSource.X - 4, pointMidSource.Y - 4);
                    AnchorPositionSourcePt = pointSource;
                    AnchorPositionSinkPt = pointSink;

                    // Must run before the label offsets below, which branch on the angles it sets.
                    UpdateLabelAngles();

                    // Source label: at angle 0 it sits 40 left when the line leaves heading left
                    // (tangent X exactly -1), else 10 right; at 90 it sits 10 below; any other
                    // angle puts it 10 above.
                    if (SourceAngleIt == 0)
                    {
                        if (tangentSource.X == -1)
                        {
                            LabelPosition1Pt = new Point(pointSource.X - 40, pointSource.Y);
                        }
                        else
                        {
                            LabelPosition1Pt = new Point(pointSource.X + 10, pointSource.Y);
                        }
                    }
                    else if (SourceAngleIt == 90)
                    {
                        LabelPosition1Pt = new Point(pointSource.X, pointSource.Y + 10);
                    }
                    else
                    {
                        LabelPosition1Pt = new Point(pointSource.X, pointSource.Y - 10);
                    }

                    // Sink label: at angle 0 it sits 10 right when the line arrives heading left,
                    // else 20 left; at 90 it moves 5 left and 20 up; any other angle puts it 5
                    // right and 20 down.
                    if (SinkAngleIt == 0)
                    {
                        if (tangentSink.X == -1)
                        {
                            LabelPosition2Pt = new Point(pointSink.X + 10, pointSink.Y);
                        }
                        else
                        {
                            LabelPosition2Pt = new Point(pointSink.X - 20, pointSink.Y);
                        }
                    }
                    else if (SinkAngleIt == 90)
                    {
                        LabelPosition2Pt = new Point(pointSink.X - 5, pointSink.Y - 20);
                    }
                    else
                    {
                        LabelPosition2Pt = new Point(pointSink.X + 5, pointSink.Y + 20);
                    }

                    // The pattern is re-evaluated on each geometry change, which also reapplies
                    // the branch-origin marker.
                    UpdateConnectionPattern();
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Updates the angle from which path markers will be drawn (straight up, straight down, straight left, straight right).
        /// </summary>
        private void UpdateLabelAngles()
        {
            // Orientations other than the four tested leave the previous angle. Source Top gives
            // -90 and Bottom 90, while the sink below uses 90 for Top and -90 for Bottom.
            if (SourceCt.conVMod.Orientation == ConnectorOrientation.Left || SourceCt.conVMod.Orientation == ConnectorOrientation.Right)
            {
                SourceAngleIt = 0;
            }
            if (SourceCt.conVMod.Orientation == ConnectorOrientation.Top)
            {
                SourceAngleIt = -90;
            }
            if (SourceCt.conVMod.Orientation == ConnectorOrientation.Bottom)
            {
                SourceAngleIt = 90;
            }
            if (SinkCt.conVMod.Orientation == ConnectorOrientation.Left || SinkCt.conVMod.Orientation == ConnectorOrientation.Right)
            {
                SinkAngleIt = 0;
            }
            if (SinkCt.conVMod.Orientation == ConnectorOrientation.Top)
            {
                SinkAngleIt = 90;
            }
            if (SinkCt.conVMod.Orientation == ConnectorOrientation.Bottom)
            {
                SinkAngleIt = -90;
            }

        }

        /// <summary>
        /// Updates the line pattern of the connection: dotted or solid.
        /// </summary>
        private void UpdateConnectionPattern()
        {
            // Chooses dotted for bit-valued signals and solid otherwise, checking in order the
            // output block, the input block, the source item, the sink item, and finally the item
            // reached by tracing back from a branch. A value counts as a bit only when it is
            // exactly "BIT" or "Bit".
            if (!this.HideConnection)
            {
                // The output block decides whenever it is present, using its DefaultTagType.
                if (OutputBi != null)
                {
                    if (OutputBi.DefaultTagType == "BIT" || OutputBi.DefaultTagType == "Bit")
                    {
                        DottedPathVisibilityVb = Visibility.Visible;
                        PathVisibilityVb = Visibility.Hidden;
                    }
                    else
                    {
                        DottedPathVisibilityVb = Visibility.Hidden;
                        PathVisibilityVb = Visibility.Visible;
                    }



                }
                else if (InputBi != null)
                {
                    if (InputBi.DefaultTagType == "BIT" || InputBi.DefaultTagType == "Bit")
                    {
                        DottedPathVisibilityVb = Visibility.Visible;
                        PathVisibilityVb = Visibility.Hidden;
                    }
                    else
                    {
                        DottedPathVisibilityVb = Visibility.Hidden;
                        PathVisibilityVb = Visibility.Visible;
                    }



                }
                else if (SourceCt.conVMod.ParentDesignerItemDI != null)
                {
                    // The item type selects which field holds the value type; item types not
                    // handled in this branch leave both visibilities unchanged.
                    if (SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                    {
                        if (OutputBi != null)
                        {
                            if (OutputBi.InternalType == "BIT" || OutputBi.InternalType == "Bit")
                            {
                                DottedPathVisibilityVb = Visibility.Visible;
                                PathVisibilityVb = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                        else if (SourceCt.conVMod.ParentDesignerItemDI.valType == "BIT" || SourceCt.conVMod.ParentDesignerItemDI.valType == "Bit")
                        {
                            DottedPathVisibilityVb = Visibility.Visible;
                            PathVisibilityVb = Visibility.Hidden;
                        }
                        else
                        {
                            DottedPathVisibilityVb = Visibility.Hidden;
                            PathVisibilityVb = Visibility.Visible;
                        }
                    }
                    // A data tag flag without a tag falls back to solid.
                    if (SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                    {
                        if (SourceCt.conVMod.ParentDesignerItemDI.dt != null)
                        {
                            if (SourceCt.conVMod.ParentDesignerItemDI.dt.valueType == "BIT" || SourceCt.conVMod.ParentDesignerItemDI.dt.valueType == "Bit")
                            {
                                DottedPathVisibilityVb = Visibility.Visible;
                                PathVisibilityVb = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                        else
                        {
                            DottedPathVisibilityVb = Visibility.Hidden;
                            PathVisibilityVb = Visibility.Visible;
                        }
                    }
                    // For an off-page connector, a block without a SourceBlock leaves the pattern
                    // unchanged, while no block at all gives solid.
                    if (SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                    {
                        if (SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                        {
                            if (SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                            {
                                if (SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.valType == "BIT" || SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.valType == "Bit")
                                {
                                    DottedPathVisibilityVb = Visibility.Visible;
                                    PathVisibilityVb = Visibility.Hidden;
                                }
                                else
                                {
                                    DottedPathVisibilityVb = Visibility.Hidden;
                                    PathVisibilityVb = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            DottedPathVisibilityVb = Visibility.Hidden;
                            PathVisibilityVb = Visibility.Visible;
                        }
                    }
                }
                else if (SinkCt.conVMod.ParentDesignerItemDI != null)
                {
                    // Reached only when the source connector has no parent item.
                    if (SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                    {
                        if (SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                        {
                            if (SinkCt.conVMod.ParentDesignerItemDI.dt.valueType == "BIT" || SinkCt.conVMod.ParentDesignerItemDI.dt.valueType == "Bit")
                            {
                                DottedPathVisibilityVb = Visibility.Visible;
                                PathVisibilityVb = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                        else
                        {
                            DottedPathVisibilityVb = Visibility.Hidden;
                            PathVisibilityVb = Visibility.Visible;
                        }
                    }

                    // Alarm tag flags are always dotted.
                    if (SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                    {
                        DottedPathVisibilityVb = Visibility.Visible;
                        PathVisibilityVb = Visibility.Hidden;
                    }


                    if (SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                    {
                        Connection SourceBranch;
                        // For an off-page connector the pattern comes from the output block of the
                        // connection found by tracing back from the source's branch; if that has
                        // no output block, nothing changes.
                        SourceBranch = SourceCt.conVMod.branchConnectionSource.connVMod.traceBackAdjoiner();

                        if (SourceBranch.connVMod.OutputBi != null)
                        {
                            if (SourceBranch.connVMod.OutputBi.InternalType == "BIT" || SourceBranch.connVMod.OutputBi.InternalType == "Bit")
                            {
                                DottedPathVisibilityVb = Visibility.Visible;
                                PathVisibilityVb = Visibility.Hidden;
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    // Neither end sits on an item, so the source is treated as a branch connector
                    // and the pattern is taken from upstream; a missing branch source leaves the
                    // pattern as it was.
                    Connection SourceBranch;
                    SourceBranch = SourceCt.conVMod.branchConnectionSource;
                    if (SourceBranch != null)
                    {
                        // Traces further only when the branch's own source is another branch
                        // connector with an upstream connection, or an adjoiner dot; otherwise the
                        // branch connection itself is the origin.
                        if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null && SourceBranch.connVMod.SourceCt.conVMod.branchConnectionSource != null || SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType=="AdjoinerDot")
                        {
                            SourceBranch = SourceBranch.connVMod.traceBackAdjoiner();
                        }

                        // The item-type test and the bit test both use the traced origin's
                        // source item.
                        if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                        {
                            if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt != null)
                            {
                                if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt.valueType == "BIT" || SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt.valueType == "Bit")
                                {
                                    DottedPathVisibilityVb = Visibility.Visible;
                                    PathVisibilityVb = Visibility.Hidden;
                                }
                                else
                                {
                                    DottedPathVisibilityVb = Visibility.Hidden;
                                    PathVisibilityVb = Visibility.Visible;
                                }
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                        if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                        {
                            if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                            {
                                if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                {
                                    if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.valType == "BIT" || SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.valType == "Bit")
                                    {
                                        DottedPathVisibilityVb = Visibility.Visible;
                                        PathVisibilityVb = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        DottedPathVisibilityVb = Visibility.Hidden;
                                        PathVisibilityVb = Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                DottedPathVisibilityVb = Visibility.Hidden;
                                PathVisibilityVb = Visibility.Visible;
                            }
                        }
                        // For a block origin this connection's own InputBi decides, and only when
                        // the origin connection has an input block as well.
                        if (SourceBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            if (SourceBranch.connVMod.InputBi != null)
                            {
                                if (InputBi != null)
                                {
                                    if (InputBi.DefaultTagType == "BIT" || InputBi.DefaultTagType == "Bit")
                                    {
                                        DottedPathVisibilityVb = Visibility.Visible;
                                        PathVisibilityVb = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        DottedPathVisibilityVb = Visibility.Hidden;
                                        PathVisibilityVb = Visibility.Visible;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            else
            {
                // Hidden connections lose both arrow symbols, both lines and both end labels.
                SinkArrowSymbolAS = ArrowSymbol.None;
                SourceArrowSymbolAS = ArrowSymbol.None;
                DottedPathVisibilityVb = Visibility.Hidden;
                PathVisibilityVb = Visibility.Hidden;
                SinkTxtVisibilityVb = Visibility.Hidden;
                SourceTxtVisibilityVb = Visibility.Hidden;
            }

            // Runs in both branches, so a branch origin gets its circle marker back even when the
            // connection is hidden.
            setBranchOriginGraphic();

        }
        private void setBranchOriginGraphic()
        {
            // A source with no parent item that is flagged as a connection connector marks the
            // start of a branch: the output short name is blanked and a circle indicator is drawn
            // at the source end. Any other source leaves both untouched.
            if (this.connMod.Source.conVMod.ParentDesignerItemDI == null && this.connMod.Source.conVMod.isConnectionConnector == true)
            {
                this.OutputShortNameTxT = "";
                this.SourceArrowSymbolAS = ArrowSymbol.CircleIndicator;
            }
        }


        /// <summary>
        /// Called when the position of one of the endpoints of a connection changes
        /// </summary>
        /// <param name="sender">
        /// The endpoint connector that whose position changed.
        /// </param>
        /// <param name="e">
        /// Information about the notification.
        /// </param>
        private void OnConnectorPositionChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only notifications named "Position" reroute; other connector property changes are
            // ignored.
            if (e.PropertyName.Equals("Position"))
            {
                UpdatePathGeometry();
            }
        }
        #endregion

        #region methods related to connection deletion

        public void unloadBranches(Connector temp)
        {

            // Unloads every connection attached to the given connector and takes each off its
            // canvas. The list is copied first so that, if unloading removes entries from the
            // connector's list, the loop over the copy stays valid.
            if (temp.conVMod.ConnectionsLt.Count > 0)
            {
                List <Connection> connList = new List<Connection>();

                foreach (Connection c in temp.conVMod.ConnectionsLt)
                {
                    connList.Add(c);
                }

                foreach (Connection con in connList)
                {
                    con.unloadConnection();
                    // Connections not on a canvas are only unloaded; those on one are also removed
                    // from the canvas children and from the canvas view model's connection list.
                    if (con.Parent != null)
                    {
                        DesignerCanvas parent = (DesignerCanvas)con.Parent;
                        parent.Children.Remove(con);
                        if (parent.canVMod.ConnectionsLt.Contains(con))
                            parent.canVMod.ConnectionsLt.Remove(con);
                    }

                }
            }

        }

        
        public void unloadConnection(Connection ThisConn)
        {
            // Does nothing when the connection has no source. Otherwise it removes ThisConn from
            // the lists of all four endpoint connectors, detaches tag flags from off-page blocks,
            // and removes the connection's adorner last.
            if (this.SourceCt != null)
            {

                if (this.ConnectionSource1Ct != null)
                {
                    if (this.ConnectionSource1Ct.conVMod.ConnectionsLt.Contains<Connection>(ThisConn))
                    {
                        this.ConnectionSource1Ct.conVMod.ConnectionsLt.Remove(ThisConn);
                    }
                }
                if (this.ConnectionSink1Ct != null)
                {
                    if (this.ConnectionSink1Ct.conVMod.ConnectionsLt.Contains<Connection>(ThisConn))
                    {
                        this.ConnectionSink1Ct.conVMod.ConnectionsLt.Remove(ThisConn);
                    }
                }
                if (this.SourceCt != null)
                {

                    // A data or alarm tag flag at the source is taken out of its off-page block
                    // and its tag marked not off-pageable.
                    if (this.SourceCt.conVMod.ParentDesignerItemDI != null)
                    {
                        if (this.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                        {
                            if (this.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                            {
                                this.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.removeItem(this.SourceCt.conVMod.ParentDesignerItemDI);
                                this.SourceCt.conVMod.ParentDesignerItemDI.dt.OffPageable = false;
                            }
                        }
                        if (this.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                        {
                            if (this.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                            {
                                this.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.removeItem(this.SourceCt.conVMod.ParentDesignerItemDI);
                                this.SourceCt.conVMod.ParentDesignerItemDI.at.OffPageable = false;
                            }
                        }
                    }
                    if (this.SourceCt.conVMod.ConnectionsLt.Contains<Connection>(ThisConn))
                    {
                        this.SourceCt.conVMod.ConnectionsLt.Remove(ThisConn);
                    }
                }
                if (this.SinkCt != null)
                {
                    // The sink side does the same, with null checks on the tag before clearing
                    // OffPageable.
                    if (this.SinkCt.conVMod.ParentDesignerItemDI != null)
                    {
                        if (this.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                        {
                            if (this.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                            {
                                this.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock.removeItem(this.SinkCt.conVMod.ParentDesignerItemDI);
                                if (this.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                                {
                                    this.SinkCt.conVMod.ParentDesignerItemDI.dt.OffPageable = false;
                                }
                            }
                        }
                        if (this.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                        {
                            if (this.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                            {
                                this.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock.removeItem(this.SinkCt.conVMod.ParentDesignerItemDI);
                                if (this.SinkCt.conVMod.ParentDesignerItemDI.at != null)
                                {
                                    this.SinkCt.conVMod.ParentDesignerItemDI.at.OffPageable = false;
                                }
                            }
                        }
                    }
                    if (this.SinkCt.conVMod.ConnectionsLt.Contains<Connection>(ThisConn))
                    {
                        this.SinkCt.conVMod.ConnectionsLt.Remove(ThisConn);
                    }
                }

                ThisConn.removeAdorner();
            }
        }

        #endregion


        #region methods related to tracking connector movement

        /// <summary>
        /// Forces update of the path geometry
        /// </summary>
        public void forceGeometryUpdate()
        {
                // Reroutes, then recomputes anchors explicitly so they refresh even when
                // UpdatePathGeometry returns early or assigns no new geometry.
                UpdatePathGeometry();
                UpdateAnchorPosition(null);
        }

        /// <summary>
        /// forces anchor update while specifying a target connector
        /// </summary>
        /// <param name="temp"></param>
        public void forceAnchorUpdate(Connector temp)
        {
                // Moves the given connector to its stored fraction along the current path without
                // rerouting.
                UpdateAnchorPosition(temp);
        }

        #endregion



        /// <summary>
        /// finds the length of the first segment up to the point you want to find, which is noted 
        /// as a point target
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public double findLengthUpToPoint(Point target)
        {
            // Walks the path point by point. On axis-aligned segments it steps 5 units at a time
            // from the segment start and stops at the first step within 5 units of target on both
            // axes, adding the distance to that step; otherwise the whole segment length is added.
            // Sloped segments are never stepped, only added whole. Without geometry or figures it
            // returns 0.
            bool targetFound = false;
            double d = 0;

            if (PathGeometryPG != null)
            {
                if (PathGeometryPG.Figures != null)
                    if (PathGeometryPG.Figures.Count > 0)
                    {
                        for (int i = 0; i < PathGeometryPG.Figures.Count; i++)
                        {
                            if (!targetFound)
                            {
                                for (int j = 0; j < PathGeometryPG.Figures[i].Segments.Count; j++)
                                {
                                    if (!targetFound)
                                    {
                                        Point prev = PathGeometryPG.Figures[i].StartPoint;
                                        PolyLineSegment tempPls = PathGeometryPG.Figures[i].Segments[j] as PolyLineSegment;
                                        for (int k = 0; k < tempPls.Points.Count; k++)
                                        {
                                            if (!targetFound)
                                            {
                                                Point currLocationBig = tempPls.Points[k];
                                                double prevX = prev.X;
                                                double prevY = prev.Y;

                                                // Start (0,0), points (100,0),(100,50), target
                                                // (102,31): the horizontal segment steps X from 0 to
                                                // 95 without a match and adds 100; on the vertical
                                                // one Y reaches 30, within 5 on both axes, adding
                                                // 30, so 130 is returned.
                                                if (prevX == currLocationBig.X)
                                                {
                                                    if (prevY < currLocationBig.Y)
                                                    {
                                                        while (prevY < currLocationBig.Y && !targetFound)
                                                        {
                                                            if (Math.Abs(target.Y - prevY) < 5 && Math.Abs(target.X - prevX) < 5)
                                                            {
                                                                targetFound = true;
                                                            }
                                                            else
                                                            {
                                                                prevY = prevY + 5;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        while (prevY > currLocationBig.Y && !targetFound)
                                                        {
                                                            if (Math.Abs(target.Y - prevY) < 5 && Math.Abs(target.X - prevX) < 5)
                                                            {
                                                                targetFound = true;
                                                            }
                                                            else
                                                            {
                                                                prevY = prevY - 5;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (prevY == currLocationBig.Y)
                                                {
                                                    if (prevX < currLocationBig.X)
                                                    {
                                                        while (prevX < currLocationBig.X && !targetFound)
                                                        {
                                                            if (Math.Abs(target.X - prevX) < 5 && Math.Abs(target.Y - prevY) < 5)
                                                            {
                                                                targetFound = true;
                                                            }
                                                            else
                                                            {
                                                                prevX = prevX + 5;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        while (prevX > currLocationBig.X && !targetFound)
                                                        {
                                                            if (Math.Abs(target.X - prevX) < 5 && Math.Abs(target.Y - prevY) < 5)
                                                            {
                                                                targetFound = true;
                                                            }
                                                            else
                                                            {
                                                                prevX = prevX - 5;
                                                            }
                                                        }
                                                    }
                                                }

                                                // The distance is measured to the stepped position,
                                                // not to the target itself.
                                                if (targetFound)
                                                {
                                                    d = d + (Math.Sqrt((Math.Pow((Math.Abs(prev.X - prevX)), 2) + (Math.Pow((Math.Abs(prev.Y - prevY)), 2)))));

                                                    // Break leaves the point loop; the targetFound
                                                    // checks then skip the remaining segments and
                                                    // figures.
                                                    break;
                                                }
                                                else
                                                {
                                                    d = d + (Math.Sqrt((Math.Pow((Math.Abs(prev.X - currLocationBig.X)), 2) + (Math.Pow((Math.Abs(prev.Y - currLocationBig.Y)), 2)))));

                                                    prev = tempPls.Points[k];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // If no step ever matched, this is the full path length.
                        return d;
                    }
            }
            return 0;
        }



        public void OnMouseMove(Connection conn, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStartPoint = null;
            }
            // Looks up the decorator by template part name and applies its template so that
            // BranchConnector, defined inside that template, can be found.
            Control ConnectorDecorator = conn.Template.FindName("PART_ConnectorDec", conn) as Control;
            ConnectorDecorator.ApplyTemplate();
            Connector branchConnector = ConnectorDecorator.Template.FindName("BranchConnector", ConnectorDecorator) as Connector;

            // On every move, with or without a button held, the branch connector follows the
            // pointer: its fraction is the path length up to the pointer divided by the total, so
            // 130 units along a 200-unit path gives 0.65.
            if (branchConnector != null)
            {

                DesignerCanvas parent = VisualTreeHelper.GetParent(conn) as DesignerCanvas;

                // Refreshes the stored total length before it is used as the divisor.
                findPathGeometryLength();

                branchConnector.conVMod.ConnectorLocationFractionDB = ((findLengthUpToPoint(e.GetPosition(parent)) / this.connMod.pathGeomLength));

                UpdateAnchorPosition(branchConnector);
            }


            // A middle-button drag over a branch connector that already has connections also swaps
            // the decorator template and reorients the connector toward its first connection's
            // sink.
            if (e.MiddleButton == MouseButtonState.Pressed && branchConnector != null && branchConnector.IsMouseOver && branchConnector.conVMod.ConnectionsLt.Count != 0)
            {
                DesignerCanvas parent = VisualTreeHelper.GetParent(conn) as DesignerCanvas;

                branchConnector.conVMod.ConnectorLocationFractionDB = ((findLengthUpToPoint(e.GetPosition(parent)) / this.connMod.pathGeomLength));

                UpdateAnchorPosition(branchConnector);

                parent.canVMod.setConnectionConnectorDecoratorTemplate(conn);

                if(branchConnector.conVMod.ConnectionsLt.Count != 0)
                { 
                Connection alignWith = branchConnector.conVMod.ConnectionsLt[0];
                // The larger of the horizontal and vertical distances from pointer to that sink
                // picks the axis: horizontal gives Right when the pointer is left of the sink and
                // Left when right of it; vertical gives Bottom when above and Top when below.
                // Pointer (10,50) and sink (100,60) give 90 against 10, so Right. Equal distances
                // change nothing.
                if (e.GetPosition(conn).X < alignWith.connVMod.SinkCt.conVMod.PositionPt.X)
                {
                    if (Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.X - e.GetPosition(conn).X) > Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.Y - e.GetPosition(conn).Y))
                        branchConnector.conVMod.Orientation = ConnectorOrientation.Right;
                }
                if (e.GetPosition(conn).X > alignWith.connVMod.SinkCt.conVMod.PositionPt.X)
                {
                    if (Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.X - e.GetPosition(conn).X) > Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.Y - e.GetPosition(conn).Y))
                        branchConnector.conVMod.Orientation = ConnectorOrientation.Left;
                }
                if (e.GetPosition(conn).Y < alignWith.connVMod.SinkCt.conVMod.PositionPt.Y)
                {
                    if (Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.X - e.GetPosition(conn).X) < Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.Y - e.GetPosition(conn).Y))
                        branchConnector.conVMod.Orientation = ConnectorOrientation.Bottom;
                }
                if (e.GetPosition(conn).Y > alignWith.connVMod.SinkCt.conVMod.PositionPt.Y)
                {
                    if (Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.X - e.GetPosition(conn).X) < Math.Abs(alignWith.connVMod.SinkCt.conVMod.PositionPt.Y - e.GetPosition(conn).Y))
                        branchConnector.conVMod.Orientation = ConnectorOrientation.Top;
                }
                }
            }

        }
        public void OnMouseDown(Connection conn, MouseButtonEventArgs e)
        {


            // If the user clicked on the connection we want to
            // select it. Since the connection is contained within
            // a canvas that supports multiple selection (DesignerCanvas)
            // we need to manually select the connection.


            DesignerCanvas designer = VisualTreeHelper.GetParent(conn) as DesignerCanvas;

            // Outside a DesignerCanvas no selection change happens, but the event is still marked
            // handled below.
            if (designer != null)
            {
                // If the Control or Shift key is pressed we toggle the selection
                if ((Keyboard.Modifiers & (ModifierKeys.Control |
                                           ModifierKeys.Shift)) != 0)
                {
                    if (conn.IsSelected)
                        designer.SelectionService.RemoveFromSelection(conn);
                    else
                        designer.SelectionService.AddToSelection(conn);
                }
                // Otherwise we explicitly add this connection to the current selection
                else if (!conn.IsSelected)
                {
                    designer.SelectionService.SelectItem(conn);
                }
            }

            // Ensure that we don't let ButtonBase handle the mouse events otherwise
            // the connection will become unselected.
            e.Handled = true;
        }
    }
}
