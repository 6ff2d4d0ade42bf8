/*
 * Shows lidar results as two stacked time–height heatmap plotters, each with its own type
 * selector, colour palette and side profile plot that follows the vertical cursor. OnApplyTemplate
 * binds the template parts, builds one DataVisualBuilder per plotter and makes the first
 * selections. SuspendUpdate clears both builders and starts graph building. Incoming results pass
 * through NotifyCaculatedDataLoaded to every builder whose selection mask includes the result's
 * algorithm, and ResumeUpdate then builds the graphs and fits the time axis to the project. The
 * parameter button saves the compute settings, recomputes the project on a worker thread and
 * reloads the data on the UI thread.
 */
using System;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading;

using AVORS.DataVisualBuilder;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;

using LidarWare.Controls.WPF;
using LidarWare.Tools;

namespace FluxUI.Common
{
    /// <summary>
    /// DataView subclass; the base class supplies Project, the range-limit and selection
    /// properties, and the notification hooks overridden here.
    /// </summary>
    public class AerosolDataView : DataView
    {
        /// <summary>
        /// Status line. The compute and load notifications overwrite it, so it always shows only
        /// the latest event.
        /// </summary>
        private TextBlock _statuInfo;

        #region TopPlotter Variable

        /// <summary>
        /// Caption and unit of each profile plot's horizontal axis, rewritten whenever a heatmap of
        /// that plotter is selected.
        /// </summary>
        private TextBlock _topCurvePlotHorizontalAxis;
        private TextBlock _topCurvePlotHorizontalAxisUnit;
        private TextBlock _bottomCurvePlotHorizontalAxis;
        private TextBlock _bottomCurvePlotHorizontalAxisUnit;

        /// <summary>
        /// One builder per plotter, created in OnApplyTemplate. NotifyCaculatedDataLoaded checks
        /// them for null because results can arrive before the template is applied.
        /// </summary>
        private DataVisualBuilder _dvbTop;
        private DataVisualBuilder _dvbBottom;
        /// <summary>
        /// Each selector's SelectedDataType is treated as a bit mask of FluxAlgrithm values: it is
        /// tested with &amp; when routing data and ORed into SelectedAlgrithms.
        /// </summary>
        private DataTypeVisualSelector _topDTS;
        private DataTypeVisualSelector _bottomDTS;
        private Plotter2DEx _topPlotter;
        private Plotter2DEx _bottomPlotter;
        /// <summary>
        /// Profile plots showing the single height column under each heatmap's vertical cursor.
        /// </summary>
        private Plotter2DEx _topProfile;
        private Plotter2DEx _bottomProfile;
        private PalettePanel _topPalette;
        private PalettePanel _bottomPalette;
        private LineGraphEx _topProfileLine;
        private LineGraphEx _bottomProfileLine;
        private Button _btnSetParam;

        /// <summary>
        /// A single restriction instance is shared by both plotters, so changing its Range moves
        /// both at once, and removing it by reference detaches it from each.
        /// </summary>
        private FixedVerticalRangeRestriction _plotRangeRestriction = new FixedVerticalRangeRestriction(0, 1);

        #endregion

        /// <summary>
        /// Number of results received since the last SuspendUpdate, shown in the status line.
        /// </summary>
        private int _loadCount = 0;
        /// <summary>
        /// Progress counter of compute events, reset when a computation begins.
        /// </summary>
        private int _computeCount = 0;

