using DraveZa_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace VelvaVio.ViewModel
{
    ///////
    ///  This block is the canvas for a block  (Boject in the blob box thats dragable)  /////
    /////   Its only visible when its in the blob box  ////
    public class BlockBoxItem : ContentControl
    {
        private Point? dragStartPoint = null;

        static BlockBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BlockBoxItem), new FrameworkPropertyMetadata(typeof(BlockBoxItem)));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Exact type match, so subclasses get no tooltip, and other content keeps the earlier
            // one.
            if (newContent != null && newContent.GetType() == typeof(BlockVM))
            {
                BlockVM block = (BlockVM)newContent;

                TextBlock tb = new TextBlock();
                tb.Text = block.Description;

                this.ToolTip = tb;
            }

        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Any button records the point. Only its presence is checked, so the first move with
            // the left button held starts the drag.
            dragStartPoint = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Moving without the left button held clears the start point, so a right or middle
            // press never starts a drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStartPoint = null;
            }

            if (dragStartPoint.HasValue)
            {
                string Contents = XamlWriter.Save(Content);

                DragObject dragObj = new DragObject();

                dragObj.Xaml = Contents;

                if (Contents.Contains("BlockVM"))
                {
                    // Only BlockVM content carries inputs and outputs. Otherwise both lists stay
                    // null.
                    BlockVM block = (BlockVM)Content;

                    dragObj.Inputs = block.Inputs;

                    dragObj.Outputs = block.Outputs;

                }

                WrapPanel panel  = VisualTreeHelper.GetParent(this) as WrapPanel;

                if (panel != null)
                {
                    double scaleHack = 0.5;

                    // Width uses 0.8 and height 0.5 of the panel cell, e.g. 100 x 60 gives 80 x
                    // 30. Outside a WrapPanel DesiredSize stays null.
                    dragObj.DesiredSize = new Size(panel.ItemWidth*(scaleHack+0.3), panel.ItemHeight*(scaleHack));
                }

                // No drag until the controller's nodes are loaded, yet the move is still marked
                // handled.
                if (App.Instance.PCC4NodeManager.Nodes != null && this != null && dragObj != null)
                {
                    DragDrop.DoDragDrop(this, dragObj, DragDropEffects.Copy);
                }

                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A Drag object that provides convenience for Drag-and-Drop actions
    /// </summary>
    public class DragObject
    {
        // The Xaml representation of the control being dragged
        public string Xaml { get; set; }

        // The desired size of the object being dragged (optional)
        public Size? DesiredSize { get; set; }

        // the actual Inputs for the control 
        public List<BlockItem> Inputs { get; set; }

        // the actual Outputs for the control 
        public List<BlockItem> Outputs { get; set; }

        public string[] InputNames { get; set;}
        public string[] OutputNames { get; set; }

        }
    }
