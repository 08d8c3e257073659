using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace VelvaVio.ViewModel.Adorners
{
    class TreeDragAdorner:Adorner
    {
        /// <summary>   The brush. </summary>
        private Brush vbrush;
        /// <summary>   The location. </summary>
        private Point location;
        /// <summary>   The offset. </summary>
        private Point offset;
        /// <summary>   Initializes a new instance of the TreeDragAdorner class. </summary>
        /// <param name="adornedElement">   The adorned element. </param>
        /// <param name="offset">           The offset. </param>
        public TreeDragAdorner(UIElement adornedElement, Point offset) : base(adornedElement)
        {
            this.offset = offset;
            // VisualBrush paints the element's current look, drawn at 0.7 opacity.
            vbrush = new VisualBrush(adornedElement);
            vbrush.Opacity = 0.7;
            // Hit testing is off, so the element under the cursor gets the drag events instead of
            // this copy.
            this.IsHitTestVisible = false;
        }
        /// <summary>   Updates the position. </summary>
        /// <param name="location"> The location. </param>
        public void UpdatePosition(Point location)
        {
            this.location = location;
            // Forces OnRender to draw the copy at the new location.
            InvalidateVisual();
        }
        /// <summary>   When overridden in a derived class, participates in rendering operations that are
        ///             directed by the layout system. The rendering instructions for this element are not
        ///             used directly when this method is invoked, and are instead preserved for later
        ///             asynchronous use by layout and drawing.. </summary>
        /// <param name="dc">   The drawing instructions for a specific element. This context is provided
        ///                     to the layout system. </param>
        protected override void OnRender(DrawingContext dc)
        {
            Point newPoint = location;
            // Point is a struct, so this shifts only the copy: location (100,50) with offset
            // (-10,-5) draws at (90,45).
            newPoint.Offset(offset.X, offset.Y);
            dc.DrawRectangle(vbrush, null, new Rect(newPoint, this.RenderSize));
        }
    }
}