        /// <summary>
        /// Overrides the default style key so that WPF looks up the template defined for this type,
        /// which must contain every PART_ element found in OnApplyTemplate.
        /// </summary>
        static AerosolDataView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AerosolDataView), new FrameworkPropertyMetadata(typeof(AerosolDataView)));
        }

        /// <summary>
        /// Each part is fetched with `as`, so a missing or wrongly typed part becomes null. Most
        /// parts are used below without a check, so the template must supply all of them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _statuInfo = Template.FindName("PART_StatuInfo", this) as TextBlock;
            _topCurvePlotHorizontalAxis = Template.FindName("PART_TopCurvePlotHorizontalAxis", this) as TextBlock;
            _topCurvePlotHorizontalAxisUnit = Template.FindName("PART_TopCurvePlotHorizontalAxisUnit", this) as TextBlock;
            _bottomCurvePlotHorizontalAxis = Template.FindName("PART_BottomCurvePlotHorizontalAxis", this) as TextBlock;
            _bottomCurvePlotHorizontalAxisUnit = Template.FindName("PART_BottomCurvePlotHorizontalAxisUnit", this) as TextBlock;
            _topDTS = Template.FindName("PART_TopDTS", this) as DataTypeVisualSelector;
            _bottomDTS = Template.FindName("PART_BottomDTS", this) as DataTypeVisualSelector;
            _topPlotter = Template.FindName("PART_TopPlotter", this) as Plotter2DEx;
            _bottomPlotter = Template.FindName("PART_BottomPlotter", this) as Plotter2DEx;
            _topProfile = Template.FindName("PART_TopProfile", this) as Plotter2DEx;
            _bottomProfile = Template.FindName("PART_BottomProfile", this) as Plotter2DEx;
            _topPalette = Template.FindName("PART_TopPalette", this) as PalettePanel;
            _bottomPalette = Template.FindName("PART_BottomPalette", this) as PalettePanel;
            _topProfileLine = Template.FindName("PART_TopProfileLine", this) as LineGraphEx;
            _bottomProfileLine = Template.FindName("PART_BottomProfileLine", this) as LineGraphEx;
            _btnSetParam = Template.FindName("PART_BtnSetParam", this) as Button;
            _btnSetParam.Click += new RoutedEventHandler(_btnSetParam_Click);

            // Every plot has height on its vertical axis.
            _topPlotter.HeightLabelProvider = GetTickLableString;
            // Both heatmaps and both profiles format their height ticks the same way through
            // GetTickLableString.
            _bottomPlotter.HeightLabelProvider = GetTickLableString;
            _topProfile.HeightLabelProvider = GetTickLableString;
            _bottomProfile.HeightLabelProvider = GetTickLableString;

            // No horizontal-cursor callback is passed. The selected callbacks rename the profile
            // axis, and the vertical-cursor callback feeds the profile line.
            _dvbTop = BuildDataVisual(_topPlotter, _topPalette, OnTopPlotterVerticalCursorChangedDelegate, null, OnTopPlotterHeatmapSelected, OnTopPlotterHeatmapRemoving);
            _dvbBottom = BuildDataVisual(_bottomPlotter, _bottomPalette, OnBottomPlotterVerticalCursorChangedDelegate, null, OnBottomPlotterHeatmapSelected, OnBottomPlotterHeatmapRemoving);

            // The first selection is made before the handlers are attached, so it does not fire
            // them; the selected algorithms and palettes are set from it here.
            _topDTS.VisualDataTypes = GetPMTVisualDataTypes();
            _topDTS.SelectedDataType = (int)FluxAlgrithm.SR532;
            _bottomDTS.VisualDataTypes = GetPMTVisualDataTypes();
            _bottomDTS.SelectedDataType = (int)FluxAlgrithm.Depolar532;
            _topDTS.SelectedDataTypeChanged += new EventHandler<SelectedDataTypeChangedEventArgs>(topDTS_SelectedDataTypeChanged);
            _bottomDTS.SelectedDataTypeChanged += new EventHandler<SelectedDataTypeChangedEventArgs>(bottomDTS_SelectedDataTypeChanged);
            // With the defaults this is SR532 | Depolar532, the union of what the two plotters
            // display.
            SelectedAlgrithms = (FluxAlgrithm)(_topDTS.SelectedDataType | _bottomDTS.SelectedDataType);
            _topPalette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm(FluxAlgrithm.SR532);
            _bottomPalette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm(FluxAlgrithm.Depolar532);

            // A limit set before the template existed takes effect now.
            if (EnableRangeLimit)
                OnEnableRangeLimitationChanged();
        }


        /// <summary>
        /// Lets the user choose compute parameters, then saves them and recomputes. Nothing changes
        /// if there is no project or the dialog is cancelled.
        /// </summary>
        private void _btnSetParam_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null) return;

            // The project's own parameter file is offered in the dialog only when it exists on
            // disk and no custom file has been chosen yet.
            string cpfName = Path.Combine(Project.ProjectRoot, Project.ComputeParameterFileName);
            if (File.Exists(cpfName) && String.IsNullOrEmpty(CustomParamFile))
                CustomParamFile = cpfName;

            SetComputeParamDlg dlg = new SetComputeParamDlg();
            dlg.EnableSyncParams = EnableSyncParams;
            dlg.UseDefaultParam = UseDefaultAlgrithmParams;
            dlg.DefaultParams = Project.DefaultAlgrithmParams;
            dlg.CPFFileName = CustomParamFile;
            dlg.ParticulateMatterMethod = Project.ParticulateMatterMethod;
            dlg.ExtinctionCoefficientMethod = Project.ExtinctionCoefficientMethod;

            // ShowDialog returns bool?, so only an explicit true applies the settings. A false or
            // null result leaves everything unchanged.
            if (dlg.ShowDialog() == true)
            {
                UseDefaultAlgrithmParams = dlg.UseDefaultParam;
                Project.UseDefaultAlgrithmParams = dlg.UseDefaultParam;
                Project.ParticulateMatterMethod = dlg.ParticulateMatterMethod;
                Project.ExtinctionCoefficientMethod = dlg.ExtinctionCoefficientMethod;
                CustomParamFile = dlg.CPFFileName;
                // The chosen extinction method is also saved as the default only when the dialog
                // asks for that.
                if (dlg.SetDefaultExtMethod)
                    SaveDefaultExtMethod(dlg.ExtinctionCoefficientMethod);
                
                // A custom parameter file is read only when defaults are off; if the file is
                // missing or malformed, the user is told and nothing is saved or recomputed.
                if (!dlg.UseDefaultParam)
                {
                    AlgrithmParams ap;
                    // Any exception from reading or parsing the XML is handled in the same way.
                    // PMComputingParameter is replaced only after a successful read.
                    try { ap = LidarWare.Tools.Serializer.FromXMLFile<AlgrithmParams>(CustomParamFile); }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format("文件格式不正确，请检查\n{0}", CustomParamFile), "选取反演参数配置文件", MessageBoxButton.OK);
                        return;
                    }
                    Project.PMComputingParameter = ap;
                }

                // The parameters are saved before the recomputation starts, even when defaults are
                // in use.
                Project.SavePMTAlgrithmParams();

                // LoadProject(true) runs on a new thread so the window stays responsive. LoadData
                // is sent through Dispatcher.Invoke so it runs on the control's UI thread, and the
                // worker waits for it to finish.
                Thread t = new Thread(() =>
                    {
                        // 解算
                        Project.LoadProject(true);

                        // 刷新出图
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.LoadData();
                        }));
                    });

                t.Start();
            }
        }

        #region helper functions

        /// <summary>
        /// Formats a height in metres: 0.5 gives "0.5m", 250 gives "250m" and 1500 gives "1.5km". A
        /// negative tick falls into the first branch, so -200 gives "-200.0m".
        /// </summary>
        private string GetTickLableString(LabelTickInfo<double> tick)
        {
            string text;
            if (tick.Tick < 1)
                text = String.Format("{0:F1}m", tick.Tick);
            else
            {
                if (tick.Tick < 1000)
                    text = String.Format("{0:F0}m", tick.Tick);
                else
                    text = String.Format("{0:F1}km", tick.Tick / 1000);
            }

            return text;
        }

        #endregion

        /// <summary>
        /// Rebuilds the union mask from both selectors and sets the top palette range for the newly
        /// selected type. Listeners are notified only when the union actually differs from the one
        /// before.
        /// </summary>
        private void topDTS_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e)
        {
            var oldalg = this.SelectedAlgrithms;
            SelectedAlgrithms = (FluxAlgrithm)(_topDTS.SelectedDataType | _bottomDTS.SelectedDataType);

            if (_topPalette != null)
                _topPalette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm((FluxAlgrithm)e.DataType);

            if (oldalg != this.SelectedAlgrithms)
                this.NotifySelectedAlgrithmsChanged();
        }

        /// <summary>
        /// Mirror of the top handler. It changes only the bottom palette's range, but it notifies
        /// about the same shared union mask.
        /// </summary>
        private void bottomDTS_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e)
        {
            var oldalg = this.SelectedAlgrithms;
            SelectedAlgrithms = (FluxAlgrithm)(_topDTS.SelectedDataType | _bottomDTS.SelectedDataType);

            if (_bottomPalette != null)
                _bottomPalette.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm((FluxAlgrithm)e.DataType);

            if (oldalg != this.SelectedAlgrithms)
                this.NotifySelectedAlgrithmsChanged();
        }

        /// <summary>
        /// Receives the points of the column under the top heatmap's vertical cursor. These become
        /// the profile line, and FitToView rescales the profile to them.
        /// </summary>
        private void OnTopPlotterVerticalCursorChangedDelegate(List<Point> datas)
        {
            _topProfileLine.DataSource = datas.AsDataSource();
            _topProfile.FitToView();
        }

        /// <summary>
        /// Sets the profile axis caption and unit from the algorithm of the heatmap that was
        /// selected.
        /// </summary>
        private void OnTopPlotterHeatmapSelected(int datatype)
        {
            this._topCurvePlotHorizontalAxis.Text = PMFluxDataTypeNameConverter.GetAlgrithmStringName((FluxAlgrithm)datatype);
            this._topCurvePlotHorizontalAxisUnit.Text = PMFluxDataTypeNameConverter.GetUnitByAlgrithm((FluxAlgrithm)datatype);
        }

        /// <summary>
        /// Passed to the builder because a removal callback is required. It does nothing here.
        /// </summary>
        private void OnTopPlotterHeatmapRemoving(int datatype)
        {
        }
        
        private void OnBottomPlotterVerticalCursorChangedDelegate(List<Point> datas)
        {
            _bottomProfileLine.DataSource = datas.AsDataSource();
            _bottomProfile.FitToView();
        }

        private void OnBottomPlotterHeatmapSelected(int datatype)
        {
            this._bottomCurvePlotHorizontalAxis.Text = PMFluxDataTypeNameConverter.GetAlgrithmStringName((FluxAlgrithm)datatype);
            this._bottomCurvePlotHorizontalAxisUnit.Text = PMFluxDataTypeNameConverter.GetUnitByAlgrithm((FluxAlgrithm)datatype);
        }
        
        private void OnBottomPlotterHeatmapRemoving(int datatype)
        {
        }

        /// <summary>
        /// Enabling limits both plotters to 0..RangeLimitation, falling back to 0..1 when the limit
        /// is zero or negative; for example, 3000 gives 0..3000. Disabling removes the restriction
        /// only where it is present.
        /// </summary>
        public override void OnEnableRangeLimitationChanged()
        {
            if (EnableRangeLimit)
            {
                if (RangeLimitation <= 0)
                    _plotRangeRestriction.Range = new Range<double>(0, 1);
                else
                    _plotRangeRestriction.Range = new Range<double>(0, RangeLimitation);

                this._topPlotter.Restrictions.Add(_plotRangeRestriction);
                this._bottomPlotter.Restrictions.Add(_plotRangeRestriction);
            }
            else
            {
                if (_topPlotter.Restrictions.Contains(_plotRangeRestriction))
                    _topPlotter.Restrictions.Remove(_plotRangeRestriction);
                if (_bottomPlotter.Restrictions.Contains(_plotRangeRestriction))
                    _bottomPlotter.Restrictions.Remove(_plotRangeRestriction);
            }
        }

        /// <summary>
        /// Updates the shared restriction in place with the same fallback rule. It does not add the
        /// restriction, so the new range matters only while the limit is enabled.
        /// </summary>
        public override void OnRangeLimitationChanged()
        {
            if (RangeLimitation <= 0)
                _plotRangeRestriction.Range = new Range<double>(0, 1);
            else
                _plotRangeRestriction.Range = new Range<double>(0, RangeLimitation);
        }

        /// <summary>
        /// These settings have no effect on this view.
        /// </summary>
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
        /// Routes one result by bit test. If both selectors include the algorithm, both builders
        /// receive the same data. The count is updated on the calling thread, while the status text
        /// is sent through Dispatcher.Invoke.
        /// </summary>
        protected override void NotifyCaculatedDataLoaded(FluxAlgrithm algrithm, DateTime dt, Binary data, float resolution, float longitude, float latitude, float altitude)
        {
            if (_dvbTop != null && ((_topDTS.SelectedDataType & (int)algrithm) != 0))
                _dvbTop.AddData((int)algrithm, data, 90.0, 0.0, resolution, dt, GraphProjection.ByTime);

            if (_dvbBottom != null && ((_bottomDTS.SelectedDataType & (int)algrithm) != 0))
                _dvbBottom.AddData((int)algrithm, data, 90.0, 0.0, resolution, dt, GraphProjection.ByTime);

            _loadCount++;
            this.Dispatcher.Invoke(new Action(() => { _statuInfo.Text = String.Format("{0} >> 更新了 {1} 条数据", DateTime.Now, _loadCount); }));
        }

        /// <summary>
        /// Resets the progress counter. The status line ends on the "computing ... 0" text,
        /// replacing the start message set just before it.
        /// </summary>
        protected override void NotifyProjectComputeBegin()
        {
            _statuInfo.Text = String.Format("{0} >> 开始解算数据 ...", DateTime.Now);
            _computeCount = 0;
            _statuInfo.Text = String.Format("{0} >> 解算中 ... 0", DateTime.Now);
        }

        /// <summary>
        /// The end event also increments the counter, but the completion text does not show it.
        /// </summary>
        protected override void NotifyProjectComputeEnd()
        {
            _computeCount++;
            _statuInfo.Text = String.Format("{0} >> 解算完成 ... ", DateTime.Now);
        }

        /// <summary>
        /// Each raw-data computing event increments the counter and shows it. Like the other
        /// compute notifications, it sets the text directly, so it must be called on the UI thread.
        /// </summary>
        protected override void NotifyProjectRawDataComputing()
        {
            _computeCount++;
            _statuInfo.Text = String.Format("{0} >> 解算中 ... {1}", DateTime.Now, _computeCount);
        }

        /// <summary>
        /// Must be paired with ResumeUpdate. It disables both selectors so the masks cannot change
        /// while data is collected, clears old data from both builders and opens their
        /// graph-building phase.
        /// </summary>
        public override void SuspendUpdate()
        {
            _loadCount = 0;
            _topPlotter.BeginLongOperation();
            _bottomPlotter.BeginLongOperation();

            _topDTS.IsEnabled = false;
            _bottomDTS.IsEnabled = false;

            _dvbTop.SuspendUpdate();
            _dvbTop.ClearData();
            _dvbTop.BegeinMakeGraph();

            _dvbBottom.SuspendUpdate();
            _dvbBottom.ClearData();
            _dvbBottom.BegeinMakeGraph();
        }

        /// <summary>
        /// Builds each plotter's graph for its current selection mask, then closes graph building
        /// and resumes updates, which reverses SuspendUpdate.
        /// </summary>
        public override void ResumeUpdate()
        {
            _dvbTop.MakeGraph(this._topDTS.SelectedDataType);
            _dvbTop.EndMakeGraph();
            _dvbTop.ResumeUpdate();

            _dvbBottom.MakeGraph(this._bottomDTS.SelectedDataType);
            _dvbBottom.EndMakeGraph();
            _dvbBottom.ResumeUpdate();

            if (Project != null)
            {
                DateTime from = Project.DataBeginTime;
                DateTime to = Project.DataEndTime;

                // DataRect takes x, y, width and height. The x range is set to the project's
                // begin..end time, and the current vertical position and height are kept.
                _topPlotter.Visible = new DataRect(from.ToPlotValue(), _topPlotter.Visible.YMin, to.ToPlotValue() - from.ToPlotValue(), _topPlotter.Visible.Height);
                _bottomPlotter.Visible = new DataRect(from.ToPlotValue(), _bottomPlotter.Visible.YMin, to.ToPlotValue() - from.ToPlotValue(), _bottomPlotter.Visible.Height);

                // Setting 0 first means the next assignment of the end time differs from the
                // previous value, unless the end time plots as 0.
                this.SelectedDateTime = 0;
                this.SelectedDateTime = to.ToPlotValue();
            }

            _topPlotter.PerformLoad();
            _topPlotter.EndLongOperation();
            _topProfile.FitToView();

            _bottomPlotter.EndLongOperation();

            // The selectors are enabled again only after the graphs are built.
            _topDTS.IsEnabled = true;
            _bottomDTS.IsEnabled = true;
        }

        /// <summary>
        /// Returns the types offered in a selector. Diagnostic mode adds Beta532_Sum, Beta1064_Sum,
        /// W1064, V532 and A532 to the standard list. The method is called once per selector, so
        /// each selector gets its own array.
        /// </summary>
        private VisualDataType[] GetPMTVisualDataTypes()
        {
            VisualDataType[] vdts = null;

            if (Dignostic)
            {
                vdts = new VisualDataType[]
                    {
                        new VisualDataType((int)FluxAlgrithm.Beta532_Sum, true),
                        new VisualDataType((int)FluxAlgrithm.Beta1064_Sum, true),

                        new VisualDataType((int)FluxAlgrithm.SR532, true),
                        new VisualDataType((int)FluxAlgrithm.Depolar532, true),

                        new VisualDataType((int)FluxAlgrithm.Ext1064, true),
                        new VisualDataType((int)FluxAlgrithm.Ext532, true),

                        new VisualDataType((int)FluxAlgrithm.Beta532_Mol, true),
                        new VisualDataType((int)FluxAlgrithm.Beta532_Part, true),

                        
                        new VisualDataType((int)FluxAlgrithm.Ext532_Part, true),
                        new VisualDataType((int)FluxAlgrithm.Lr532, true),

                        new VisualDataType((int)FluxAlgrithm.ParticlConc, true),

                        new VisualDataType((int)FluxAlgrithm.W1064, true),
                        new VisualDataType((int)FluxAlgrithm.V532, true),
                        new VisualDataType((int)FluxAlgrithm.A532, true),
                        new VisualDataType((int)FluxAlgrithm.Ext355_Part, true),
                        new VisualDataType((int)FluxAlgrithm.PBL, false),
                        new VisualDataType((int)FluxAlgrithm.Cloud, false),
                    };
            }
            else
            {
                vdts = new VisualDataType[]
                    {
                        new VisualDataType((int)FluxAlgrithm.SR532, true),
                        new VisualDataType((int)FluxAlgrithm.Depolar532, true),

                        new VisualDataType((int)FluxAlgrithm.Ext1064, true),
                        new VisualDataType((int)FluxAlgrithm.Ext532, true),

                        new VisualDataType((int)FluxAlgrithm.Beta532_Mol, true),
                        new VisualDataType((int)FluxAlgrithm.Beta532_Part, true),

                        new VisualDataType((int)FluxAlgrithm.Ext532_Part, true),
                        new VisualDataType((int)FluxAlgrithm.Lr532, true),

                        new VisualDataType((int)FluxAlgrithm.ParticlConc, true),
                        new VisualDataType((int)FluxAlgrithm.Ext355_Part, true),
                        new VisualDataType((int)FluxAlgrithm.PBL, false),
                        new VisualDataType((int)FluxAlgrithm.Cloud, false)
                    };
            }

            return vdts;
        }

        /// <summary>
        /// Creates a builder that holds one visual per algorithm. Every heatmap shares this
        /// plotter's palette and the same four callbacks, and uses its own format string for
        /// displayed values. Cloud and PBL are drawn as white labelled marker lists, with values
        /// shown as whole metres.
        /// </summary>
        private DataVisualBuilder BuildDataVisual( Plotter2DEx plot, PalettePanel palette, 
            HeatmapDataVisual.OnCursorChangedDelegate onVerticalCursorChanged, 
            HeatmapDataVisual.OnCursorChangedDelegate onHorizonCursorChanged, 
            HeatmapDataVisual.OnHeatmapDataInitializedDelegate onHeatmapDataInitialized,
            HeatmapDataVisual.OnHeatmapDataRemovingDelegate onHeatmapDataRemoving)
        {
            DataVisualBuilder dvb = new DataVisualBuilder(plot, new DataVisual[]
                {
                    new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Sum, "{0:F0}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.Beta1064_Sum, "{0:F0}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.SR532, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.Depolar532, "{0:F4}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.W1064, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.V532, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Lr532, "{0:F1}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.ParticlConc, "{0:F1}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Mol, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Part, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Lr355, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.Ext1064, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Ext532_Part, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Ext354, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Ext355_Part, "{0:F3}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new HeatmapDataVisual((int)FluxAlgrithm.Ext532, "{0:F2}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),
                    new HeatmapDataVisual((int)FluxAlgrithm.A532, "{0:F2}", palette.Palette,
                        onVerticalCursorChanged, onHorizonCursorChanged, onHeatmapDataInitialized, onHeatmapDataRemoving),

                    new MultiPointListMarkerDataVisual((int)FluxAlgrithm.Cloud, "{0:F0} 米", 
                        new System.Windows.Media.Color[]{Colors.White, Colors.White, Colors.White, Colors.White},
                        new string[]{"云层", "云层", "云层", "云层"}),
                    new MultiPointListMarkerDataVisual((int)FluxAlgrithm.PBL, "{0:F0} 米", 
                        new System.Windows.Media.Color[]{Colors.White, Colors.White},
                        new string[]{"PBL", "PBL"})
                });

            return dvb;
        }
    }
}
