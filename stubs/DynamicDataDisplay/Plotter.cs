// Stand-in for the Dynamic Data Display chart library (not served by any registry): a plain
// plotter that shows its children and draws line graphs scaled to their data.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Shows its children (the XAML content): the Header on top, the VerticalAxisTitle on the
    /// left, and every other element, line graphs included, over the remaining area.
    /// </summary>
    public class Plotter : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = InternalChildren.OfType<Header>().Select(h => h.DesiredSize.Height).DefaultIfEmpty(0).Max();
            double left = InternalChildren.OfType<VerticalAxisTitle>().Select(t => t.DesiredSize.Width).DefaultIfEmpty(0).Max();
            double width = Math.Max(0, finalSize.Width - left);
            double height = Math.Max(0, finalSize.Height - top);
            foreach (UIElement child in InternalChildren)
            {
                if (child is Header)
                    child.Arrange(new Rect(left, 0, width, top));
                else if (child is VerticalAxisTitle)
                    child.Arrange(new Rect(0, top, left, height));
                else
                    child.Arrange(new Rect(left, top, width, height));
            }
            return finalSize;
        }
    }

    public class Plotter2D : Plotter
    {
        /// <summary>
        /// Data range the line graphs are drawn in; empty until FitToView, when each graph uses
        /// its own range.
        /// </summary>
        internal Rect Visible { get; private set; } = Rect.Empty;

        public LineGraph AddLineGraph(PointDataSource dataSource, Color color, double thickness, string description)
        {
            LineGraph graph = new LineGraph(dataSource, new Pen(new SolidColorBrush(color), thickness));
            graph.ToolTip = description;
            Children.Add(graph);
            return graph;
        }

        /// <summary>
        /// Scales the drawing to the range of all the data shown.
        /// </summary>
        public void FitToView()
        {
            Rect visible = Rect.Empty;
            foreach (LineGraph graph in Children.OfType<LineGraph>())
            {
                visible.Union(graph.Bounds);
            }
            Visible = visible;
            foreach (LineGraph graph in Children.OfType<LineGraph>())
            {
                graph.InvalidateVisual();
            }
        }
    }

    public class ChartPlotter : Plotter2D
    {
        public Visibility LegendVisibility { get; set; }
    }

    public class Header : ContentControl
    {
    }

    public class VerticalAxisTitle : ContentControl
    {
    }

    public static class UIElementCollectionExtensions
    {
        public static void RemoveAll(this UIElementCollection children, Type type)
        {
            foreach (UIElement child in children.Cast<UIElement>().Where(type.IsInstanceOfType).ToList())
            {
                children.Remove(child);
            }
        }
    }
}
