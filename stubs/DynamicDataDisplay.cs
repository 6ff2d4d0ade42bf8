// Stand-in for the DynamicDataDisplay plotting library (Microsoft.Research.DynamicDataDisplay),
// which no registry serves. Only the members the views call: the types hold what they are handed
// and draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    public struct DataRect
    {
        public DataRect(double xMin, double yMin, double width, double height)
            : this()
        {
            XMin = xMin;
            YMin = yMin;
            Width = width;
            Height = height;
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class PenDescription
    {
        public PenDescription(string brief)
        {
            Brief = brief;
        }

        public string Brief { get; set; }
    }

    public static class ColorHelper
    {
        private static readonly Random _random = new Random();

        public static Brush RandomBrush
        {
            get { return new SolidColorBrush(Color.FromRgb((byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256))); }
        }
    }

    public static class CollectionExtensions
    {
        public static void AddMany<T>(this ICollection<T> collection, params T[] items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }
    }

    public static class NewLegend
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(NewLegend), new PropertyMetadata(null));

        public static void SetDescription(DependencyObject obj, string description)
        {
            obj.SetValue(DescriptionProperty, description);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class LabelTickInfo<T>
    {
        public T Tick { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();
    }

    public class PointDataSource : IPointDataSource
    {
        private readonly List<Point> _points;

        public PointDataSource(IEnumerable<Point> points)
        {
            _points = new List<Point>(points);
        }

        public IEnumerable<Point> GetPoints()
        {
            return _points;
        }
    }

    public static class DataSourceExtensions
    {
        public static IPointDataSource AsDataSource(this IEnumerable<Point> points)
        {
            return new PointDataSource(points);
        }
    }

    public class ObservableDataSource<T>
    {
        private readonly ObservableCollection<T> _collection = new ObservableCollection<T>();

        public ObservableCollection<T> Collection
        {
            get { return _collection; }
        }

        public bool IsUpdateSuspended { get; private set; }

        /// <summary>
        /// This stub's SuspendUpdate only sets IsUpdateSuspended. AppendMany adds to Collection
        /// either way and raises no data-changed event. In the library, the source tells its charts
        /// when points are appended.
        /// </summary>
        public void SuspendUpdate()
        {
            IsUpdateSuspended = true;
        }

        public void ResumeUpdate()
        {
            IsUpdateSuspended = false;
        }

        public void AppendMany(IEnumerable<T> items)
        {
            foreach (T item in items)
                _collection.Add(item);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Markers
{
    /// <summary>
    /// Lists its items; the real chart draws a marker for each.
    /// </summary>
    public class DevMarkerChart : ItemsControl
    {
    }
}
