// Stand-in for the outside AvalonDock library (Xceed.Wpf.AvalonDock.Layout; not served by NuGet): the
// layout parts TestWindow.xaml nests, and the documents CanvasDocument, PrintClass and the node managers
// add, select and watch. Panels split their room, panes are tab controls, their contents tabs.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutRoot : ContentControl
    {
    }

    /// <summary>
    /// Lays its children side by side (Horizontal) or one above the other (Vertical). A pane group
    /// with a DockWidth/DockHeight for that direction gets that much; the others share the rest.
    /// </summary>
    public class LayoutPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(LayoutPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool across = Orientation == Orientation.Horizontal;
            double[] lengths = Lengths(across ? availableSize.Width : availableSize.Height);
            double along = 0;
            double other = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                child.Measure(across ? new Size(lengths[i], availableSize.Height) : new Size(availableSize.Width, lengths[i]));
                along += double.IsInfinity(lengths[i]) ? (across ? child.DesiredSize.Width : child.DesiredSize.Height) : lengths[i];
                other = Math.Max(other, across ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return across ? new Size(along, other) : new Size(other, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool across = Orientation == Orientation.Horizontal;
            double[] lengths = Lengths(across ? finalSize.Width : finalSize.Height);
            double at = 0;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Arrange(across
                    ? new Rect(at, 0, lengths[i], finalSize.Height)
                    : new Rect(0, at, finalSize.Width, lengths[i]));
                at += lengths[i];
            }
            return finalSize;
        }

        private double[] Lengths(double total)
        {
            double[] lengths = new double[InternalChildren.Count];
            double fixedTotal = 0;
            int shares = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                LayoutAnchorablePaneGroup group = InternalChildren[i] as LayoutAnchorablePaneGroup;
                lengths[i] = group == null ? double.NaN : (Orientation == Orientation.Horizontal ? group.DockWidth : group.DockHeight);
                if (double.IsNaN(lengths[i]))
                {
                    shares++;
                }
                else
                {
                    fixedTotal += lengths[i];
                }
            }
            double share = shares == 0 ? 0 : Math.Max(0, total - fixedTotal) / shares;
            for (int i = 0; i < lengths.Length; i++)
            {
                if (double.IsNaN(lengths[i]))
                {
                    lengths[i] = share;
                }
            }
            return lengths;
        }
    }

    public class LayoutAnchorablePaneGroup : LayoutPanel
    {
        public double DockWidth { get; set; } = double.NaN;

        public double DockHeight { get; set; } = double.NaN;
    }

    public class LayoutAnchorablePane : TabControl
    {
    }

    /// <summary>
    /// The document tabs. Children is what the tab control shows: adding a document adds its tab.
    /// The tabs are the control's own items, not an ItemsSource, so a document is its child from
    /// the moment it is added and setting its IsSelected selects it in the control.
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutDocumentPane : TabControl
    {
        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    Items.Clear();
                }
                if (e.OldItems != null)
                {
                    foreach (object document in e.OldItems)
                    {
                        Items.Remove(document);
                    }
                }
                if (e.NewItems != null)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        Items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    }
                }
            };
        }

        public ObservableCollection<LayoutDocument> Children { get; } = new ObservableCollection<LayoutDocument>();
    }

    /// <summary>
    /// A tab with a Title. The tab being shown is the selected and the active one, so both events
    /// come when it is selected or gives way to another.
    /// </summary>
    public abstract class LayoutContent : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(LayoutContent),
            new PropertyMetadata(null, (d, e) => ((LayoutContent)d).Header = e.NewValue));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public event EventHandler IsSelectedChanged;
        public event EventHandler IsActiveChanged;

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            Changed();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            Changed();
        }

        private void Changed()
        {
            IsSelectedChanged?.Invoke(this, EventArgs.Empty);
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
    }

    public class LayoutDocument : LayoutContent
    {
    }
}
