// Stand-in for the Dynamic Data Display chart library (not served by any registry): x and y
// values joined into the points a line graph draws.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class EnumerableDataSource
    {
        public EnumerableDataSource(IEnumerable<double> values)
        {
            Values = values;
        }

        public IEnumerable<double> Values { get; }
    }

    public class PointDataSource
    {
        public PointDataSource(IEnumerable<Point> points)
        {
            Points = points;
        }

        public IEnumerable<Point> Points { get; }
    }

    public static class DataSourceExtensions
    {
        public static EnumerableDataSource AsXDataSource(this double[] values)
        {
            return new EnumerableDataSource(values);
        }

        public static EnumerableDataSource AsYDataSource(this double[] values)
        {
            return new EnumerableDataSource(values);
        }

        public static PointDataSource Join(this EnumerableDataSource x, EnumerableDataSource y)
        {
            return new PointDataSource(x.Values.Zip(y.Values, (xValue, yValue) => new Point(xValue, yValue)));
        }
    }
}
