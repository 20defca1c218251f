// Stands in for Xceed.Wpf.AvalonDock.DockingManager (AvalonDock): shows its LayoutRoot as it is laid out,
// with no docking, floating or closing.
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty(nameof(Layout))]
    public class DockingManager : Decorator
    {
        public LayoutRoot Layout
        {
            get { return (LayoutRoot)this.Child; }
            set { this.Child = value; }
        }
    }
}
