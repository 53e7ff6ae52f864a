// Stand-in for the Dynamic Data Display chart library (not served by any registry): a plain
// line through the points of a data source.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph : FrameworkElement
    {
        private readonly Point[] points;
        private readonly Pen pen;

        internal LineGraph(PointDataSource dataSource, Pen pen)
        {
            points = dataSource.Points.ToArray();
            this.pen = pen;
        }

        /// <summary>
        /// Range of the graph's own data.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (Point point in points)
                {
                    bounds.Union(point);
                }
                return bounds;
            }
        }

        /// <summary>
        /// Maps the data range (the plotter's after FitToView) onto the element, y growing upwards.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Plotter2D plotter = Parent as Plotter2D;
            Rect range = plotter != null && !plotter.Visible.IsEmpty ? plotter.Visible : Bounds;
            if (points.Length < 2 || range.IsEmpty)
                return;
            double scaleX = ActualWidth / (range.Width > 0 ? range.Width : 1);
            double scaleY = ActualHeight / (range.Height > 0 ? range.Height : 1);
            for (int i = 1; i < points.Length; i++)
            {
                drawingContext.DrawLine(pen,
                    new Point((points[i - 1].X - range.X) * scaleX, ActualHeight - (points[i - 1].Y - range.Y) * scaleY),
                    new Point((points[i].X - range.X) * scaleX, ActualHeight - (points[i].Y - range.Y) * scaleY));
            }
        }
    }
}
