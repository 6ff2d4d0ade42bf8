// Stand-in for the maker's WPF chart controls (LidarWare.Controls.WPF). Only the members the views
// call: plotters, lines, palettes and the rose chart hold what they are handed and draw nothing;
// the cursor raises its event, the data type selector lists its types and keeps the selection
// rule, and the date picker is a plain DatePicker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using LidarWare.Tools;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using ESRI.ArcGIS.Client;

namespace LidarWare.Controls.WPF
{
    public class CursorValueChangedEventArgs : EventArgs
    {
        public CursorValueChangedEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    /// <summary>
    /// A 2D plotter with a vertical cursor on its time axis. Its drawing calls do nothing.
    /// </summary>
    [ContentProperty("Children")]
    public class Plotter2DEx : Control
    {
        public static readonly DependencyProperty VerticalCursorValueProperty =
            DependencyProperty.Register("VerticalCursorValue", typeof(double), typeof(Plotter2DEx),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVerticalCursorValuePropertyChanged));

        private readonly List<UIElement> _children = new List<UIElement>();
        private readonly List<FixedVerticalRangeRestriction> _restrictions = new List<FixedVerticalRangeRestriction>();

        public double VerticalCursorValue
        {
            get { return (double)GetValue(VerticalCursorValueProperty); }
            set { SetValue(VerticalCursorValueProperty, value); }
        }

        public event EventHandler<CursorValueChangedEventArgs> VerticalCursorValueChanged;

        private static void OnVerticalCursorValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            Plotter2DEx plotter = (Plotter2DEx)sender;
            if (plotter.VerticalCursorValueChanged != null)
                plotter.VerticalCursorValueChanged(plotter, new CursorValueChangedEventArgs((double)args.NewValue));
        }

        public List<UIElement> Children
        {
            get { return _children; }
        }

        public List<FixedVerticalRangeRestriction> Restrictions
        {
            get { return _restrictions; }
        }

        public DataRect Visible { get; set; }

        /// <summary>
        /// Formats the labels of the height axis.
        /// </summary>
        public Func<LabelTickInfo<double>, string> HeightLabelProvider { get; set; }

        public void BeginLongOperation()
        {
        }

        public void EndLongOperation()
        {
        }

        public void PerformLoad()
        {
        }

