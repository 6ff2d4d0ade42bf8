// Stand-in for the maker's heatmap renderer (AVORS.DataVisualBuilder). Only the members the views
// call: the builder keeps the records it is handed, tells which data type it shows, and on a move
// of the plotter's vertical cursor hands the shown record nearest in time to the profile callback.
// It draws nothing.
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LidarWare.Controls.WPF;
using LidarWare.Tools;

namespace AVORS.DataVisualBuilder
{
    public enum GraphProjection
    {
        ByTime,
        Circular,
    }

    public abstract class DataVisual
    {
        protected DataVisual(int dataType, string format)
        {
            DataType = dataType;
            Format = format;
        }

        public int DataType { get; private set; }

        /// <summary>
        /// Format of a shown value, such as "{0:F3}".
        /// </summary>
        public string Format { get; private set; }
    }

    public class HeatmapDataVisual : DataVisual
    {
        public delegate void OnCursorChangedDelegate(List<Point> datas);
        public delegate void OnHeatmapDataInitializedDelegate(int dataType);
        public delegate void OnHeatmapDataRemovingDelegate(int dataType);

        public HeatmapDataVisual(int dataType, string format, Palette palette,
            OnCursorChangedDelegate onVerticalCursorChanged,
            OnCursorChangedDelegate onHorizonCursorChanged,
            OnHeatmapDataInitializedDelegate onHeatmapDataInitialized,
            OnHeatmapDataRemovingDelegate onHeatmapDataRemoving)
            : base(dataType, format)
        {
            Palette = palette;
            OnVerticalCursorChanged = onVerticalCursorChanged;
            OnHorizonCursorChanged = onHorizonCursorChanged;
            OnHeatmapDataInitialized = onHeatmapDataInitialized;
            OnHeatmapDataRemoving = onHeatmapDataRemoving;
        }

        public Palette Palette { get; private set; }
        public OnCursorChangedDelegate OnVerticalCursorChanged { get; private set; }
        public OnCursorChangedDelegate OnHorizonCursorChanged { get; private set; }
        public OnHeatmapDataInitializedDelegate OnHeatmapDataInitialized { get; private set; }
        public OnHeatmapDataRemovingDelegate OnHeatmapDataRemoving { get; private set; }
    }

    /// <summary>
    /// Height markers, such as cloud layers, each list with its colour and name.
    /// </summary>
    public class MultiPointListMarkerDataVisual : DataVisual
    {
        public MultiPointListMarkerDataVisual(int dataType, string format, Color[] colors, string[] names)
            : base(dataType, format)
        {
            Colors = colors;
            Names = names;
        }

        public Color[] Colors { get; private set; }
        public string[] Names { get; private set; }
    }

    public class DataVisualBuilder
    {
        private class Record
        {
            public int DataType;
            public DateTime Time;
            public float Resolution;
            public float[] Values;
        }

        private readonly DataVisual[] _visuals;
        private readonly List<Record> _records = new List<Record>();
        private List<HeatmapDataVisual> _shown = new List<HeatmapDataVisual>();
        private bool _suspended;

        public DataVisualBuilder(Plotter2DEx plotter, DataVisual[] visuals)
        {
            _visuals = visuals;
            plotter.VerticalCursorValueChanged += plotter_VerticalCursorValueChanged;
        }

        public void AddData(int dataType, Binary data, double angle, double offset, float resolution, DateTime time, GraphProjection projection = GraphProjection.ByTime)
        {
            Record record = new Record() { DataType = dataType, Time = time, Resolution = resolution, Values = data.ToFloatArray() };
            _records.Add(record);
            AlgrithmUtility.Extend(dataType, record.Values);
        }

        public void SuspendUpdate()
        {
            _suspended = true;
        }

        public void ResumeUpdate()
        {
            _suspended = false;
        }

        public void ClearData()
        {
            foreach (HeatmapDataVisual visual in _shown)
                if (visual.OnHeatmapDataRemoving != null) visual.OnHeatmapDataRemoving(visual.DataType);
            _shown.Clear();
            _records.Clear();
        }

        public void BegeinMakeGraph()
        {
        }

        /// <summary>
        /// Shows the heatmaps of the types in the mask.
        /// </summary>
        public void MakeGraph(int dataTypes)
        {
            _shown = _visuals.OfType<HeatmapDataVisual>().Where(v => (v.DataType & dataTypes) != 0).ToList();
            foreach (HeatmapDataVisual visual in _shown)
                if (visual.OnHeatmapDataInitialized != null) visual.OnHeatmapDataInitialized(visual.DataType);
        }

        public void EndMakeGraph()
        {
        }

        /// <summary>
        /// Each shown heatmap's record nearest the cursor in time goes to its profile as (value,
        /// height) points; bin i lies at (i + 1) * resolution.
        /// </summary>
        private void plotter_VerticalCursorValueChanged(object sender, CursorValueChangedEventArgs e)
        {
            if (_suspended) return;
            foreach (HeatmapDataVisual visual in _shown)
            {
                Record nearest = _records.Where(r => (r.DataType & visual.DataType) != 0)
                    .OrderBy(r => Math.Abs(r.Time.ToPlotValue() - e.Value)).FirstOrDefault();
                if (nearest != null && visual.OnVerticalCursorChanged != null)
                    visual.OnVerticalCursorChanged(nearest.Values.Select((v, i) => new Point(v, (i + 1) * nearest.Resolution)).ToList());
            }
        }
    }
}
