/*
 * Draws a 70%-opaque snapshot of the adorned element as a drag image. Callers pass each new
 * pointer location to UpdatePosition, which stores it and forces a redraw at that point plus the
 * fixed offset.
 */
using DraveZa.ViewModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DraveZa.ViewModel.Adorners
{
    class TreeDragAdorner : Adorner
    {
        #region Private Properties

        private Brush vbrush;
        private Point location;
        private Point offset;

        #endregion

        #region Constructors

        public TreeDragAdorner(UIElement adornedElement, Point offset)
            : base(adornedElement)
        {
            this.offset = offset;
            vbrush = new VisualBrush(adornedElement);
            vbrush.Opacity = 0.7;
            // Turning off hit testing keeps the image under the pointer from catching mouse input
            // meant for elements below it.
            this.IsHitTestVisible = false;
        }

        #endregion

        #region Methods

        public void UpdatePosition(Point location)
        {
            this.location = location;
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            Point p = location;
            p.Offset(offset.X, offset.Y);
            dc.DrawRectangle(vbrush, null, new Rect(p, this.RenderSize));
        }

        #endregion
    }
}
