/*
 * A WPF templated control buffers flux records as they are delivered and draws them as a direction
 * rose placed at the measurement location on an ArcGIS map, with a polygon chart showing the same
 * values. SuspendUpdate clears the buffer and rebuilds the height ranges from a settings file.
 * NotifyCaculatedDataLoaded appends records, and ResumeUpdate places the rose at the first
 * record's location, fills the hour list and draws. Any change to SelectedHour, SelectedRange or
 * SelectedStatisticType re-runs UpdateGraphData. That method filters the buffer and calls
 * FLXDSP.ComputeFluxRose, and it relies on the template parts looked up in OnApplyTemplate.
 */
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Projection;
using Flux.Data;
using Flux.DSP;
using FluxDataLoader;
using LidarWare.Controls.WPF;
using LidarWare.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Common.Log;
namespace FluxUI.Common
{
    /// <summary>
    /// Overrides the DataView hooks. The empty overrides below mean those base notifications change
    /// nothing in this view.
    /// </summary>
    public class FluxGisDataView : DataView
    {
        private TextBlock _statuInfo;
        private ComboBox _cbxMapStyle;
        private ComboBox _cbxMapSource;
        private Button _btnClearLocalMapData;
        private ESRI.ArcGIS.Client.Map _map;

        private RadarPlotter _radarPlotter;
        private PolygonChart _fluxTotalRoseChart;
        /// <summary>
        /// Holds every record received since the last SuspendUpdate, whatever its algorithm.
        /// GetHours and GetRoseDataByHourAndRange read it.
        /// </summary>
        private List<FluxData> _dataSource = new List<FluxData>();
        private MapStyle[] _avaliableMapStyles = new MapStyle[] { MapStyle.Vector, MapStyle.Mixed, MapStyle.Satellite };
        /// <summary>
        /// OnApplyTemplate selects index 0 of both combo boxes, so Vector and AMap are the starting
        /// choices. AMap matches the default of true for UseMarsProjection.
        /// </summary>
        private MapSource[] _avaliableMapSources = new MapSource[] { MapSource.AMap, MapSource.Google, MapSource.Tianditu };
        private FluxAlgrithm[] _avaliablePMFluxDataTypes = new FluxAlgrithm[] { FluxAlgrithm.MarsFluxRoseDataTotal, FluxAlgrithm.MarsFluxRoseDataDynamic };
        /// <summary>
        /// Counts the records added since the last SuspendUpdate. It is used only for the status
        /// text.
        /// </summary>
        private int _loadCount = 0;

        [Category("Map")]
        public MapStyle[] MapStyles
        {
            get
            {
                return _avaliableMapStyles;
            }
        }

        [Category("Map")]
        public MapSource[] MapSources
        {
            get
            {
                return _avaliableMapSources;
            }
        }

        public FluxAlgrithm[] PMFluxDataTypes
        {
            get
            {
                return _avaliablePMFluxDataTypes;
            }
        }


        /// <summary>
        /// The <see cref="Hours"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty HoursProperty =
            DependencyProperty.Register("Hours", typeof(ObservableCollection<DateTime?>), typeof(FluxGisDataView), new PropertyMetadata(null));

        /// <summary>
        /// Filled by ResumeUpdate from GetHours. Its first entry, DateTime.MinValue, stands for all
        /// records.
        /// </summary>
        public ObservableCollection<DateTime?> Hours
        {
            get { return (ObservableCollection<DateTime?>)GetValue(HoursProperty); }
            set { SetValue(HoursProperty, value); }
        }

        /// <summary>
        /// The <see cref="SelectedHour"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty SelectedHourProperty =
            DependencyProperty.Register("SelectedHour", typeof(DateTime?), typeof(FluxGisDataView), new FrameworkPropertyMetadata(DateTime.MinValue, OnHourPropertyChanged));

        /// <summary>
        /// The default DateTime.MinValue is treated like null by GetRoseDataByHourAndRange, which
        /// then uses every buffered record.
        /// </summary>
        public DateTime? SelectedHour
        {
            get { return (DateTime?)GetValue(SelectedHourProperty); }
            set { SetValue(SelectedHourProperty, value); }
        }

        //when SelectedHour property change, call Update function
        private static void OnHourPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FluxGisDataView view = (FluxGisDataView)sender;
            view.UpdateGraphData();
        }

