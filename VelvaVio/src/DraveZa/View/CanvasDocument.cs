/*
 * Hosts a designer canvas as a docked document tab, wrapping it in a white black-bordered frame
 * inside a zoom-and-pan control inside a scroll viewer. Scrolling and resizing restart a 250 ms
 * timer, and only when it fires does the document recompute which canvas items and connections
 * overlap the viewport. The result is stored in the current-view lists of the canvas's canVMod.
 * After each refresh, NMtoUse.newEx gets ModbusListsChanged when it exists and its continueReading
 * flag is set. The tab title is bound to canVMod's Title, and selection changes go to the start
 * window's handler.
 */
using DraveZa;
using DraveZa.View;
using DraveZa.View.DesignerCanvas;
using Xceed.Wpf.AvalonDock.Layout;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using ZoomAndPan;

namespace DraveZa.View
{
    public class CanvasDocument : LayoutDocument
    {
        /// <summary>
        /// The hosted canvas; its canVMod supplies the node and page numbers, the title source and
        /// the current-view lists.
        /// </summary>
        public DesignerCanvas.DesignerCanvas thisCanvas;
        /// <summary>
        /// Read through to canVMod on each access, so it always reflects the view model's current
        /// value.
        /// </summary>
        public int NodeNumber
        {
            get
            {
                return thisCanvas.canVMod.Node;
            }
        }
        public int PageNumber
        {
            get
            {
                return thisCanvas.canVMod.Page;
            }
        }
        /// <summary>
        /// Outermost content of the tab, and also the container whose viewport decides visibility
        /// in IsUserVisible.
        /// </summary>
        private ScrollViewer scroller;

        public CanvasDocument(DesignerCanvas.DesignerCanvas dc)
        {
            thisCanvas = dc;
            Binding titleBinding = new Binding("Title");
            titleBinding.Source = dc.canVMod;
            BindingOperations.SetBinding(this, LayoutDocument.TitleProperty, titleBinding);
            this.scroller = new ScrollViewer();
            this.scroller.CanContentScroll = true;
            this.scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            this.scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            ZoomAndPanControl zoomer = new ZoomAndPanControl();
            zoomer.MinContentScale = 0.2;
            zoomer.Background = Brushes.LightGray;
            zoomer.ContentOffsetX = 0;
            zoomer.ContentOffsetY = 0;
            Border dec = new Border();
            dec.Background = Brushes.White;
            dec.BorderThickness = new Thickness(5);
            dec.BorderBrush = new SolidColorBrush(Colors.Black);
            dec.Margin = new Thickness(0, 0, 0, 0);
            // A WPF element can have only one logical parent, so the canvas is detached from a
            // Border that already holds it before becoming dec's child. Only a Border parent is
            // handled this way.
            Border par = thisCanvas.Parent as Border;
            if (par != null)
            {
                par.Child = null;
            }
            dec.Child = thisCanvas;
            zoomer.Content = dec;
            this.scroller.Content = zoomer;
            this.Content = this.scroller;
            // App.Instance.StartWindow must already exist when a document is constructed, or this
            // line fails.
            this.IsSelectedChanged += new EventHandler(App.Instance.StartWindow.Document_selectionChanged);
            scroller.SizeChanged += new SizeChangedEventHandler(scroller_SizeChanged);
            scroller.ScrollChanged += new ScrollChangedEventHandler(Scroll_Changed);
            // The field initializer has already created the timer, so it is ready to configure
            // here.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Tick += new EventHandler(timer_Tick);
        }

        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Fires once per burst of events: it stops itself before refreshing, so it runs again only
        /// after a new scroll or resize.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            Update_viewed();
        }
        /// <summary>
        /// Stopping then starting restarts the interval. For example, resize events every 100 ms
        /// keep postponing the tick, and the refresh runs 250 ms after the last one.
        /// </summary>
        private void scroller_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            timer.Start();
        }

        private void Scroll_Changed(object sender, ScrollChangedEventArgs e)
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            timer.Start();
        }

        /// <summary>
        /// Children that overlap the viewport are added to the matching current-view list, and the
        /// rest are removed. The Contains checks keep each list free of duplicates. Types are
        /// compared exactly, so subclasses of DesignerItem or Connection are ignored.
        /// </summary>
        private void Update_viewed()
        {
            foreach (FrameworkElement item in this.thisCanvas.Children)
            {
                if (item != null)
                {
                    if (IsUserVisible(item, scroller))
                    {                        
                        if (item.GetType() == typeof(DesignerItem))
                        {
                            if (!this.thisCanvas.canVMod.CurrViewDItemsLt.Contains((DesignerItem)item))
                                this.thisCanvas.canVMod.CurrViewDItemsLt.Add((DesignerItem)item);
                        }
                        else if (item.GetType() == typeof(Connection))
                        {
                            if (!this.thisCanvas.canVMod.CurrViewConnectionsLt.Contains((Connection)item))
                                this.thisCanvas.canVMod.CurrViewConnectionsLt.Add((Connection)item);
                        }
                    }
                    else
                    {
                        if (item.GetType() == typeof(DesignerItem))
                        {
                            if (this.thisCanvas.canVMod.CurrViewDItemsLt.Contains((DesignerItem)item))
                                this.thisCanvas.canVMod.CurrViewDItemsLt.Remove((DesignerItem)item);
                        }
                        else if (item.GetType() == typeof(Connection))
                        {
                            if (this.thisCanvas.canVMod.CurrViewConnectionsLt.Contains((Connection)item))
                                this.thisCanvas.canVMod.CurrViewConnectionsLt.Remove((Connection)item);
                        }
                    }
                }
            }
            // Runs after both lists are in sync, so ModbusListsChanged sees the updated view.
            if (this.thisCanvas.canVMod.NMtoUse.newEx != null)
            {
                if (this.thisCanvas.canVMod.NMtoUse.newEx.continueReading)
                {
                    this.thisCanvas.canVMod.NMtoUse.newEx.ModbusListsChanged();
                }
            }
        }

        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            // The element's own rectangle is mapped into container coordinates. For example, an
            // item 100 wide whose left edge lands at x = -50 gives bounds from -50 to 50, which
            // overlap a viewport starting at 0.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // Counts an item as visible when any part of its bounds overlaps the viewport.
            return rect.IntersectsWith(bounds);
        }

        public void ForceGeometryUpdate()
        {
            thisCanvas.ForceGeometryUpdate();
        }

        /// <summary>
        /// Synchronously invokes an empty delegate at Render priority, so pending dispatcher work
        /// at that priority or higher runs before this returns.
        /// </summary>
        public void reRender()
        {
            Action a = delegate
            {
            };

            thisCanvas.Dispatcher.Invoke(a,System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
