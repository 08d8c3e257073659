/*
 * A DesignerCanvas variant that sizes itself to its content: its size limits are lifted, and its
 * desired size is the furthest extent of its children plus a fixed margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View.DesignerCanvas
{
    internal class ScratchCanvas : DesignerCanvas
    {
        /// <summary>
        /// NaN width and height leave the size to layout, and infinite maximums keep it from being
        /// capped.
        /// </summary>
        public ScratchCanvas(PCCIV_NodeManager nmToUse) : base(nmToUse)
        {
            this.MaxHeight = Double.PositiveInfinity;
            this.MaxWidth = Double.PositiveInfinity;
            this.Height = double.NaN;
            this.Width = double.NaN;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            foreach (UIElement element in InternalChildren)
            {
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);
                // Children without Canvas.Left or Canvas.Top are treated as sitting at 0.
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                //measure desired size for each child
                element.Measure(constraint);

                Size desiredSize = element.DesiredSize;
                // Children whose desired size contains NaN are measured but do not widen the
                // result; a child at left 200 with a desired width of 50 pushes the width to at
                // least 250.
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    size.Width = Math.Max(size.Width, left + desiredSize.Width);
                    size.Height = Math.Max(size.Height, top + desiredSize.Height);
                }
            }
            // add margin 
            size.Width += 10000;
            // Adds a fixed margin beyond the furthest child in both directions: a furthest right
            // edge of 250 gives a desired width of 10250.
            size.Height += 10000;
            return size;
        }
    }
}
