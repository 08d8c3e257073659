// Stand-in for the outside ZoomAndPan library (not served by NuGet): the control that CanvasDocument puts
// around each page, inside a ScrollViewer, and that RubberbandAdorner, FindandReplace, TestWindow and
// PrinterSelectionScreen zoom or detach. It scales its content; the ScrollViewer around it pans.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZoomAndPan
{
    public class ZoomAndPanControl : ContentControl
    {
        private readonly ScaleTransform scale = new ScaleTransform(1, 1);

        public ZoomAndPanControl()
        {
            LayoutTransform = scale;
        }

        /// <summary>
        /// The smallest scale a zoom may reach (1 is full size).
        /// </summary>
        public double MinContentScale { get; set; }

        /// <summary>
        /// The content point (unscaled) at the left of the view.
        /// </summary>
        public double ContentOffsetX
        {
            get { return Scroller == null ? 0 : Scroller.HorizontalOffset / scale.ScaleX; }
            set { Scroller?.ScrollToHorizontalOffset(value * scale.ScaleX); }
        }

        /// <summary>
        /// The content point (unscaled) at the top of the view.
        /// </summary>
        public double ContentOffsetY
        {
            get { return Scroller == null ? 0 : Scroller.VerticalOffset / scale.ScaleY; }
            set { Scroller?.ScrollToVerticalOffset(value * scale.ScaleY); }
        }

        /// <summary>
        /// Zooms in 300 ms so that contentRect (in content coordinates) fills the view, no smaller
        /// than MinContentScale, then scrolls it to the top left.
        /// </summary>
        public void AnimatedZoomTo(Rect contentRect)
        {
            FrameworkElement view = (FrameworkElement)Scroller ?? this;
            double viewWidth = Scroller == null ? ActualWidth : Scroller.ViewportWidth;
            double viewHeight = Scroller == null ? ActualHeight : Scroller.ViewportHeight;
            double newScale = Math.Max(MinContentScale, Math.Min(viewWidth / contentRect.Width, viewHeight / contentRect.Height));
            DoubleAnimation zoomX = new DoubleAnimation(newScale, TimeSpan.FromMilliseconds(300));
            zoomX.Completed += delegate
            {
                view.UpdateLayout();
                ContentOffsetX = contentRect.X;
                ContentOffsetY = contentRect.Y;
            };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, zoomX);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(newScale, TimeSpan.FromMilliseconds(300)));
        }

        private ScrollViewer Scroller
        {
            get { return Parent as ScrollViewer; }
        }
    }
}
