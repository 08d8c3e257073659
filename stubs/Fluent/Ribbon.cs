// Stand-in for the outside Fluent.Ribbon library (not served by NuGet): the ribbon window, its tabs and
// groups, and the backstage behind its File button, as TestWindow.xaml(.cs) builds and opens them. Each
// part is the WPF control it looks like; Themes/Generic.xaml lays out the ribbon.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Fluent
{
    public class RibbonWindow : Window
    {
    }

    /// <summary>
    /// Tabs of groups, with a File button in front that opens and closes the Menu (a Backstage).
    /// </summary>
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(
            "Menu", typeof(UIElement), typeof(Ribbon));

        static Ribbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(typeof(Ribbon)));
        }

        public UIElement Menu
        {
            get { return (UIElement)GetValue(MenuProperty); }
            set { SetValue(MenuProperty, value); }
        }
    }

    /// <summary>
    /// The File menu's page: its content shows over the window below the ribbon's File button while
    /// IsOpen.
    /// </summary>
    public class Backstage : Popup
    {
        public Backstage()
        {
            Placement = PlacementMode.Bottom;
        }
    }

    public class BackstageTabControl : TabControl
    {
        public BackstageTabControl()
        {
            TabStripPlacement = Dock.Left;
            MinWidth = 500;
            MinHeight = 300;
        }
    }

    public class BackstageTabItem : TabItem
    {
    }

    /// <summary>
    /// A ribbon tab: its groups stand side by side.
    /// </summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel groups = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = groups;
        }

        public UIElementCollection Groups
        {
            get { return groups.Children; }
        }
    }

    /// <summary>
    /// A titled group of a ribbon tab: its controls fill columns three rows high.
    /// </summary>
    [ContentProperty("Items")]
    public class RibbonGroupBox : GroupBox
    {
        private readonly WrapPanel items = new WrapPanel { Orientation = Orientation.Vertical, Height = 72 };

        public RibbonGroupBox()
        {
            Content = items;
        }

        public UIElementCollection Items
        {
            get { return items.Children; }
        }
    }

    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }
}