        public void FitToView()
        {
        }
    }

    public class LineGraphEx : FrameworkElement
    {
        public IPointDataSource DataSource { get; set; }
        public PenDescription Description { get; set; }
        public Brush Stroke { get; set; }
    }

    public class Palette
    {
        public Range<double> Range { get; set; }
    }

    public class PalettePanel : Control
    {
        private readonly Palette _palette = new Palette();

        public Palette Palette
        {
            get { return _palette; }
        }
    }

    public class FixedVerticalRangeRestriction
    {
        public FixedVerticalRangeRestriction(double min, double max)
        {
            Range = new Range<double>(min, max);
        }

        public Range<double> Range { get; set; }
    }

    public static class AlgrithmUtility
    {
        private static readonly Dictionary<int, Range<double>> _ranges = new Dictionary<int, Range<double>>();

        /// <summary>
        /// The palette range of a data type: the span of the values loaded for it so far, or 0..1
        /// before any.
        /// </summary>
        public static Range<double> GetRangeByAlgrithm(FluxAlgrithm algrithm)
        {
            lock (_ranges)
            {
                Range<double> range;
                if (_ranges.TryGetValue((int)algrithm, out range))
                    return new Range<double>(range.Min, range.Max);
            }
            return new Range<double>(0, 1);
        }

        internal static void Extend(int dataType, float[] values)
        {
            float[] valid = values.Where(v => !float.IsNaN(v) && !float.IsInfinity(v)).ToArray();
            if (valid.Length == 0) return;
            lock (_ranges)
            {
                Range<double> range;
                if (!_ranges.TryGetValue(dataType, out range))
                    _ranges[dataType] = range = new Range<double>(valid[0], valid[0]);
                range.Min = Math.Min(range.Min, valid.Min());
                range.Max = Math.Max(range.Max, valid.Max());
            }
        }
    }

    public class VisualDataType
    {
        public VisualDataType(int dataType, bool exclusive)
        {
            DataType = dataType;
            Exclusive = exclusive;
        }

        public int DataType { get; private set; }

        /// <summary>
        /// Of the exclusive types one is selected at a time; the others may be added to it.
        /// </summary>
        public bool Exclusive { get; private set; }

        public override string ToString()
        {
            return ((FluxAlgrithm)DataType).ToString();
        }
    }

    public class SelectedDataTypeChangedEventArgs : EventArgs
    {
        public SelectedDataTypeChangedEventArgs(int dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// The type the user picked or dropped.
        /// </summary>
        public int DataType { get; private set; }
    }

    /// <summary>
    /// Lists the offered types; SelectedDataType is the bit mask of one exclusive type and any of
    /// the others.
    /// </summary>
    public class DataTypeVisualSelector : ListBox
    {
        private bool _updating;

        public DataTypeVisualSelector()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        public VisualDataType[] VisualDataTypes
        {
            get { return (VisualDataType[])ItemsSource; }
            set { ItemsSource = value; }
        }

        public int SelectedDataType
        {
            get { return SelectedItems.Cast<VisualDataType>().Aggregate(0, (mask, t) => mask | t.DataType); }
            set { Select(Items.Cast<VisualDataType>().Where(t => (t.DataType & value) != 0)); }
        }

        public event EventHandler<SelectedDataTypeChangedEventArgs> SelectedDataTypeChanged;

        private void Select(IEnumerable<VisualDataType> types)
        {
            _updating = true;
            SelectedItems.Clear();
            foreach (VisualDataType t in types.ToList())
                SelectedItems.Add(t);
            _updating = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_updating) return;

            VisualDataType changed = (VisualDataType)(e.AddedItems.Count > 0 ? e.AddedItems[0] : e.RemovedItems[0]);
            List<VisualDataType> selected = SelectedItems.Cast<VisualDataType>().ToList();
            if (e.AddedItems.Count > 0 && changed.Exclusive)
                Select(selected.Where(t => t == changed || !t.Exclusive));
            else if (e.AddedItems.Count == 0 && changed.Exclusive)
                // The exclusive type is kept until another replaces it.
                Select(selected.Concat(new[] { changed }));

            if (SelectedDataTypeChanged != null)
                SelectedDataTypeChanged(this, new SelectedDataTypeChangedEventArgs(changed.DataType));
        }
    }

    public class RadarPlotterPart
    {
        public RadarPlotterPart(double angle, string name)
        {
            Angle = angle;
            Name = name;
        }

        public double Angle { get; private set; }
        public string Name { get; private set; }
    }

    public class RadarPlotterData
    {
        public RadarPlotterData(double direction, double value)
        {
            Direction = direction;
            Value = value;
        }

        public double Direction { get; private set; }
        public double Value { get; private set; }
    }

    /// <summary>
    /// The polar axes of the rose, one per part.
    /// </summary>
    public class RadarPlotter : Control
    {
        public RadarPlotterPart[] Parts { get; set; }
    }

    public class PolygonChart : Control
    {
        public PolygonChart()
        {
            DataSource = new ObservableDataSource<RadarPlotterData>();
        }

        public ObservableDataSource<RadarPlotterData> DataSource { get; set; }
    }

    public enum MapStyle
    {
        Vector,
        Mixed,
        Satellite,
    }

    public enum MapSource
    {
        AMap,
        Google,
        Tianditu,
    }

    /// <summary>
    /// The online map tiles of the chosen source and style.
    /// </summary>
    public class MapTileLayer : Layer
    {
        public MapStyle MapStyle { get; set; }
        public MapSource MapSource { get; set; }
    }

    public class DateTimePicker : DatePicker
    {
        public DateTime? SelectedDateTime
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}
