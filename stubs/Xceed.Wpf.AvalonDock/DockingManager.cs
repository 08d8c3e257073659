// Stand-in for the outside AvalonDock library (Xceed.Wpf.AvalonDock; not served by NuGet): the host of
// TestWindow's panes and document tabs. It shows its LayoutRoot; the panes lay themselves out.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : ContentControl
    {
    }
}
