// Stands in for the layout model of AvalonDock (Xceed.Wpf.AvalonDock.Layout), laid out plainly: panels and
// pane groups split their space evenly (with splitters), each pane is a tab control, each document or
// anchorable a tab with its Title as header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Marks the elements of the layout, as opposed to the content they host.
    /// </summary>
    public interface ILayoutElement
    {
    }

    public class LayoutRoot : Decorator, ILayoutElement
    {
        /// <summary>
        /// Every layout element below this root, depth first in document order.
        /// </summary>
        public IEnumerable<ILayoutElement> Descendents()
        {
            return DescendentsOf(this);
        }

        private static IEnumerable<ILayoutElement> DescendentsOf(DependencyObject element)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<ILayoutElement>())
            {
                yield return child;
                foreach (var descendent in DescendentsOf((DependencyObject)child))
                {
                    yield return descendent;
                }
            }
        }
    }

    /// <summary>
    /// Places its layout children side by side along Orientation, each with an equal share and a
    /// splitter between neighbours.
    /// </summary>
    public abstract class LayoutGroup : Grid, ILayoutElement
    {
        public Orientation Orientation { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            var parts = this.Children.OfType<UIElement>().ToList();
            var horizontal = this.Orientation == Orientation.Horizontal;
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    this.AddPart(splitter, horizontal, new GridLength(4));
                }

                this.AddPart(parts[i], horizontal, new GridLength(1, GridUnitType.Star));
            }
        }

        private void AddPart(UIElement part, bool horizontal, GridLength size)
        {
            if (horizontal)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                SetColumn(part, this.ColumnDefinitions.Count - 1);
            }
            else
            {
                this.RowDefinitions.Add(new RowDefinition { Height = size });
                SetRow(part, this.RowDefinitions.Count - 1);
            }

            if (part is GridSplitter)
            {
                this.Children.Add(part);
            }
        }
    }

    public class LayoutPanel : LayoutGroup
    {
    }

    public class LayoutDocumentPaneGroup : LayoutGroup
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutGroup
    {
    }

    /// <summary>
    /// A pane shows its contents as tabs.
    /// </summary>
    public abstract class LayoutPane : TabControl, ILayoutElement
    {
    }

    public class LayoutDocumentPane : LayoutPane
    {
    }

    public class LayoutAnchorablePane : LayoutPane
    {
    }

    /// <summary>
    /// A tab of a pane: Title is its header, IsSelected brings it to front, the content is what it hosts.
    /// </summary>
    public abstract class LayoutContent : TabItem, ILayoutElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string),
            typeof(LayoutContent), new PropertyMetadata(null, (d, e) => ((LayoutContent)d).Header = e.NewValue));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Kept for the markup; tabs here cannot be closed anyway.
        /// </summary>
        public bool CanClose { get; set; } = true;
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
    }
}
