/*
 * Shows computed particulate flux results for a project as time–height heatmaps, as a vertical
 * profile at the heatmap cursor, and as time series averaged over height bands. OnApplyTemplate
 * must run first: it binds the template parts, builds the heatmap builder and creates the Ranges
 * collection that the other methods use. Between SuspendUpdate and ResumeUpdate, each
 * NotifyCaculatedDataLoaded call passes its profile to the builder and stores it in
 * _flxInoutDatas. ResumeUpdate then draws the heatmap, and LoadFluxTemprolData turns the stored
 * profiles into one averaged line per band. The band list, the band lines and the export dialog's
 * data sources are matched by index, so Ranges and _flxTemprolLines must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using AVORS.DataVisualBuilder;
using Common.Log;
using Flux.Data;
using Flux.DSP;
using Flux.DAU.Data;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using LidarWare.Controls.WPF;
using LidarWare.Tools;
using System.Collections.ObjectModel;
using FluxDataLoader;
using Charts = Microsoft.Research.DynamicDataDisplay.Charts;

namespace FluxUI.Common
{
    /// <summary>
    /// 流量分析
    /// </summary>
    public class FluxBasicDataView : DataView
    {
        static FluxBasicDataView()
        {
            // Tells WPF to look up the default style keyed by this type, which is where the PART_
            // elements searched for in OnApplyTemplate come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FluxBasicDataView), new FrameworkPropertyMetadata(typeof(FluxBasicDataView)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is found by name and cast with as, so a missing or wrongly typed part
            // becomes null; the lines below use the parts without checks, so the template must
            // supply every one with the expected type.
            _statuInfo = Template.FindName("PART_StatuInfo", this) as TextBlock;
            _plotterFluxProfileHorizontalAxis = Template.FindName("PART_PlotterFluxProfileHorizontalAxis", this) as TextBlock;
            _plotterFluxProfileHorizontalAxisUnit = Template.FindName("PART_PlotterFluxProfileHorizontalAxisUnit", this) as TextBlock;
            _dataTypeSelector = Template.FindName("PART_DataTypeSelector", this) as DataTypeVisualSelector;
            _plotter = Template.FindName("PART_Plotter", this) as Plotter2DEx;
            _palette = Template.FindName("PART_Palette", this) as PalettePanel;
            _plotterProfile = Template.FindName("PART_PlotterProfile", this) as Plotter2DEx;
            _plotterDiffSpace = Template.FindName("PART_PlotterDiffSpace", this) as Plotter2DEx;
            _btnSetSideAngle = Template.FindName("PART_BtnSetSideAngle", this) as Button;
            _btnComputeRange = Template.FindName("PART_BtnComputeRange", this) as Button;
            _btnExport = Template.FindName("PART_BtnExport", this) as Button;
            _btnSetParam = Template.FindName("PART_BtnSetParam", this) as Button;
            _lbxRanges = Template.FindName("PART_LbxRanges", this) as ListBox;
            _fluxProfileLine = Template.FindName("PART_FluxProfileLine", this) as LineGraphEx;

            // Handlers are attached every time a template is applied.
            _btnSetSideAngle.Click += new RoutedEventHandler(btnSetSideAngle_Click);
            _btnComputeRange.Click += new RoutedEventHandler(_btnComputeRange_Click);
            _btnExport.Click += new RoutedEventHandler(_btnExport_Click);
            _btnSetParam.Click += new RoutedEventHandler(_btnSetParam_Click);

            // Both height axes share GetTickLableString, so their labels switch between m and km
            // at the same point.
            _plotter.HeightLabelProvider = GetTickLableString;
            _plotterProfile.HeightLabelProvider = GetTickLableString;

            // LoadFluxSettings fills the bands in place, and the list shows them.
            Ranges = new ObservableCollection<HeightRange>();
            _lbxRanges.ItemsSource = Ranges;

            // One heatmap visual per PM flux algorithm, both drawn on _plotter with values shown
            // to three decimals. Moving the cursor feeds the profile plot, selecting a heatmap
            // sets the profile axis captions, and removing a heatmap does nothing.
            _dvb = new DataVisualBuilder(_plotter, new DataVisual[]
                {
                    new HeatmapDataVisual((int)FluxAlgrithm.PM10Flux, "{0:F3}", _palette.Palette,
                        OnFluxPlotVerticalCursorChangedDelegate, null, OnFluxPlotHeatmapSelected, OnFluxPlotHeatmapRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.PM25Flux, "{0:F3}", _palette.Palette,
                        OnFluxPlotVerticalCursorChangedDelegate, null, OnFluxPlotHeatmapSelected, OnFluxPlotHeatmapRemoving)
                });

            // The first selection is made before the handler is attached, so it does not fire it.
            _dataTypeSelector.VisualDataTypes = new VisualDataType[]
                {
                    new VisualDataType((int)FluxAlgrithm.PM10Flux, true),
                    new VisualDataType((int)FluxAlgrithm.PM25Flux, true)
                };
            _dataTypeSelector.SelectedDataType = (int)FluxAlgrithm.PM10Flux;
            _dataTypeSelector.SelectedDataTypeChanged += new EventHandler<SelectedDataTypeChangedEventArgs>(fluxDTS_SelectedDataTypeChanged);
            // The change handler did not run for the first selection, so the selected algorithm
            // and the palette range are set here by hand to match PM10.
            SelectedAlgrithms = (FluxAlgrithm)_dataTypeSelector.SelectedDataType;
            _palette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm(FluxAlgrithm.PM10Flux);

            // A limit set before the template existed takes effect now.
            if (EnableRangeLimit)
                OnEnableRangeLimitationChanged();
        }
        #region Dependency Properties


        #region RangeMin
        /// <summary>
        /// RangeMin
        /// </summary>
        public static readonly DependencyProperty RangeMinProperty = DependencyProperty.Register("RangeMin", typeof(int), typeof(FluxBasicDataView), new PropertyMetadata(0));
        /// <summary>
        /// RangeMin
        /// </summary>
        public int RangeMin
        {
            // RangeMin is the lower height of the first band and defaults to 0. It is in the same
            // units as a profile's SpaceResolution, and LoadFluxSettings overwrites it with the
            // saved value.
            get
            {
                return (int)GetValue(RangeMinProperty);
            }
            set
            {
                SetValue(RangeMinProperty, value);
            }
        }
        #endregion

        #region RangeMax
        /// <summary>
        /// RangeMax
        /// </summary>
        public static readonly DependencyProperty RangeMaxProperty = DependencyProperty.Register("RangeMax", typeof(int), typeof(FluxBasicDataView), new PropertyMetadata(3000));
        /// <summary>
        /// RangeMax
        /// </summary>
        public int RangeMax
        {
            // RangeMax is the upper height of the last band and defaults to 3000; the last band
            // always ends exactly on it, whatever the remainder.
            get
            {
                return (int)GetValue(RangeMaxProperty);
            }
            set
            {
                SetValue(RangeMaxProperty, value);
            }
        }
        #endregion

        #region RangeLength
        /// <summary>
        /// RangeLength
        /// </summary>
        public static readonly DependencyProperty RangeLengthProperty = DependencyProperty.Register("RangeLength", typeof(int), typeof(FluxBasicDataView), new PropertyMetadata(10));
        /// <summary>
        /// RangeLength
        /// </summary>
        public int RangeLength
        {
            // RangeLength is the number of bands, not a height, and defaults to 10. It divides the
            // span in LoadFluxSettings, so it must be at least one.
            get
            {
                return (int)GetValue(RangeLengthProperty);
            }
            set
            {
                SetValue(RangeLengthProperty, value);
            }
        }
        #endregion

        #region Ranges
        /// <summary>
        /// Ranges
        /// </summary>
        public static readonly DependencyProperty RangesProperty = DependencyProperty.Register("Ranges", typeof(ObservableCollection<HeightRange>), typeof(FluxBasicDataView), new PropertyMetadata(default(ObservableCollection<HeightRange>)));
        /// <summary>
        /// Ranges
        /// </summary>
        public ObservableCollection<HeightRange> Ranges
        {
            // The collection is created in OnApplyTemplate; code that reads Ranges before the
            // template is applied finds it null.
            get
            {
                return (ObservableCollection<HeightRange>)GetValue(RangesProperty);
            }
            set
            {
                SetValue(RangesProperty, value);
            }
        }
        #endregion




        #endregion
        #region Private Methods
        /// <summary>
        /// Rebuilds the band time series on the UI thread. It removes the lines from the last run,
        /// then adds one new line per band in Ranges order, so _flxTemprolLines[i] always belongs
        /// to Ranges[i], which the export relies on.
        /// </summary>
        private void LoadFluxTemprolData()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                foreach (var l in _flxTemprolLines)
                {
                    _plotterDiffSpace.Children.Remove(l);
                }
                _flxTemprolLines.Clear();

                for (int i = 0; i < Ranges.Count; i++)
                {
                    var ds = GetLevelDatas(Ranges[i]);
                    var l = AddRange(Ranges[i]);
                    l.DataSource = ds;
                }

                // Fits the view once, after every band line has been added, so it covers all of
                // them.
                _plotterDiffSpace.FitToView();
            }));
        }
        /// <summary>
        /// Reads the band settings from a file in the project root, or writes a new file from the
        /// current property values when none exists. It then copies the values into the properties
        /// and rebuilds Ranges from them, all on the UI thread because Ranges is bound to the list
        /// box.
        /// </summary>
        private void LoadFluxSettings()
        {
            string flxSettingName = Path.Combine(Project.ProjectRoot, "FluxBasicDataView.Settings");

            FluxBasicDataViewSettings settings = null;
            Dispatcher.Invoke(new Action(() =>
            {
                // The bands are cleared before the file is read, so if reading throws, the list
                // stays empty.
                Ranges.Clear();
                if (File.Exists(flxSettingName))
                    settings = Serializer.FromXMLFile<FluxBasicDataViewSettings>(flxSettingName);
                else
                {
                    // Without a file, the current property values become the saved settings, so
                    // the first load writes the file.
                    settings = new FluxBasicDataViewSettings();
                    settings.RangeMin = RangeMin;
                    settings.RangeMax = RangeMax;
                    settings.RangeLength = RangeLength;

                    Serializer.ToXMLFile<FluxBasicDataViewSettings>(settings, flxSettingName);
                }
                RangeMin = settings.RangeMin;
                RangeMax = settings.RangeMax;
                RangeLength = settings.RangeLength;
                // Band width is an integer quotient, so any remainder goes to the last band. For
                // example Min 0, Max 3000, Length 7 gives h = 428, six bands of 428 and a last
                // band from 2568 to 3000. The compute button saves no RangeLength below one.
                int h = (RangeMax - RangeMin) / RangeLength;
                // i is declared outside the loop so it still indexes the last band afterwards.
                // With RangeLength 1 the loop never runs, i stays 0, and the only band spans
                // RangeMin to RangeMax.
                int i = 0;
                for (; i < RangeLength - 1; i++)
                {
                    Ranges.Add(new HeightRange()
                    {
                        Min = RangeMin + h * i,
                        Max = RangeMin + h * (i + 1)
                    });
                }
                Ranges.Add(new HeightRange()
                {
                    Min = RangeMin + h * i,
                    Max = RangeMax
                });
            }));
        }

        /// <summary>
        /// The cursor's point list is shown as the profile line, and the profile plot is refitted
        /// to it.
        /// </summary>
        private void OnFluxPlotVerticalCursorChangedDelegate(List<Point> datas)
        {
            _fluxProfileLine.DataSource = datas.AsDataSource();
            _plotterProfile.FitToView();
        }

        /// <summary>
        /// The profile axis caption and unit follow the algorithm of the selected heatmap.
        /// </summary>
        private void OnFluxPlotHeatmapSelected(int datatype)
        {
            _plotterFluxProfileHorizontalAxis.Text = PMFluxDataTypeNameConverter.GetAlgrithmStringName((FluxAlgrithm)datatype);
            _plotterFluxProfileHorizontalAxisUnit.Text = PMFluxDataTypeNameConverter.GetUnitByAlgrithm((FluxAlgrithm)datatype);
        }

        private void OnFluxPlotHeatmapRemoving(int datatype)
        {
        }

        /// <summary>
        /// Keeps the previous algorithm so that the change notification is raised only when the
        /// selection really differs. The palette range comes from the event's data type.
        /// </summary>
        private void fluxDTS_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e)
        {
            FluxAlgrithm oldAlgrithms = SelectedAlgrithms;
            SelectedAlgrithms = (FluxAlgrithm)_dataTypeSelector.SelectedDataType;

            if (_palette != null)
                _palette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm((FluxAlgrithm)e.DataType);

            if (oldAlgrithms != SelectedAlgrithms)
                NotifySelectedAlgrithmsChanged();
        }
        /// <summary>
        /// Creates an empty line for one band, labels its legend with the band text and gives it a
        /// random colour. The line is added both to the plot and to _flxTemprolLines, so the next
        /// rebuild can find and remove it.
        /// </summary>
        private LineGraphEx AddRange(HeightRange range)
        {
            LineGraphEx lineGraph = new LineGraphEx();
            PenDescription d = new PenDescription(range.ToString());

            Charts.NewLegend.SetDescription(lineGraph, d.Brief);
            lineGraph.Description = d;
            lineGraph.Stroke = ColorHelper.RandomBrush;
            _plotterDiffSpace.Children.Add(lineGraph);
            _flxTemprolLines.Add(lineGraph);
            return lineGraph;
        }
        /// <summary>
        /// Gives one point per stored profile, in stored order: x is the acquisition time and y is
        /// the mean of the band's bins. A height h maps to bin (int)(h / resolution) - 1, clamped
        /// to the array bounds. For example, resolution 30 and band 300–600 give bins 9 to 19
        /// inclusive, which is 11 bins.
        /// </summary>
        private IPointDataSource GetLevelDatas(HeightRange range)
        {
            List<Point> list = new List<Point>();

            for (int i = 0; i < _flxInoutDatas.Count; i++)
            {
                int start = (int)(range.Min / _flxInoutDatas[i].SpaceResolution) - 1;
                int end = (int)(range.Max / _flxInoutDatas[i].SpaceResolution) - 1;
                if (start < 0) start = 0;
                if (start > _flxInoutDatas[i].Value.Length - 1)
                    start = _flxInoutDatas[i].Value.Length - 1;
                if (end < 0) end = 0;
                if (end > _flxInoutDatas[i].Value.Length - 1)
                    end = _flxInoutDatas[i].Value.Length - 1;
                // v starts as NaN so that the first valid bin replaces it instead of adding to it;
                // a band with no valid bin gives a NaN point.
                float v = float.NaN;
                int count = 0;
                for (int j = start; j <= end; j++)
                {
                    if (!float.IsNaN(_flxInoutDatas[i].Value[j]))
                    {
                        count++;
                        if (float.IsNaN(v))
                            v = _flxInoutDatas[i].Value[j];
                        else
                            v += _flxInoutDatas[i].Value[j];
                    }
                }
                if (!float.IsNaN(v))
                {
                    // Divides by the valid bins only, so NaN bins are left out of the average.
                    v = v / count;
                }
                // The time is converted with the same ToPlotValue used for the heatmap's x axis,
                // so both plots share a time scale.
                list.Add(new Point(_flxInoutDatas[i].AcquiredTime.ToPlotValue(), v));
            }
            return list.AsDataSource();
        }

        #endregion


        #region Overrides

        private TextBlock _statuInfo;
        private TextBlock _plotterFluxProfileHorizontalAxis;
        private TextBlock _plotterFluxProfileHorizontalAxisUnit;
        private DataVisualBuilder _dvb;
        private DataTypeVisualSelector _dataTypeSelector;
        private Plotter2DEx _plotter;
        private PalettePanel _palette;
        private Plotter2DEx _plotterProfile;
        private Plotter2DEx _plotterDiffSpace;
        private Button _btnSetSideAngle;
        private Button _btnComputeRange;
        private Button _btnExport;
        private Button _btnSetParam;
        private ListBox _lbxRanges;
        private LineGraphEx _fluxProfileLine;

        /// <summary>
        /// Created once and reused. Enabling the limit adds it to _plotter, disabling removes it,
        /// and limit changes only replace its Range.
        /// </summary>
        private FixedVerticalRangeRestriction _plotRangeRestriction = new FixedVerticalRangeRestriction(0, 1);

        /// <summary>
        /// Holds one line per band, in the same order as Ranges.
        /// </summary>
        private List<LineGraphEx> _flxTemprolLines = new List<LineGraphEx>();

        /// <summary>
        /// Holds the profiles received since the last SuspendUpdate, in arrival order; the export
        /// and side-angle dialogs use the first and last entries.
        /// </summary>
        private List<FluxInoutData> _flxInoutDatas = new List<FluxInoutData>();

        /// <summary>
        /// Counts the profiles received since SuspendUpdate, for the status text.
        /// </summary>
        private int _loadCount = 0;

        /// <summary>
        /// Reset when computing begins and raised by each computing notice and by the end notice.
        /// </summary>
        private int _computeCount = 0;
        #region Ui Control Events



        /// <summary>
        /// Opens the dialog with the project's side angle and the first profile's location, or
        /// (0,0,0) when none is loaded. Only a changed angle is saved and leads to a reload.
        /// </summary>
        private void btnSetSideAngle_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null) return;

            SetSideDialog dlg = new SetSideDialog();
            Side = Project.FluxSideAngle;
            dlg.SideAngle = Side;
            dlg.Location = _flxInoutDatas.Count > 0 ? _flxInoutDatas[0].Location : new GeoLocation(0, 0, 0);

            if (dlg.ShowDialog() == true)
            {
                if (Side != dlg.SideAngle)
                {
                    Side = dlg.SideAngle;
                    Project.FluxSideAngle = Side;

                    Project.SaveFluxSideAngle();

                    // The project is reloaded on a separate thread, and LoadData is then run on
                    // the UI thread through the dispatcher.
                    Thread thread = new Thread(() =>
                    {
                        Project.LoadProject(true);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadData();
                        }));
                    });
                    thread.Start();
                }
            }

        }

        private void _btnSetParam_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null) return;

            {
                // If the project has a compute parameter file and no custom file is chosen yet,
                // that file is offered in the dialog.
                string CpfFilename = Path.Combine(Project.ProjectRoot, Project.ComputeParameterFileName);
                if (File.Exists(CpfFilename) && string.IsNullOrEmpty(CustomParamFile))
                    CustomParamFile = CpfFilename;

                SetComputeParamDlg dlg = new SetComputeParamDlg();
                dlg.EnableSyncParams = EnableSyncParams;
                dlg.UseDefaultParam = UseDefaultAlgrithmParams;
                dlg.DefaultParams = Project.DefaultAlgrithmParams;
                dlg.CPFFileName = CustomParamFile;
                if (dlg.ShowDialog() == true)
                {
                    UseDefaultAlgrithmParams = dlg.UseDefaultParam;
                    Project.UseDefaultAlgrithmParams = dlg.UseDefaultParam;

                    CustomParamFile = dlg.CPFFileName;

                    if (!dlg.UseDefaultParam)
                    {
                        // Custom parameters are read from the chosen file only when defaults are
                        // turned off. A missing or invalid file is reported, and nothing is saved
                        // or recomputed.
                        AlgrithmParams param;
                        try { param = Serializer.FromXMLFile<AlgrithmParams>(CustomParamFile); }
                        catch (Exception)
                        {
                            MessageBox.Show(string.Format("文件格式不正确，请检查\n{0}", CustomParamFile), "选取反演参数配置文件", MessageBoxButton.OK);
                            return;
                        }
                        Project.PMComputingParameter = param;
                    }
                    // Parameters are saved and the project reloaded whether default or custom
                    // parameters were chosen, as long as a chosen custom file could be read.
                    Project.SavePMTAlgrithmParams();

                    Thread thread = new Thread(() =>
                    {
                        Project.LoadProject(true);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadData();
                        }));
                    });
                    thread.Start();
                }
            }

        }
        /// <summary>
        /// Saves the current band properties and reads them straight back, then redraws the band
        /// lines from the profiles already stored. The project is not reloaded.
        /// </summary>
        private void _btnComputeRange_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null) return;
            // A band count below one would divide by zero when the bands are built, so it is
            // refused before it is saved.
            if (RangeLength < 1)
            {
                MessageBox.Show("高度分段数必须大于 0。");
                return;
            }

            string flxSettingName = Path.Combine(Project.ProjectRoot, "FluxBasicDataView.Settings");
            FluxBasicDataViewSettings Settings = new FluxBasicDataViewSettings();
            Settings.RangeMin = RangeMin;
            Settings.RangeMax = RangeMax;
            Settings.RangeLength = RangeLength;
            Serializer.ToXMLFile<FluxBasicDataViewSettings>(Settings, flxSettingName);
            LoadFluxSettings();
            LoadFluxTemprolData();
        }
        /// <summary>
        /// The export covers the time from the first to the last stored profile. Each band is
        /// paired with the data source of the line at the same index.
        /// </summary>
        private void _btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null || _flxInoutDatas.Count == 0)
                MessageBox.Show("请先加载数据... ");
            else
            {
                ExportTotalFluxWindow dlg = new ExportTotalFluxWindow() { WindowStartupLocation = WindowStartupLocation.CenterOwner };

                var firstItem = _flxInoutDatas.FirstOrDefault();
                if (firstItem != null)
                    dlg.StartDT = firstItem.AcquiredTime;
                var endItem = _flxInoutDatas.LastOrDefault();
                if (endItem != null)
                    dlg.EndDT = endItem.AcquiredTime;
                dlg.PMFluxType = _dataTypeSelector.SelectedDataType;
                dlg.Ranges = Ranges.ToList();
                dlg.DataSources = new List<IPointDataSource>();
                for (int i = 0; i < Ranges.Count; i++)
                {
                    dlg.DataSources.Add(_flxTemprolLines[i].DataSource);
                }
                dlg.ShowDialog();
            }
        }
        #endregion

        #region Coordinate Format
        /// <summary>
        /// Ticks below 1 get one decimal in metres, ticks below 1000 get whole metres, and larger
        /// ticks are shown in km with one decimal. For example, 0.5 gives "0.5m", 250 gives "250m"
        /// and 1500 gives "1.5km".
        /// </summary>
        private string GetTickLableString(LabelTickInfo<double> tick)
        {
            string l;
            if (tick.Tick < 1)
                l = string.Format("{0:F1}m", tick.Tick);
            else
            {
                if (tick.Tick < 1000)
                    l = string.Format("{0:F0}m", tick.Tick);
                else l = string.Format("{0:F1}km", tick.Tick / 1000);
            }
            return l;
        }
        #endregion

        /// <summary>
        /// 启用显示范围
        /// </summary>
        public override void OnEnableRangeLimitationChanged()
        {
            // A limit of zero or less falls back to the range 0–1. Enabling adds the shared
            // restriction, and disabling removes it only if it is present.
            if (EnableRangeLimit)
            {
                if (RangeLimitation <= 0)
                    _plotRangeRestriction.Range = new Charts.Range<double>(0, 1);
                else
                    _plotRangeRestriction.Range = new Charts.Range<double>(0, RangeLimitation);
                _plotter.Restrictions.Add(_plotRangeRestriction);
            }
            else
            {
                if (_plotter.Restrictions.Contains(_plotRangeRestriction))
                    _plotter.Restrictions.Remove(_plotRangeRestriction);
            }
        }
        /// <summary>
        /// 改变显示范围
        /// </summary>
        public override void OnRangeLimitationChanged()
        {
            // Only replaces the Range of the shared restriction object, whether or not it is
            // currently added to the plotter.
            if (RangeLimitation <= 0)
                _plotRangeRestriction.Range = new Charts.Range<double>(0, 1);
            else
                _plotRangeRestriction.Range = new Charts.Range<double>(0, RangeLimitation);
        }
        /// <summary>
        /// 使用系数文件
        /// </summary>
        public override void OnUseXiShuConfigChanged()
        {
        }
        /// <summary>
        /// 改变时间间隔
        /// </summary>
        public override void OnTimeGapChanged()
        {
        }
        /// <summary>
        /// 改变距离间隔
        /// </summary>
        public override void OnRangeGapChanged()
        {
        }

        /// <summary>
        /// 数据计算完成，响应计算模块提取的数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="data"></param>
        /// <param name="resolution"></param>
        protected override void NotifyCaculatedDataLoaded(FluxAlgrithm algrithm, DateTime dt, Binary data, float resolution, float longitude, float latitude, float altitude)
        {
            // The selected type is tested as a bit mask against the algorithm, so the builder
            // receives only data for the shown heatmap; every result is still stored below.
            if (_dvb != null && (_dataTypeSelector.SelectedDataType & (int)algrithm) != 0)
                _dvb.AddData(_dataTypeSelector.SelectedDataType, data, 90, 0, resolution, dt, GraphProjection.Circular);

            FluxInoutData PMIOData = new FluxInoutData()
            {
                AcquiredTime = dt,
                DataType = (int)algrithm,
                SpaceResolution = resolution,
                Value = data.ToFloatArray(),
                Location = new GeoLocation(longitude, latitude, altitude)
            };
            _flxInoutDatas.Add(PMIOData);

            _loadCount++;

            // The status text is set through the dispatcher so it is written on the UI thread.
            Dispatcher.Invoke(new Action(() =>
                {
                    _statuInfo.Text = string.Format("{0} >> 更新了 {1} 条数据", DateTime.Now, _loadCount);
                }));
        }
        /// <summary>
        /// 工程解算数据开始
        /// </summary>
        protected override void NotifyProjectComputeBegin()
        {
            _statuInfo.Text = string.Format("{0} >> 开始解算数据 ...", DateTime.Now);
            // The counter is reset here so that the computing count starts at zero for each run.
            _computeCount = 0;
            _statuInfo.Text = string.Format("{0} >> 解算中 ... 0", DateTime.Now);
        }
        /// <summary>
        /// 工程解算数据结束
        /// </summary>
        protected override void NotifyProjectComputeEnd()
        {
            // The end notice also raises the counter, although the final text does not show it.
            _computeCount++;
            _statuInfo.Text = string.Format("{0} >> 解算完成 ... ", DateTime.Now);
        }
        /// <summary>
        /// 工程正在解算数据中
        /// </summary>
        protected override void NotifyProjectRawDataComputing()
        {
            _computeCount++;
            _statuInfo.Text = string.Format("{0} >> 解算中 ... {1}", DateTime.Now, _computeCount);
        }


        /// <summary>
        /// 挂起更新数据
        /// </summary>
        public override void SuspendUpdate()
        {
            // Starts a reload. The stored profiles and the counter are cleared, the selector is
            // disabled so the type cannot change while graphs are built, and the builder is
            // emptied and opened for building. The bands are reloaded from settings so that
            // ResumeUpdate draws lines for the saved bands.
            _loadCount = 0;
            _flxInoutDatas.Clear();
            _plotter.BeginLongOperation();
            _dataTypeSelector.IsEnabled = false;

            _dvb.SuspendUpdate();
            _dvb.ClearData();
            _dvb.BegeinMakeGraph();
            LoadFluxSettings();
        }
        /// <summary>
        /// 恢复更新数据
        /// </summary>
        public override void ResumeUpdate()
        {
            // Only the selected data type's graph is built.
            _dvb.MakeGraph(_dataTypeSelector.SelectedDataType);
            _dvb.EndMakeGraph();
            _dvb.ResumeUpdate();

            if (Project != null)
            {
                DateTime start = Project.DataBeginTime;
                DateTime end = Project.DataEndTime;
                // The x range is set to the project's data begin to end, and the current y range
                // and height are kept.
                _plotter.Visible = new DataRect(start.ToPlotValue(), _plotter.Visible.YMin,
                    end.ToPlotValue() - start.ToPlotValue(), _plotter.Visible.Height);
                // Setting 0 first makes the end time a new value even if it was already selected.
                SelectedDateTime = 0;
                SelectedDateTime = end.ToPlotValue();
            }
            _plotter.PerformLoad();
            _plotter.EndLongOperation();
            _plotterProfile.FitToView();
            _dataTypeSelector.IsEnabled = true;

            // The band lines are rebuilt last, from all profiles gathered while updates were
            // suspended.
            LoadFluxTemprolData();
        }
        #endregion
    }
}