        /// <summary>
        /// The <see cref="Ranges"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty RangesProperty =
            DependencyProperty.Register("Ranges", typeof(ObservableCollection<HeightRange>), typeof(FluxGisDataView), new PropertyMetadata(null));

        /// <summary>
        /// Rebuilt by LoadFluxSettings on every SuspendUpdate. Entry 0 is the 0–0 range, which
        /// disables height filtering.
        /// </summary>
        public ObservableCollection<HeightRange> Ranges
        {
            get { return (ObservableCollection<HeightRange>)GetValue(RangesProperty); }
            set { SetValue(RangesProperty, value); }
        }

        /// <summary>
        /// The <see cref="DirectionDatas"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty DirectionDatasProperty =
            DependencyProperty.Register("DirectionDatas", typeof(ObservableCollection<RadarPlotterData>), typeof(FluxGisDataView), new PropertyMetadata(null));

        /// <summary>
        /// A new collection replaces this one on every redraw; it is not updated in place.
        /// </summary>
        public ObservableCollection<RadarPlotterData> DirectionDatas
        {
            get { return (ObservableCollection<RadarPlotterData>)GetValue(DirectionDatasProperty); }
            set { SetValue(DirectionDatasProperty, value); }
        }

        /// <summary>
        /// The <see cref="SelectedRange"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register("SelectedRange", typeof(HeightRange), typeof(FluxGisDataView), new FrameworkPropertyMetadata(null, OnRangePropertyChanged));

        /// <summary>
        /// Defaults to null, which keeps UpdateGraphData idle until LoadFluxSettings assigns
        /// Ranges[0].
        /// </summary>
        public HeightRange SelectedRange
        {
            get { return (HeightRange)GetValue(SelectedRangeProperty); }
            set { SetValue(SelectedRangeProperty, value); }
        }

