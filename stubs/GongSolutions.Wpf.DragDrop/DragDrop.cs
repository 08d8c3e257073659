// Stand-in for the outside gong-wpf-dragdrop library (not served by NuGet): the attached properties that make
// TestWindow's NodeTree a drag source and a drop target with MainViewModel as its drop handler. A drag starts
// from a tree item once the mouse has moved past the system drag threshold; on drag-over and drop the
// DropInfo (data, target item and collection, insert index and position) is filled and handed to the handler.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        // The tree item the left button went down on, and where, until a drag starts or the button is up.
        private static TreeViewItem pressedItem;
        private static Point pressedAt;

        public static void SetIsDragSource(UIElement element, bool value)
        {
            element.SetValue(IsDragSourceProperty, value);
        }

        public static void SetIsDropTarget(UIElement element, bool value)
        {
            element.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement element)
        {
            return (IDropTarget)element.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement element, IDropTarget value)
        {
            element.SetValue(DropHandlerProperty, value);
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pressedItem = FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            pressedAt = e.GetPosition((IInputElement)sender);
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (pressedItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                pressedItem = null;
                return;
            }
            Vector moved = e.GetPosition((IInputElement)sender) - pressedAt;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(pressedItem);
            DragInfo dragInfo = new DragInfo
            {
                SourceItem = owner.ItemContainerGenerator.ItemFromContainer(pressedItem),
                SourceCollection = owner.Items,
                VisualSourceItem = pressedItem
            };
            pressedItem = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(DragInfo), dragInfo),
                DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>
        /// The handler's DragOver decides the effect; None (its default) refuses the drop.
        /// </summary>
        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = new DropInfo((UIElement)sender, e);
            GetDropHandler((UIElement)sender).DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// The drop is asked of DragOver again at the spot it lands, and only an accepted one reaches Drop.
        /// </summary>
        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            DropInfo dropInfo = new DropInfo((UIElement)sender, e);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
            {
                handler.Drop(dropInfo);
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// The element itself or the nearest one above it of type T; text runs are walked up through their
        /// logical parent.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }

        private class DragInfo : IDragInfo
        {
            public object SourceItem { get; set; }
            public IEnumerable SourceCollection { get; set; }
            public UIElement VisualSourceItem { get; set; }

            // Holding Ctrl while dropping asks for a copy.
            public DragDropKeyStates DragDropCopyKeyState
            {
                get { return DragDropKeyStates.ControlKey; }
            }
        }

        /// <summary>
        /// What lies under the cursor: the tree item, its place among its siblings, and whether the cursor is
        /// over the upper or lower half of the item's header row (its own line, not its children).
        /// </summary>
        private class DropInfo : IDropInfo
        {
            public DropInfo(UIElement visualTarget, DragEventArgs e)
            {
                DragInfo = e.Data.GetData(typeof(DragInfo)) as DragInfo;
                Data = DragInfo?.SourceItem;
                VisualTarget = visualTarget;
                KeyStates = e.KeyStates;
                TreeViewItem item = FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
                if (item == null)
                {
                    return;
                }

                FrameworkElement header = item.Template.FindName("PART_Header", item) as FrameworkElement ?? item;
                InsertPosition = e.GetPosition(header).Y < header.ActualHeight / 2
                    ? RelativeInsertPosition.BeforeTargetItem
                    : RelativeInsertPosition.AfterTargetItem;
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(item);
                VisualTargetItem = item;
                TargetItem = owner.ItemContainerGenerator.ItemFromContainer(item);
                TargetCollection = owner.Items;
                InsertIndex = owner.ItemContainerGenerator.IndexFromContainer(item)
                    + (InsertPosition == RelativeInsertPosition.AfterTargetItem ? 1 : 0);
                IList list = TypeUtilities.TryGetList(TargetCollection);
                UnfilteredInsertIndex = InsertIndex < owner.Items.Count ? list.IndexOf(owner.Items[InsertIndex]) : list.Count;
            }

            public object Data { get; }
            public IDragInfo DragInfo { get; }
            public bool IsSameDragDropContextAsSource
            {
                get { return DragInfo != null; }
            }
            public UIElement VisualTarget { get; }
            public UIElement VisualTargetItem { get; }
            public object TargetItem { get; }
            public IEnumerable TargetCollection { get; }
            public RelativeInsertPosition InsertPosition { get; }
            public int InsertIndex { get; }
            public int UnfilteredInsertIndex { get; }
            public DragDropKeyStates KeyStates { get; }
            public DragDropEffects Effects { get; set; }
            public DropTargetAdorners DropTargetAdorner { get; set; }
        }
    }
}
