/*
 * Wraps a DesignerCanvas in a dockable document. The canvas sits inside a white border, inside a
 * ZoomAndPanControl, inside a ScrollViewer, and the tab title is bound to canVMod's Title.
 * Activation, resize and scroll events all restart one shared 250 ms timer, so Update_viewed runs
 * once after the events stop. Update_viewed syncs canVMod's CurrViewDItemsLt and
 * CurrViewConnectionsLt with the children currently overlapping the scroller. It then calls
 * ModbusListsChanged when pcc4NMtoUse.newEx has continueReading set.
 */
using VelvaVio.View.DesignerCanvas;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using ZoomAndPan;




namespace VelvaVio.View
{
    public class CanvasDocument : LayoutDocument
    {
        public DesignerCanvas.DesignerCanvas thisCanvas;
        /// <summary>
        /// Kept as a field because Update_viewed uses it as the viewport that children are tested
        /// against.
        /// </summary>
        private ScrollViewer scroller;

        public int NodeNumber
        {
            get { return this.thisCanvas.canVMod.Node; }
        }

        public int PageNumber
        {
            get { return this.thisCanvas.canVMod.Page; }
        }

        /// <summary>
        /// Shared by the three event handlers as a single debounce timer; its interval and Tick
        /// handler are set in the constructor.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();

        public CanvasDocument(DesignerCanvas.DesignerCanvas dc)
        {
            this.thisCanvas = dc;

            // The binding source is canVMod, so the document's title follows canVMod's Title
            // property without manual updates.
            Binding b = new Binding("Title");
            b.Source = dc.canVMod;
            BindingOperations.SetBinding(this, CanvasDocument.TitleProperty, b);


            // This local shadows the field of the same name; the next line stores it so later
            // handlers can reach it.
            ScrollViewer scroller = new ScrollViewer();
            this.scroller = scroller;
            scroller.CanContentScroll = true;
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            ZoomAndPanControl zoomAndPan = new ZoomAndPanControl();
            // Limits zooming out to 20% of the content's natural size.
            zoomAndPan.MinContentScale = 0.2;
            zoomAndPan.Background = Brushes.LightGray;
            zoomAndPan.ContentOffsetX = 0;
            zoomAndPan.ContentOffsetY = 0;

            Border borderForControl = new Border();
            borderForControl.Background = Brushes.White;
            borderForControl.BorderThickness = new Thickness(5);
            borderForControl.BorderBrush = new SolidColorBrush(Colors.Black);
            borderForControl.Margin = new Thickness(0, 0, 0, 0);

            // The canvas's current parent must be null or a Border, or the cast throws. It is
            // detached first because a WPF element can have only one parent, and adding it to
            // borderForControl while it is still attached would fail.
            Border bo = (Border)thisCanvas.Parent;
            if (bo != null)
            {
                bo.Child = null;
            }

            borderForControl.Child = thisCanvas;

            zoomAndPan.Content = borderForControl;
            scroller.Content = zoomAndPan;

            this.Content = scroller;

            this.IsSelectedChanged += new EventHandler(App.Instance.StartWindow.Document_selectionChanged);
            scroller.SizeChanged += new SizeChangedEventHandler(scroller_SizeChanged);
            scroller.ScrollChanged += new ScrollChangedEventHandler(Scroll_Changed);

            this.IsActiveChanged += new EventHandler(CanvasDocument_IsActiveChanged);
            // 250 ms is the quiet period that must pass after the last triggering event before the
            // visible lists are recomputed.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Tick += new EventHandler(timer_Tick);
        }



        private void CanvasDocument_IsActiveChanged(object sender, EventArgs e)
        {
            // Stopping and starting restarts the interval. For example, events at 0, 100 and 200
            // ms produce one Tick at about 450 ms instead of three.
            if (timer.IsEnabled)
            {
                // reset and do over in 250 milliseconds
                timer.Stop();
            }
            timer.Start();
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each burst of events yields exactly one Update_viewed.
            timer.Stop();
            Update_viewed();
        }

        private void scroller_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (timer.IsEnabled)
            {
                // reset and do over in 250 milliseconds
                timer.Stop();
            }
            timer.Start();
        }

