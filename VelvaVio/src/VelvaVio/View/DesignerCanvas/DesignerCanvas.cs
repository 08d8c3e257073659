/*
 * The page takes its state and model operations from a DesignerCanvasVM, and keeps a
 * back-reference to itself in it, so the model can reach the page. Selection is held by a
 * SelectionService per page, which the command handlers read and rewrite. Creating and deleting go
 * through applyAction, which records an action in App.Instance's undo history before applying it.
 * Every editing path then calls changed, which marks the drawing file as modified. Align,
 * distribute and z-order commands work only on canvas positions and Panel.ZIndex, through small
 * measure and place lambdas bound in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using VelvaVio.Command;
using VelvaVio.ViewModel;
using VelvaVio.ViewModel.Base;
using VelvaVio.ViewModel.DesignerCanvasVM;
using Action = VelvaVio.Command.Action;

namespace VelvaVio.View.DesignerCanvas
{
    /// <summary>
    /// One page of a drawing. Its state and operations live in canVMod; the page itself handles
    /// the mouse (rubberband selection, blocks dropped from the palette) and the edit commands
    /// routed to it: delete, cut, copy, paste, align, distribute and z-order on the selection.
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        /// <summary>
        /// These commands are static and shared by every page; each page binds its own handlers in
        /// the constructor, and all of them are enabled only while something is selected.
        /// </summary>
        public static readonly RoutedCommand AlignLeft = new RoutedCommand();
        public static readonly RoutedCommand AlignHorizontalCenters = new RoutedCommand();
        public static readonly RoutedCommand AlignRight = new RoutedCommand();
        public static readonly RoutedCommand AlignTop = new RoutedCommand();
        public static readonly RoutedCommand AlignVerticalCenters = new RoutedCommand();
        public static readonly RoutedCommand AlignBottom = new RoutedCommand();
        public static readonly RoutedCommand DistributeHorizontal = new RoutedCommand();
        public static readonly RoutedCommand DistributeVertical = new RoutedCommand();
        public static readonly RoutedCommand BringForward = new RoutedCommand();
        public static readonly RoutedCommand BringToFront = new RoutedCommand();
        public static readonly RoutedCommand SendBackward = new RoutedCommand();
        public static readonly RoutedCommand SendToBack = new RoutedCommand();

        /// <summary>
        /// The look of connectors and connections, shared by every page.
        /// </summary>
        static ResourceDictionary canvasResources;

        /// <summary>
        /// Set by a press on the empty page and consumed by the first move with the left button
        /// held, which turns it into a rubberband adorner.
        /// </summary>
        private Point? rubberbandSelectionStartPoint = null;

        /// <summary>
        /// Built with either node-manager kind; the two public constructors differ only in which
        /// one they pass on.
        /// </summary>
        public DesignerCanvasVM canVMod { get; private set; }

        public SelectionService SelectionService { get; private set; }

        /// <summary>
        /// True while a page is read from a file or pasted into; connections then skip routing
        /// until their ends are laid out.
        /// </summary>
        public bool Openning { get; set; }

        public DesignerCanvas(PCCIV_NodeManager nmToUse) : this(new DesignerCanvasVM(nmToUse))
        {
        }

        public DesignerCanvas(FSCNodeManager nmToUse) : this(new DesignerCanvasVM(nmToUse))
        {
        }

        private DesignerCanvas(DesignerCanvasVM vm)
        {
            canVMod = vm;
            // The back-reference is set first, so the view model can reach this page as soon as
            // the page exists.
            vm.canvas = this;
            SelectionService = new SelectionService();
            // A fixed page size, which printing scales to the paper.
            Width = 2200;
            Height = 1700;
            // Equal maximum sizes keep layout from growing the page beyond its fixed size.
            MaxWidth = Width;
            MaxHeight = Height;
            // Without a background the empty page would not see the mouse or drops.
            Background = Brushes.Transparent;
            AllowDrop = true;
            Focusable = true;

            // The dictionary is loaded once, by the first page built, and then merged into each
            // page's resources.
            if (canvasResources == null)
            {
                canvasResources = (ResourceDictionary)Application.LoadComponent(new Uri("/VelvaVio;component/src/VelvaVio/View/DesignerCanvas/DesignerCanvasResources.xaml", UriKind.Relative));
            }
            Resources.MergedDictionaries.Add(canvasResources);

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Selection_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut_Executed, Selection_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Selection_Enabled));
            // Paste is enabled only when the clipboard holds data in the Xaml format, which is the
            // format Copy writes.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            CommandBindings.Add(new CommandBinding(AlignLeft, (s, e) => Align(i => Left(i), (i, v) => SetLeft(i, v), Enumerable.Min), Selection_Enabled));
            // Aligning right measures right edges and sets Left to the target minus the width; for
            // example, with right edges at 150 and 200, the target is 200, and an item 50 wide
            // gets Left 150.
            CommandBindings.Add(new CommandBinding(AlignRight, (s, e) => Align(i => Left(i) + W(i), (i, v) => SetLeft(i, v - W(i)), Enumerable.Max), Selection_Enabled));
            // Centres align on Enumerable.First, which is the first item in the selection list, so
            // the item selected earliest stays put.
            CommandBindings.Add(new CommandBinding(AlignHorizontalCenters, (s, e) => Align(i => Left(i) + W(i) / 2, (i, v) => SetLeft(i, v - W(i) / 2), Enumerable.First), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(AlignTop, (s, e) => Align(i => Top(i), (i, v) => SetTop(i, v), Enumerable.Min), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(AlignBottom, (s, e) => Align(i => Top(i) + H(i), (i, v) => SetTop(i, v - H(i)), Enumerable.Max), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(AlignVerticalCenters, (s, e) => Align(i => Top(i) + H(i) / 2, (i, v) => SetTop(i, v - H(i) / 2), Enumerable.First), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(DistributeHorizontal, (s, e) => Distribute(i => Left(i), i => W(i), (i, v) => SetLeft(i, v)), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(DistributeVertical, (s, e) => Distribute(i => Top(i), i => H(i), (i, v) => SetTop(i, v)), Selection_Enabled));
            // Both splits keep the relative order inside each group, and Reorder then renumbers
            // the z-indices from the back.
            CommandBindings.Add(new CommandBinding(BringToFront, (s, e) => Reorder(l => l.Where(x => !IsSelected(x)).Concat(l.Where(IsSelected)).ToList()), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(SendToBack, (s, e) => Reorder(l => l.Where(IsSelected).Concat(l.Where(x => !IsSelected(x))).ToList()), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(BringForward, (s, e) => Reorder(l => Step(l, true)), Selection_Enabled));
            CommandBindings.Add(new CommandBinding(SendBackward, (s, e) => Reorder(l => Step(l, false)), Selection_Enabled));
        }

        #region mouse and drop

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // A press on the empty page drops the selection and may start a rubberband.
            if (e.Source == this)
            {
                // e.Source equals the page only when the press lands on the background and not on
                // a child, so pressing an item keeps the selection.
                rubberbandSelectionStartPoint = e.GetPosition(this);
                SelectionService.ClearSelection();
                Focus();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Releasing the button before any move cancels a pending rubberband.
                rubberbandSelectionStartPoint = null;
            }
            if (rubberbandSelectionStartPoint.HasValue)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    adornerLayer.Add(new RubberbandAdorner(this, rubberbandSelectionStartPoint));
                }
                // The adorner takes the drag from here on.
                rubberbandSelectionStartPoint = null;
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Only palette drags carrying a DragObject are accepted; anything else shows the
            // no-drop cursor.
            e.Effects = e.Data.GetDataPresent(typeof(DragObject)) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// A palette item dropped on the page becomes a designer item centred on the drop point.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            DragObject dragObject = e.Data.GetData(typeof(DragObject)) as DragObject;
            if (dragObject != null && !String.IsNullOrEmpty(dragObject.Xaml))
            {
                // createDroppedItem may return null, and then nothing is recorded, selected or
                // marked changed.
                DesignerItem newItem = canVMod.createDroppedItem(dragObject, e.GetPosition(this), this);
                if (newItem != null)
                {
                    // The create is recorded as an undoable action before the new item is
                    // selected.
                    applyAction(ActionTypes.eCreateNewItem, PropertyType.eDesignerItem, newItem);
                    SelectionService.SelectItem(newItem);
                    newItem.Focus();
                    changed();
                }
            }
            e.Handled = true;
        }

        #endregion

        #region members the items and connections use

        /// <summary>
        /// Collects every connector below parent in the visual tree.
        /// </summary>
        public void GetConnectors(DependencyObject parent, List<Connector> connectors)
        {
            // Recursion stops at a connector, so anything inside a connector's own tree is not
            // searched.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                Connector connector = child as Connector;
                if (connector != null)
                {
                    connectors.Add(connector);
                }
                else
                {
                    GetConnectors(child, connectors);
                }
            }
        }

        public Size GetSnapGridSize()
        {
            // A fixed 10×10 grid, whatever the page or zoom.
            return new Size(10, 10);
        }

        /// <summary>
        /// Lays the page out, moves every connector to where its item now is and routes every
        /// connection again, as printing needs before the page is drawn.
        /// </summary>
        public void ForceGeometryUpdate()
        {
            // Layout has to run first so ancestor transforms are current; connector positions must
            // then be refreshed before connections are routed from them.
            UpdateLayout();
            List<Connector> connectors = new List<Connector>();
            foreach (DesignerItem item in Children.OfType<DesignerItem>())
            {
                GetConnectors(item, connectors);
            }
            foreach (Connector connector in connectors)
            {
                connector.Connector_LayoutUpdated();
            }
            foreach (Connection connection in Children.OfType<Connection>())
            {
                connection.connVMod.forceGeometryUpdate();
            }
        }

        /// <summary>
        /// Empties the page, releasing the connections, off-page groups and Modbus addresses its
        /// items held.
        /// </summary>
        public void DeleteAllChildren()
        {
            SelectionService.ClearSelection();
            // ToList takes a copy because deleting removes elements from Children during the loop;
            // connections go first, then items, and Clear removes any other children left over.
            foreach (Connection connection in Children.OfType<Connection>().ToList())
            {
                canVMod.DeleteConnection(connection, this);
            }
            foreach (DesignerItem item in Children.OfType<DesignerItem>().ToList())
            {
                canVMod.DeleteDesignerItem(item, this);
            }
            Children.Clear();
        }

        #endregion

        #region commands

        private void Selection_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectionService.CurrentSelection.Count > 0;
        }

        private void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Clipboard.ContainsData(DataFormats.Xaml);
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both lists are copied before ClearSelection, because CurrentSelection is the
            // service's own list and clearing empties it.
            List<Connection> connections = SelectionService.CurrentSelection.OfType<Connection>().ToList();
            List<DesignerItem> items = SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
            SelectionService.ClearSelection();
            // Connections are deleted before items, and each delete goes through applyAction, so
            // it can be undone.
            foreach (Connection connection in connections)
            {
                // A connection may already have gone with an item deleted before it.
                if (Children.Contains(connection))
                {
                    applyAction(ActionTypes.eDeleteConn, PropertyType.eConnection, connection);
                }
            }
            foreach (DesignerItem item in items)
            {
                applyAction(ActionTypes.eDeleteItem, PropertyType.eDesignerItem, item);
            }
            changed();
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            List<DesignerItem> items = SelectionService.CurrentSelection.OfType<DesignerItem>().ToList();
            // Only the selected items are passed, but every connection on the page goes with them.
            XElement copied = canVMod.Serialize(items, Children.OfType<Connection>());
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Xaml, copied.ToString());
        }

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy has to run first; deleting first would leave nothing selected to serialize.
            Copy_Executed(sender, e);
            Delete_Executed(sender, e);
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            XElement root;
            try
            {
                // When the clipboard text is not XML, or is not a string, Parse throws and the
                // paste ends without changing anything.
                root = XElement.Parse(Clipboard.GetData(DataFormats.Xaml) as string);
            }
            catch (Exception)
            {
                return;
            }
            // The elements that were pasted replace the selection, so they can be moved or deleted
            // together right away.
            List<ISelectable> pasted = canVMod.Paste(root, this);
            SelectionService.ClearSelection();
            foreach (ISelectable item in pasted)
            {
                SelectionService.AddToSelection(item);
            }
            Focus();
            changed();
        }

        private IEnumerable<DesignerItem> SelectedItems
        {
            get { return SelectionService.CurrentSelection.OfType<DesignerItem>(); }
        }

        private static double Left(UIElement item)
        {
            // Canvas.Left is NaN until it is set; such an item counts as sitting at 0.
            double left = GetLeft(item);
            return double.IsNaN(left) ? 0 : left;
        }

        private static double Top(UIElement item)
        {
            double top = GetTop(item);
            return double.IsNaN(top) ? 0 : top;
        }

        private static double W(FrameworkElement item)
        {
            // An explicit Width wins; an auto-sized item falls back to its measured ActualWidth.
            return double.IsNaN(item.Width) ? item.ActualWidth : item.Width;
        }

        private static double H(FrameworkElement item)
        {
            return double.IsNaN(item.Height) ? item.ActualHeight : item.Height;
        }

        /// <summary>
        /// Moves every selected item so that the measured edge or centre takes one value: the
        /// least, the greatest, or that of the first item selected.
        /// </summary>
        private void Align(Func<DesignerItem, double> measure, Action<DesignerItem, double> place, Func<IEnumerable<double>, double> pick)
        {
            List<DesignerItem> items = SelectedItems.ToList();
            // With fewer than two items there is nothing to align against, so nothing moves and
            // the file is not marked changed.
            if (items.Count > 1)
            {
                double target = pick(items.Select(measure));
                foreach (DesignerItem item in items)
                {
                    place(item, target);
                }
                changed();
            }
        }

        /// <summary>
        /// Spaces the selected items evenly between the first and the last along one axis.
        /// </summary>
        private void Distribute(Func<DesignerItem, double> start, Func<DesignerItem, double> size, Action<DesignerItem, double> place)
        {
            // Items are sorted by start, so the first and last stay fixed; for example, with lefts
            // 0, 30 and 100 and widths all 20, the span is 120 and the gap is (120−60)/2 = 30, so
            // the items are placed at 0, 50 and 100.
            List<DesignerItem> items = SelectedItems.OrderBy(start).ToList();
            // Two or fewer items are already spread between their own ends, so only three or more
            // are moved.
            if (items.Count > 2)
            {
                double first = start(items[0]);
                double span = start(items[items.Count - 1]) + size(items[items.Count - 1]) - first;
                double gap = (span - items.Sum(size)) / (items.Count - 1);
                double next = first;
                foreach (DesignerItem item in items)
                {
                    place(item, next);
                    next += size(item) + gap;
                }
                changed();
            }
        }

        private bool IsSelected(UIElement element)
        {
            ISelectable selectable = element as ISelectable;
            // Children that are not ISelectable never count as selected.
            return selectable != null && selectable.IsSelected;
        }

        /// <summary>
        /// Each selected element passes the unselected one above (or below) it.
        /// </summary>
        private List<UIElement> Step(List<UIElement> ordered, bool forward)
        {
            // The list runs back to front; for a forward step it is reversed, so swaps move
            // selected elements toward the front. For example, with [A, B*, C] the reversed list
            // is [C, B*, A]; B swaps with C, and reversing back gives [A, C, B]. Since it is a
            // single pass, each element moves at most one place, and adjacent selected elements
            // keep their order.
            List<UIElement> list = forward ? ordered.AsEnumerable().Reverse().ToList() : ordered.ToList();
            for (int i = 1; i < list.Count; i++)
            {
                if (IsSelected(list[i]) && !IsSelected(list[i - 1]))
                {
                    UIElement passed = list[i - 1];
                    list[i - 1] = list[i];
                    list[i] = passed;
                }
            }
            if (forward)
            {
                list.Reverse();
            }
            return list;
        }

        /// <summary>
        /// Numbers the z-order of every child from the back, in the order given.
        /// </summary>
        private void Reorder(Func<List<UIElement>, List<UIElement>> arrange)
        {
            // OrderBy is stable, so children with equal z-indices keep their Children order; the
            // indices are then rewritten as 0 to n−1.
            List<UIElement> ordered = Children.OfType<UIElement>().OrderBy(GetZIndex).ToList();
            List<UIElement> arranged = arrange(ordered);
            for (int i = 0; i < arranged.Count; i++)
            {
                SetZIndex(arranged[i], i);
            }
            changed();
        }

        private void applyAction<T>(ActionTypes type, PropertyType propertyType, T target)
        {
            // One target is wrapped as a single-property action with the target as both old and
            // new value; it is recorded in the app's history and then applied at UndoRedoIndex,
            // which is passed by ref so applying can move it.
            Action operation = new Action()
            {
                thisaction = type
            };
            // The invoker is named after the target's type, here DesignerItem or Connection.
            PropertyInvoker<T> invoker = new PropertyInvoker<T>(typeof(T).Name, target);
            operation.AffectedProperties.Add(new PropertyToChange<T>(propertyType, invoker, target, target));
            operation.targetCanvas = this;
            App.Instance.RecordAction(operation);
            operation.applyAction(ref App.Instance.UndoRedoIndex);
        }

        private void changed()
        {
            // The file is marked as modified even when the App instance is absent, and only the
            // status text update needs the App instance.
            DrawFileInfo.ChangesMade = true;
            App app = App.Instance;
            if (app != null)
            {
                app.StartWindow.ChangeStatus("");
            }
        }

        #endregion
    }
}