        //when SelectedRange property change, call Update function
        private static void OnRangePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FluxGisDataView view = (FluxGisDataView)sender;
            view.UpdateGraphData();
        }

        /// <summary>
        /// The <see cref="SelectedStatisticType"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty SelectedStatisticTypeProperty =
            DependencyProperty.Register("SelectedStatisticType", typeof(int), typeof(FluxGisDataView), new FrameworkPropertyMetadata(0, OnStatisticTypePropertyChanged));

        /// <summary>
        /// UpdateGraphData uses 16 compass sectors when this is 0 and 8 sectors for any other
        /// value.
        /// </summary>
        public int SelectedStatisticType
        {
            get { return (int)GetValue(SelectedStatisticTypeProperty); }
            set { SetValue(SelectedStatisticTypeProperty, value); }
        }

        //when SelectedStatisticType property change, call Update function
        private static void OnStatisticTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FluxGisDataView view = (FluxGisDataView)sender;
            view.UpdateGraphData();
        }

        /// <summary>
        /// The <see cref="UseMarsProjection"/>属性绑定
        /// </summary>
        public static readonly DependencyProperty UseMarsProjectionProperty =
            DependencyProperty.Register("UseMarsProjection", typeof(bool), typeof(FluxGisDataView), new PropertyMetadata(true));

        /// <summary>
        /// Set by the map-source combo box. It is read only in ResumeUpdate, so a change moves the
        /// rose at the next ResumeUpdate, not at once.
        /// </summary>
        public bool UseMarsProjection
        {
            get { return (bool)GetValue(UseMarsProjectionProperty); }
            set { SetValue(UseMarsProjectionProperty, value); }
        }

        /// <summary>
        /// Ties the control's default style key to its own type, so its template comes from the
        /// theme style for this type.
        /// </summary>
        static FluxGisDataView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FluxGisDataView), new FrameworkPropertyMetadata(typeof(FluxGisDataView)));
        }

        /// <summary>
        /// Each 'as' lookup yields null if the template lacks that named part. Most parts are then
        /// used without a null check, here or in later handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _cbxMapStyle = Template.FindName("PART_CbxMapStyle", this) as ComboBox;
            _cbxMapSource = Template.FindName("PART_CbxMapSource", this) as ComboBox;
            _btnClearLocalMapData = Template.FindName("Part_BtnClearLocalMapData", this) as Button;
            _btnClearLocalMapData.Click += new RoutedEventHandler(btnClearLocalMapData_Click);
            _statuInfo = Template.FindName("PART_StatuInfo", this) as TextBlock;
            _map = Template.FindName("PART_Map", this) as ESRI.ArcGIS.Client.Map;
            _radarPlotter = Template.FindName("PART_RadarPlotter", this) as RadarPlotter;
            _fluxTotalRoseChart = Template.FindName("PART_FluxPolygonChart", this) as PolygonChart;
            ////////treat radarPlotter as a Element on Map
            _radarPlotter.Parts = new RadarPlotterPart[] { new RadarPlotterPart(0, "N"),
            new RadarPlotterPart(22.5, "NNE"),
            new RadarPlotterPart(45, "NE"),
            new RadarPlotterPart(67.5, "ENE"),
            new RadarPlotterPart(90, "E"),
            new RadarPlotterPart(112.5, "ESE"),
            new RadarPlotterPart(135, "SE"),
            new RadarPlotterPart(157.5, "SSE"),
            new RadarPlotterPart(180, "S"),
            new RadarPlotterPart(202.5, "SSW"),
            new RadarPlotterPart(225, "SW"),
            new RadarPlotterPart(247.5, "WSW"),
            new RadarPlotterPart(270, "W"),
            new RadarPlotterPart(292.5, "WNW"),
            new RadarPlotterPart(315, "NW"),
            new RadarPlotterPart(337.5, "NNW") };
            // Until ResumeUpdate moves it, the rose is anchored at longitude 0, latitude 0,
            // converted to Web Mercator.
            WebMercator mercator = new WebMercator();
            Geometry geo = mercator.FromGeographic(new MapPoint(0, 0));
            ElementLayer.SetEnvelope(_radarPlotter, geo.Extent);

            // The indexes are set before the handlers are attached, so these first selections do
            // not touch the map layer or UseMarsProjection.
            _cbxMapStyle.SelectedIndex = 0;
            _cbxMapStyle.SelectionChanged += new SelectionChangedEventHandler(mapStyle_SelectionChanged);
            _cbxMapSource.SelectedIndex = 0;
            _cbxMapSource.SelectionChanged += new SelectionChangedEventHandler(mapSource_SelectionChanged);
            //按照用途玫瑰图的是无量纲FluxRose_Dimensionless: Overall (0x04000000)
            SelectedAlgrithms = FluxAlgrithm.MarsFluxRoseDataTotal;
            // The cleanup button is shown only when the base view's Dignostic flag is set.
            if (this.Dignostic) _btnClearLocalMapData.Visibility = Visibility.Visible;
            else _btnClearLocalMapData.Visibility = Visibility.Collapsed;
        }

        private void mapStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The new style is applied only when the layer keyed "mapLayer" is a MapTileLayer;
            // otherwise the selection has no effect on the map.
            if (_map.Layers["mapLayer"] is MapTileLayer) ((MapTileLayer)_map.Layers["mapLayer"]).MapStyle = (MapStyle)_cbxMapStyle.SelectedValue;
        }

        private void mapSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_map.Layers["mapLayer"] is MapTileLayer) ((MapTileLayer)_map.Layers["mapLayer"]).MapSource = (MapSource)_cbxMapSource.SelectedValue;
            // AMap uses converted ("Mars") coordinates, while Tianditu and Google use the raw GPS
            // position. Other sources leave the flag as it was.
            switch ((MapSource)_cbxMapSource.SelectedValue)
            {
                case MapSource.AMap:
                    UseMarsProjection = true;
                    break;
                case MapSource.Tianditu:
                case MapSource.Google:
                    UseMarsProjection = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each acquisition time is truncated to its hour before duplicates are removed. For
        /// example, 10:05, 10:40 and 11:20 give MinValue, 10:00 and 11:00, with the MinValue
        /// sentinel always first.
        /// </summary>
        private List<DateTime?> GetHours()
        {
            List<Nullable<DateTime>> times = new List<Nullable<DateTime>>();
            times.Add(DateTime.MinValue);
            IEnumerable<DateTime> hours =
                from d in (from d1 in _dataSource orderby d1.AcquiredTime select d1.AcquiredTime)
                select d.Date.AddHours(d.Hour);
            foreach (var time in hours.Distinct())
                times.Add(time);
            return times;
        }

        /// <summary>
        /// The records are pooled into one list of direction samples, and the sector arrays are
        /// filled from it. The statistic type takes effect only through the sector count that
        /// UpdateGraphData has already set on the plotter.
        /// </summary>
        private RadarPlotterData[] GetRoseDataByHourAndRange(DateTime? dtHour, HeightRange range, int statisticType)
        {
            //one hour data

            IEnumerable<FluxData> data = dtHour != null && dtHour != DateTime.MinValue ? (from d in _dataSource where d.AcquiredTime >= dtHour.Value && d.AcquiredTime < dtHour.Value.AddHours(1) select d) : (from d in _dataSource orderby d.AcquiredTime select d);

            //create rose data
            List<FluxDirectionData> fluxDatas = new List<FluxDirectionData>();
            foreach (var item in data)
            {
                for (int i = 0; i < item.Data.Length; i++)
                {
                    // Cell i lies at height (i+1)·SpaceResolution. With a resolution of 15, cell 0
                    // is at 15 and cell 9 is at 150.
                    double height = (i + 1) * item.SpaceResolution;
                    // The 0–0 range keeps every cell. In both branches, null, NaN and infinite
                    // values are dropped.
                    if (range.Max == 0 && range.Min == 0)
                    {
                        if (item.Data[i] != null
                            && !float.IsNaN(item.Data[i].Value)
                            && !float.IsInfinity(item.Data[i].Value))
                        {
                            fluxDatas.Add(item.Data[i]);
                        }
                    }
                    else
                    {
                        // Heights rise with i, so scanning stops at the first cell above Max. Both
                        // bounds are inclusive: for 300–600 at resolution 15, cells 19 (height
                        // 300) through 39 (height 600) are kept.
                        if (height > range.Max) break;
                        if (height >= range.Min
                             && item.Data[i] != null
                            && !float.IsNaN(item.Data[i].Value)
                            && !float.IsInfinity(item.Data[i].Value))
                        {
                            fluxDatas.Add(item.Data[i]);
                        }
                    }
                }
            }
            // The arrays are sized to the current sector count, 16 or 8, and ComputeFluxRose fills
            // them in place.
            double[] flxDirection = new double[_radarPlotter.Parts.Length];
            double[] flxData = new double[_radarPlotter.Parts.Length];
            FLXDSP.ComputeFluxRose(fluxDatas.ToArray(), _radarPlotter.Parts.Length, flxDirection, flxData);
            // Logs each sector's direction and value, plus their total, at debug level.
            LogUtility.Debug(String.Format("FlxDirection:[{0}], FlxData:[{1}]", String.Join(",", flxDirection), String.Join(",", flxData)));
            LogUtility.Debug(String.Format("Flux Data Sum:{0}", flxData.Sum()));
            RadarPlotterData[] rosedatas = new RadarPlotterData[_radarPlotter.Parts.Length];
            // Pairs each sector's direction with its computed flux, in sector order.
            for (int i = 0; i < rosedatas.Length; i++)
            {
                rosedatas[i] = new RadarPlotterData(flxDirection[i], flxData[i]);
            }
            return rosedatas;
        }

        /// <summary>
        /// The settings file lives in the project root. If it is missing, defaults of 0, 3000 and
        /// 10 are written, and those values are used.
        /// </summary>
        private void LoadFluxSettings()
        {
            string settingsFile = Path.Combine(Project.ProjectRoot, "FluxBasicDataView.Settings");
            FluxBasicDataViewSettings settings = null;
            Ranges = new ObservableCollection<HeightRange>();
            int MinRang;
            int MaxRang;
            int LengthRang;
            if (File.Exists(settingsFile))
                settings = Serializer.FromXMLFile<FluxBasicDataViewSettings>(settingsFile);
            else
            {
                settings = new FluxBasicDataViewSettings() { RangeMin = 0, RangeMax = 3000, RangeLength = 10 };
                Serializer.ToXMLFile<FluxBasicDataViewSettings>(settings, settingsFile);
            }
            //读取FluxBasicDataViewSettings中的Range设置信息
            MinRang = settings.RangeMin;
            MaxRang = settings.RangeMax;
            LengthRang = settings.RangeLength;
            // Integer division, so the defaults give a gap of 300 and the ranges 0–0, 0–300, …,
            // 2400–2700 and 2700–3000. With min 0, max 1000 and length 3, the gap is 333, and the
            // last range, 666–1000, absorbs the remainder. A RangeLength of 0 throws
            // DivideByZeroException. Neighbouring ranges share a boundary, so a cell exactly on it
            // falls in both.
            int rangeGap = (MaxRang - MinRang) / LengthRang;
            int i = 0;
            Ranges.Add(new HeightRange(0.0f, 0.0f));
            for (; i < LengthRang - 1; i++)
            {
                Ranges.Add(new HeightRange(MinRang + rangeGap * i, MinRang + rangeGap * (i + 1)));
            }
            Ranges.Add(new HeightRange(MinRang + rangeGap * i, MaxRang));
            // This can fire OnRangePropertyChanged. Because SuspendUpdate has just cleared the
            // buffer, that redraw runs on no records.
            SelectedRange = Ranges[0];
        }

        /// <summary>
        /// Dispatcher.Invoke runs the redraw synchronously on the UI thread, since it touches the
        /// plotter, the chart and dependency properties. The plotter's parts are set first because
        /// GetRoseDataByHourAndRange sizes its arrays from Parts.Length.
        /// </summary>
        private void UpdateGraphData()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (SelectedRange != null)
                {
                    if (SelectedStatisticType == 0)
                    {
                        _radarPlotter.Parts = new RadarPlotterPart[] { new RadarPlotterPart(0, "N"),
                    new RadarPlotterPart(22.5, "NNE"),
                    new RadarPlotterPart(45, "NE"),
                    new RadarPlotterPart(67.5, "ENE"),
                    new RadarPlotterPart(90, "E"),
                    new RadarPlotterPart(112.5, "ESE"),
                    new RadarPlotterPart(135, "SE"),
                    new RadarPlotterPart(157.5, "SSE"),
                    new RadarPlotterPart(180, "S"),
                    new RadarPlotterPart(202.5, "SSW"),
                    new RadarPlotterPart(225, "SW"),
                    new RadarPlotterPart(247.5, "WSW"),
                    new RadarPlotterPart(270, "W"),
                    new RadarPlotterPart(292.5, "WNW"),
                    new RadarPlotterPart(315, "NW"),
                    new RadarPlotterPart(337.5, "NNW") };
                    }
                    else
                    {
                        // Eight sectors at 45° steps for any non-zero statistic type.
                        _radarPlotter.Parts = new RadarPlotterPart[] { new RadarPlotterPart(0, "N"),
                    new RadarPlotterPart(45, "NE"),
                    new RadarPlotterPart(90, "E"),
                    new RadarPlotterPart(135, "SE"),
                    new RadarPlotterPart(180, "S"),
                    new RadarPlotterPart(225, "SW"),
                    new RadarPlotterPart(270, "W"),
                    new RadarPlotterPart(315, "NW") };
                    }
                    RadarPlotterData[] rosedatas = GetRoseDataByHourAndRange(SelectedHour, SelectedRange, SelectedStatisticType);
                    // A new collection is assigned, so bindings to DirectionDatas see a property
                    // change.
                    DirectionDatas = new ObservableCollection<RadarPlotterData>(rosedatas);
                    // The polygon chart's data source is emptied and refilled with the same rose
                    // values shown on the map.
                    _fluxTotalRoseChart.DataSource.SuspendUpdate();
                    _fluxTotalRoseChart.DataSource.Collection.Clear();
                    _fluxTotalRoseChart.DataSource.AppendMany(rosedatas);
                    _fluxTotalRoseChart.DataSource.ResumeUpdate();
                }
            }));
        }

        /// <summary>
        /// These range, coefficient and gap notifications from the base view are ignored here. Only
        /// the range settings file shapes the height filter.
        /// </summary>
        public override void OnEnableRangeLimitationChanged()
        {
        }

        public override void OnRangeLimitationChanged()
        {
        }

        public override void OnUseXiShuConfigChanged()
        {
        }

        public override void OnTimeGapChanged()
        {
        }

        public override void OnRangeGapChanged()
        {
        }

        /// <summary>
        /// The binary payload is converted by FluxDirectionDataHelper into one direction sample per
        /// height cell. The algorithm is stored as an int. No redraw happens here; drawing waits
        /// for ResumeUpdate.
        /// </summary>
        protected override void NotifyCaculatedDataLoaded(FluxAlgrithm algrithm, DateTime dt, Binary data, float resolution, float longitude, float latitude, float altitude)
        {
            //load data into memory
            FluxData fd = new FluxData()
            {
                AcquiredTime = dt,
                DataType = (int)algrithm,
                SpaceResolution = resolution,
                Data = FluxDirectionDataHelper.ToFluxDirectionData(data),
                Location = new GeoLocation(longitude, latitude, altitude)
            };
            _dataSource.Add(fd);
            _loadCount++;
            // The status text is a UI element, so the update is marshalled to the dispatcher.
            // Invoke blocks until the text is set.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _statuInfo.Text = string.Format("{0} >> 更新了 {1} 条数据", DateTime.Now, _loadCount);
            }));
        }

        /// <summary>
        /// The compute begin, end and raw-data notifications do nothing in this view.
        /// </summary>
        protected override void NotifyProjectComputeBegin()
        {
        }

        protected override void NotifyProjectComputeEnd()
        {
        }

        protected override void NotifyProjectRawDataComputing()
        {
        }

        /// <summary>
        /// Starts a load cycle. The count and buffer are reset and the ranges are re-read, so an
        /// edited settings file takes effect here.
        /// </summary>
        public override void SuspendUpdate()
        {
            //clear data collection
            _loadCount = 0;
            _dataSource.Clear();
            LoadFluxSettings();
        }

        public override void ResumeUpdate()
        {
            // With no records, nothing happens: the earlier rose, hours and map position stay as
            // they were.
            if (_dataSource.Count > 0)
            {
                GeoLocation gps = null;
                // Only the first record's location places the rose. GPSToMars converts it only
                // when the current map source wanted Mars coordinates.
                if (UseMarsProjection) gps = GPSToMars.ToMars(_dataSource[0].Location);
                else gps = _dataSource[0].Location;
                //treat radarPlotter as a Element on Map
                WebMercator mercator = new WebMercator();
                MapPoint mp = new MapPoint(gps.Longitude, gps.Latitude);
                // The point's Web Mercator extent becomes the rose's envelope on the map's element
                // layer, and the map pans to it.
                Geometry geometry = mercator.FromGeographic(mp);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Hours is replaced, but SelectedHour keeps its old value.
                    Hours = new ObservableCollection<DateTime?>(GetHours());
                    ElementLayer.SetEnvelope(_radarPlotter, geometry.Extent);
                    _map.PanTo(geometry);
                }));
                // Called outside the Invoke above; it dispatches to the UI thread by itself.
                UpdateGraphData();
            }
        }

        /// <summary>
        /// Runs on a new thread so folder deletion does not block the UI. Every status update goes
        /// through BeginInvoke. The status text at click time is captured, so it can be restored
        /// afterwards.
        /// </summary>
        private void btnClearLocalMapData_Click(object sender, RoutedEventArgs e)
        {
            string tempMessage = _statuInfo.Text;
            new Thread(new ParameterizedThreadStart(param =>
            {
                // A missing LocalMapPath value or a folder that cannot be deleted ends the
                // cleanup; the error is shown in the status text instead of the done message.
                try
                {
                    RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AVORS");
                    // When the key is absent, the thread ends with no message, and the status text
                    // is left unchanged.
                    if (reg != null)
                    {
                        string localMapPath = (string)reg.GetValue("LocalMapPath");
                        reg.Close();
                        string[] dirs = Directory.GetDirectories(localMapPath);
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            // A per-iteration copy is needed because BeginInvoke runs later.
                            // Capturing i itself would show the loop's final value.
                            int index = i;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _statuInfo.Text = string.Format("清理旧版地图文件夹 ... {0}", index + 1);
                            }));
                            // The test runs on the full path, so folders named for the four map
                            // sources are kept. If the LocalMapPath value itself contains one of
                            // those names, no folder is deleted.
                            if (dirs[i].Contains("GoogleMap") ||
                                 dirs[i].Contains("AMap") ||
                                  dirs[i].Contains("BaiduMap") ||
                                    dirs[i].Contains("Tianditu"))
                            { }
                            else Directory.Delete(dirs[i], true);
                        }
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _statuInfo.Text = string.Format("清理旧版地图完成 ... ");
                        }));
                        // Keeps the done message visible for about one second before the earlier
                        // status text is put back.
                        Thread.Sleep(1000);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _statuInfo.Text = tempMessage;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _statuInfo.Text = string.Format("清理旧版地图失败 ... {0}", ex.Message);
                    }));
                }
            })).Start();
        }
    }
}