        private void Scroll_Changed(object sender, ScrollChangedEventArgs e)
        {
            if (timer.IsEnabled)
            {
                // reset and do over in 250 milliseconds
                timer.Stop();
            }
            timer.Start();

        }

        /// <summary>
        /// Adds every DesignerItem or Connection child that overlaps the scroller to its canVMod
        /// list, and removes those that no longer do. The Contains checks keep each list free of
        /// duplicates, so repeated calls leave the lists unchanged when nothing moved.
        /// </summary>
        private void Update_viewed()
        {
            // Each child is cast to FrameworkElement as the loop iterates.
            foreach (FrameworkElement frame in this.thisCanvas.Children)
            {
                if (frame != null)
                {
                    if (IsUserVisible(frame, scroller))
                    {
                        // Exact type comparison means subclasses of DesignerItem or Connection are
                        // never added to or removed from either list.
                        if (frame.GetType() == typeof(DesignerItem))
                        {
                            if (!(this.thisCanvas.canVMod.CurrViewDItemsLt.Contains((DesignerItem)frame)))
                            {
                                this.thisCanvas.canVMod.CurrViewDItemsLt.Add((DesignerItem)frame);
                            }
                        }
                        else if (frame.GetType() == typeof(Connection))
                        {
                            if (!(this.thisCanvas.canVMod.CurrViewConnectionsLt.Contains((Connection)frame)))
                            {
                                this.thisCanvas.canVMod.CurrViewConnectionsLt.Add((Connection)frame);
                            }
                        }
                    }
                    else // not onscreen
                    {
                        if (frame.GetType() == typeof(DesignerItem))
                        {
                            if (this.thisCanvas.canVMod.CurrViewDItemsLt.Contains((DesignerItem)frame))
                            {
                                this.thisCanvas.canVMod.CurrViewDItemsLt.Remove((DesignerItem)frame);
                            }
                        }
                        else if (frame.GetType() == typeof(Connection))
                        {
                            if (this.thisCanvas.canVMod.CurrViewConnectionsLt.Contains((Connection)frame))
                            {
                                this.thisCanvas.canVMod.CurrViewConnectionsLt.Remove((Connection)frame);
                            }
                        }
                    }
                }
            }

            // Each link of the chain is null-checked in order, so ModbusListsChanged is called
            // only when the whole chain exists and continueReading is true.
            if (this.thisCanvas.canVMod.pcc4NMtoUse != null && this.thisCanvas.canVMod.pcc4NMtoUse.newEx != null && this.thisCanvas.canVMod.pcc4NMtoUse.newEx.continueReading) // read changed Output Object values
            {
                this.thisCanvas.canVMod.pcc4NMtoUse.newEx.ModbusListsChanged();
            }
        }

        /// <summary>
        /// An element counts as visible when its bounds overlap the
        /// container. The element must be a descendant of the container, or TransformToAncestor
        /// throws.
        /// </summary>
        private Boolean IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            // An element that is collapsed, hidden or outside the visual tree is treated as
            // off-screen without computing a transform.
            if (!element.IsVisible)
                return false;

            // The transform includes the zoom and pan applied above the element, so bounds are in
            // the scroller's own coordinates. For example, a 50x20 item placed at (100,40) at
            // scale 1 gives (100,40,50,20).
            Rect bounds =
                element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // Rect.IntersectsWith counts partial overlap and touching edges as visible. In a
            // 400x300 scroller, (100,40,50,20) is visible, while an item starting at x = 500 is
            // not.
            return rect.IntersectsWith(bounds);
        }


        public void ForceGeometryUpdate()
        {
            this.thisCanvas.ForceGeometryUpdate();
        }

        public void reRender()
        {
            // The action is deliberately empty; only its scheduling matters.
            Action action = delegate()
            {
                return; // do nothing
            };

            // Invoke is synchronous, so this returns only once the dispatcher reaches the action
            // at Render priority, after queued higher-priority work such as pending layout has
            // run.
            this.thisCanvas.Dispatcher.Invoke(action, DispatcherPriority.Render);
        }
    }
}
