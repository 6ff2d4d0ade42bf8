/*
 * Shows computed lidar results as two heatmap plotters, one for PM types and one for flux types.
 * Each plotter has a profile plot of the vertical slice under its cursor, and there are wind
 * charts alongside. OnApplyTemplate looks up the template parts, wires the handlers, builds one
 * DataVisualBuilder per plotter and picks the first data types. A load runs SuspendUpdate, which
 * clears all kept data, then NotifyCaculatedDataLoaded for each computed record, which routes it
 * to the PM builder, the flux builder and the wind lists by bit tests, and then ResumeUpdate,
 * which makes the graphs and sets the visible time span. The two settings buttons save project
 * values and reload the project on a worker thread, then call LoadData on the UI thread.
 */
namespace FluxUI.Common {
    using System;
    using System.Data.Linq;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Data.Linq.Mapping;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Threading;
    using System.Collections.ObjectModel;
    using LidarWare.Tools;
    using Flux.Data;
    using LidarWare.Controls.WPF;
    using AVORS.DataVisualBuilder;
    using Flux.DAU.Data;
    using Microsoft.Research.DynamicDataDisplay;
    using Microsoft.Research.DynamicDataDisplay.DataSources;
    using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
    using Microsoft.Research.DynamicDataDisplay.Charts;
    using Microsoft.Research.DynamicDataDisplay.Charts.Markers;
    using System.Windows.Documents;

    public class GeneralDataView : DataView {
        #region Import Template Part

        /// <summary>
        /// Status line written by the load and compute notifications, showing a timestamp and a
        /// running count.
        /// </summary>
        TextBlock _statuInfo;

        TextBlock _plotterPMProfileHorizontalAxis;
        TextBlock _plotterPMProfileHorizontalAxisUnit;
        TextBlock _plotterFluxProfileHorizontalAxis;
        TextBlock _plotterFluxProfileHorizontalAxisUnit;

        DataTypeVisualSelector _pmtDataTypeSelector;
        DataTypeVisualSelector _fluxDataTypeSelector;

        DataVisualBuilder _dvbPMT;
        DataVisualBuilder _dvbFLX;

        Plotter2DEx _plotterPM;
        Plotter2DEx _plotterFLX;

        //将绘制出的数据表垂直切片的数据绘制出来
        Plotter2DEx _plotterPMProfile;
        Plotter2DEx _plotterFLXProfile;

        PalettePanel _palettePM;
        PalettePanel _paletteFlux;

        //垂直切片
        LineGraphEx _flxProfileLine;
        LineGraphEx _windSpeedLine;
        LineGraphEx _pmProfileLine;

        //风向风速图表
        DevMarkerChart _windChart;
        DevMarkerChart _windChart1;
        DevMarkerChart _windChart2;

        Button _btnSetSideAngle;

        Button _btnSetParam;

        #endregion

        /// <summary>
        /// Flux records kept from the current load; the first one's Location seeds the side-angle
        /// dialog.
        /// </summary>
        List<FluxInoutData> _flxInoutDatas = new List<FluxInoutData>();

        /// <summary>
        /// PM records kept from the current load, each holding the raw Binary data; cleared by
        /// SuspendUpdate.
        /// </summary>
        List<AerosolData> _pmRawDatas = new List<AerosolData>();

        /// <summary>
        /// One WindProfileData per kept wind time, in the order loaded. FindWindDataByDatetime
        /// treats the first and last entries as the time bounds, so the list must stay in ascending
        /// time order.
        /// </summary>
        List<WindProfileData> _windRawDatas = new List<WindProfileData>();

        /// <summary>
        /// Flat list of every kept wind bin, each tagged with its time, used as the ItemsSource of
        /// both overlay wind charts. Its last entry is also the reference for the time and range
        /// thinning in NotifyCaculatedDataLoaded.
        /// </summary>
        ObservableCollection<WindSimpleDataTm> _windGraphDataSource = new ObservableCollection<WindSimpleDataTm>();

        /// <summary>
        /// A single restriction instance shared by both heatmap plotters, so changing its Range in
        /// place updates both at once.
        /// </summary>
        FixedVerticalRangeRestriction _plotRangeRestriction = new FixedVerticalRangeRestriction(0, 1);

        /// <summary>
        /// Points the default style key at this type so the theme template supplies the PART_
        /// elements that OnApplyTemplate looks up.
        /// </summary>
        static GeneralDataView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GeneralDataView), new FrameworkPropertyMetadata(typeof(GeneralDataView)));
        }

        /// <summary>
        /// Every PART_ name must exist in the template with the right type, because the lines after
        /// the lookups use the fields without null checks.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            _statuInfo = Template.FindName("PART_StatuInfo", this) as TextBlock;
            _plotterPMProfileHorizontalAxis = Template.FindName("PART_PlotterPMProfileHorizontalAxis", this) as TextBlock;
            _plotterPMProfileHorizontalAxisUnit = Template.FindName("PART_PlotterPMProfileHorizontalAxisUnit", this) as TextBlock;
            _plotterFluxProfileHorizontalAxis = Template.FindName("PART_PlotterFluxProfileHorizontalAxis", this) as TextBlock;
            _plotterFluxProfileHorizontalAxisUnit = Template.FindName("PART_PlotterFluxProfileHorizontalAxisUnit", this) as TextBlock;
            _pmtDataTypeSelector = Template.FindName("PART_PmtDataTypeSelector", this) as DataTypeVisualSelector;
            _fluxDataTypeSelector = Template.FindName("PART_FluxDataTypeSelector", this) as DataTypeVisualSelector;
            _plotterPM = Template.FindName("PART_PlotterPM", this) as Plotter2DEx;
            _plotterFLX = Template.FindName("PART_PlotterFLX", this) as Plotter2DEx;
            _plotterPMProfile = Template.FindName("PART_PlotterPMProfile", this) as Plotter2DEx;
            _plotterFLXProfile = Template.FindName("PART_PlotterFLXProfile", this) as Plotter2DEx;
            _palettePM = Template.FindName("PART_PalettePM", this) as PalettePanel;
            _paletteFlux = Template.FindName("PART_PaletteFlux", this) as PalettePanel;
            _flxProfileLine = Template.FindName("PART_FlxProfileLine", this) as LineGraphEx;
            _windSpeedLine = Template.FindName("PART_WindSpeedLine", this) as LineGraphEx;
            _pmProfileLine = Template.FindName("PART_PmProfileLine", this) as LineGraphEx;
            _windChart = Template.FindName("PART_WindChart", this) as DevMarkerChart;
            _windChart1 = Template.FindName("PART_WindChart1", this) as DevMarkerChart;
            _windChart2 = Template.FindName("PART_WindChart2", this) as DevMarkerChart;
            _btnSetSideAngle = Template.FindName("PART_BtnSetSideAngle", this) as Button;
            _btnSetParam = Template.FindName("PART_BtnSetParam", this) as Button;

            // Moving a heatmap's vertical cursor picks the nearest wind profile in time. The PM
            // plotter shows it in _windChart and the flux plotter shows it in _windSpeedLine.
            _btnSetSideAngle.Click += btnSetSideAngle_Click;
            _btnSetParam.Click += _btnSetParam_Click;
            _plotterPM.VerticalCursorValueChanged += _plotterPM_VerticalCursor_ValueChanged;
            _plotterFLX.VerticalCursorValueChanged += _plotterFLX_VerticalCursor_ValueChanged;

            // The wind charts over the heatmaps show every kept wind bin.
            _windChart1.ItemsSource = _windGraphDataSource;
            _windChart2.ItemsSource = _windGraphDataSource;

            // All four plotters share one height-label format, so metres and kilometres read the
            // same everywhere.
            _plotterPM.HeightLabelProvider = GetTickLableString;
            _plotterFLX.HeightLabelProvider = GetTickLableString;
            _plotterPMProfile.HeightLabelProvider = GetTickLableString;
            _plotterFLXProfile.HeightLabelProvider = GetTickLableString;

            // Each builder gets its own palette and vertical-cursor callback, so slices feed the
            // matching profile plot; no horizontal-cursor callback is passed.
            _dvbPMT = BuildDataVisual(_plotterPM, _palettePM, OnPMPlotVerticalCursorChangedDelegate, null, OnPMPlotHeatmapSelected, OnPMPlotHeatmapRemoving);
            _dvbFLX = BuildDataVisual(_plotterFLX, _paletteFlux, OnFlxPlotVerticalCursorChangedDelegate, null, OnFluxPlotHeatmapSelected, OnFLXPlotHeatmapRemoving);

            // The first selection is made before the handlers are attached, so it does not fire
            // them. WindSpeed is always loaded, as the selector handlers do.
            _pmtDataTypeSelector.VisualDataTypes = GetVisualDataTypes();
            _pmtDataTypeSelector.SelectedDataType = (int)FluxAlgrithm.SR532;
            _fluxDataTypeSelector.VisualDataTypes = GetVisualDataTypes();
            _fluxDataTypeSelector.SelectedDataType = (int)FluxAlgrithm.Depolar532;
            _pmtDataTypeSelector.SelectedDataTypeChanged += _pmtDataTypeSelector_SelectedDataTypeChanged;
            _fluxDataTypeSelector.SelectedDataTypeChanged += _fluxDataTypeSelector_SelectedDataTypeChanged;
            SelectedAlgrithms = (FluxAlgrithm)(_pmtDataTypeSelector.SelectedDataType | _fluxDataTypeSelector.SelectedDataType | (int)FluxAlgrithm.WindSpeed);
            // No selector handler ran for the first selection, so the palette ranges are set here
            // to match SR532 and Depolar532.
            _palettePM.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm(FluxAlgrithm.SR532);
            _paletteFlux.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm(FluxAlgrithm.Depolar532);

            // A limit set before the template existed takes effect now.
            if (EnableRangeLimit) { OnEnableRangeLimitationChanged(); }
        }

        /// <summary>
        /// Shows the wind profile nearest the cursor time, or clears the chart when there is no
        /// wind data or the cursor is outside the wind time span.
        /// </summary>
        void _plotterPM_VerticalCursor_ValueChanged(object sender, LidarWare.Controls.WPF.CursorValueChangedEventArgs e) {
            WindProfileData data = FindWindDataByDatetime(e.Value);
            if (data != null) {
                _windChart.ItemsSource = data.ProfileData;
            }
            else {
                _windChart.ItemsSource = null;
            }
        }

        /// <summary>
        /// Turns the nearest wind profile into signed speed points for the flux side line, or
        /// clears the line when no profile matches.
        /// </summary>
        void _plotterFLX_VerticalCursor_ValueChanged(object sender, LidarWare.Controls.WPF.CursorValueChangedEventArgs e) {
            WindProfileData data = FindWindDataByDatetime(e.Value);
            if (data != null) {
                _windSpeedLine.DataSource = GetSpeedLineDataFromWindRaw(data).AsDataSource();
            }
            else {
                _windSpeedLine.DataSource = null;
            }
        }

        /// <summary>
        /// Returns the wind profile nearest to the given plot time, or null when the list is empty
        /// or the time lies outside the first-to-last span. With profiles at plot values 10 and 20,
        /// a time of 14 gives 6 &gt; 4, so 10 is chosen. A time of 15 is a tie, 5 &gt; 5 is false,
        /// so the later one, 20, is chosen.
        /// </summary>
        WindProfileData FindWindDataByDatetime(double dAcqTime) {
            WindProfileData data = null;
            if (_windRawDatas.Count != 0) {
                if ((dAcqTime < _windRawDatas.First().AcquiredAt.ToPlotValue()) || (dAcqTime > _windRawDatas.Last().AcquiredAt.ToPlotValue())) { data = null; }
                else {
                    for (int i = 0; i < _windRawDatas.Count; i++) {
                        double dXValue = _windRawDatas[i].AcquiredAt.ToPlotValue();
                        if (dAcqTime == dXValue) { data = _windRawDatas[i]; break; }
                        // i is at least 1 here, because a time below the first one was rejected
                        // above and a time equal to the first one matches at i = 0. So reading i -
                        // 1 stays in bounds.
                        if (dAcqTime < dXValue) {
                            data = (dXValue - dAcqTime) > (dAcqTime - _windRawDatas[i - 1].AcquiredAt.ToPlotValue()) ? _windRawDatas[i - 1] : _windRawDatas[i];
                            break;
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Builds one point per wind bin, with Y as the bin range and X as the wind speed, its sign
        /// set by the side-relative direction below.
        /// </summary>
        Point[] GetSpeedLineDataFromWindRaw(WindProfileData raw) {
            Point[] data = new Point[raw.ProfileData.Length];
            for (int i = 0; i < raw.ProfileData.Length; i++) {
                data[i] = new Point();
                data[i].Y = raw.ProfileData[i].Range;
                // The direction is measured relative to the flux side angle. With a side angle of
                // 30 and a direction of 100, wd is 70, so the speed is plotted as negative; with a
                // direction of 250, wd is 220, so it is plotted as positive. A wd below zero is
                // wrapped into 0..360 first, so a direction of 20 gives wd 350, also positive.
                float wd = raw.ProfileData[i].WindDirection - (float)Project.FluxSideAngle;
                if (wd < 0.0f) { wd += 360.0f; }

                if (wd < 180.0f) { data[i].X = -1.0f * raw.ProfileData[i].WindSpeed; }
                else { data[i].X = raw.ProfileData[i].WindSpeed; }
            }

            return data;
        }

        /// <summary>
        /// Formats height ticks. 0.5 gives "0.5m", 250 gives "250m" and 1500 gives "1.5km". Values
        /// from 1 to below 1000 are whole metres.
        /// </summary>
        string GetTickLableString(LabelTickInfo<double> tick) {
            if (tick.Tick < 1) { return string.Format("{0:F1}m", tick.Tick); }
            else if (tick.Tick < 1000) { return string.Format("{0:F0}m", tick.Tick); }
            else { return string.Format("{0:F1}km", tick.Tick / 1000); }
        }

        /// <summary>
        /// Rebuilds the combined mask from both selectors plus WindSpeed and sets the flux palette
        /// to the range of the newly chosen type. It notifies only when the mask really changes, so
        /// picking a type the PM selector already shows raises no notification.
        /// </summary>
        void _fluxDataTypeSelector_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e) {

            var oldtype = SelectedAlgrithms;
            SelectedAlgrithms = (FluxAlgrithm)(_pmtDataTypeSelector.SelectedDataType | _fluxDataTypeSelector.SelectedDataType | (int)FluxAlgrithm.WindSpeed);
            // The palette can be null if this fires before the template parts are found.
            if (_paletteFlux != null) {
                _paletteFlux.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm((FluxAlgrithm)e.DataType);
            }

            if (oldtype != SelectedAlgrithms) {
                NotifySelectedAlgrithmsChanged();
            }
        }

        /// <summary>
        /// Same as the flux handler, but it updates the PM palette. Both handlers build the mask
        /// the same way, so the result does not depend on which selector changed.
        /// </summary>
        void _pmtDataTypeSelector_SelectedDataTypeChanged(object sender, SelectedDataTypeChangedEventArgs e) {
            var oldtype = SelectedAlgrithms;
            SelectedAlgrithms = (FluxAlgrithm)(_pmtDataTypeSelector.SelectedDataType | _fluxDataTypeSelector.SelectedDataType | (int)FluxAlgrithm.WindSpeed);
            if (_palettePM != null) {
                _palettePM.Palette.Range = AlgrithmUtility.GetRangeByAlgrithm((FluxAlgrithm)e.DataType);
            }

            if (oldtype != SelectedAlgrithms) {
                NotifySelectedAlgrithmsChanged();
            }
        }

        /// <summary>
        /// The flux profile is refitted each time the slice changes; the PM profile is fitted once,
        /// in ResumeUpdate.
        /// </summary>
        void OnFlxPlotVerticalCursorChangedDelegate(List<Point> datas) {
            _flxProfileLine.DataSource = datas.AsDataSource();
            _plotterFLXProfile.FitToView();
        }

        void OnPMPlotVerticalCursorChangedDelegate(List<Point> datas) {
            _pmProfileLine.DataSource = datas.AsDataSource();
        }

        /// <summary>
        /// Labels the PM profile's horizontal axis with the name and unit of the heatmap type that
        /// was initialised.
        /// </summary>
        void OnPMPlotHeatmapSelected(int datatype) {
            _plotterPMProfileHorizontalAxis.Text = PMFluxDataTypeNameConverter.GetAlgrithmStringName((FluxAlgrithm)datatype);
            _plotterPMProfileHorizontalAxisUnit.Text = PMFluxDataTypeNameConverter.GetUnitByAlgrithm((FluxAlgrithm)datatype);
        }

        void OnPMPlotHeatmapRemoving(int datatype) {

        }

        /// <summary>
        /// Labels the flux profile's horizontal axis in the same way as the PM one.
        /// </summary>
        void OnFluxPlotHeatmapSelected(int datatype) {
            _plotterFluxProfileHorizontalAxis.Text = PMFluxDataTypeNameConverter.GetAlgrithmStringName((FluxAlgrithm)datatype);
            _plotterFluxProfileHorizontalAxisUnit.Text = PMFluxDataTypeNameConverter.GetUnitByAlgrithm((FluxAlgrithm)datatype);
        }

        void OnFLXPlotHeatmapRemoving(int datatype) {

        }

        /// <summary>
        /// Does nothing without a project. Side is reloaded from the project before the dialog
        /// opens, so the comparison below is against the saved angle. The location comes from the
        /// first flux record, or a zero location when none is loaded.
        /// </summary>
        void btnSetSideAngle_Click(object sender, RoutedEventArgs e) {
            if (Project == null) { return; }

            var dlg = new SetSideDialog();
            Side = Project.FluxSideAngle;
            dlg.SideAngle = Side;
            dlg.Location = _flxInoutDatas.Count > 0 ? _flxInoutDatas[0].Location : new GeoLocation(0f, 0f, 0f);
            if (dlg.ShowDialog() == true) {
                // Only a changed angle is saved and triggers a reload; cancelling or keeping the
                // same angle leaves the data as it is.
                if (Side != dlg.SideAngle) {
                    Side = dlg.SideAngle;
                    Project.FluxSideAngle = Side;
                    Project.SaveFluxSideAngle();

                    // LoadProject(true) runs off the UI thread. LoadData is marshalled back with
                    // Invoke, so the worker waits for it to finish.
                    Thread thrd = new Thread(new ThreadStart(() => {
                        Project.LoadProject(true);

                        Dispatcher.Invoke(new Action(() => {
                            LoadData();
                        }));
                    }));

                    thrd.Start();
                }
            }

        }

        /// <summary>
        /// Does nothing without a project. If the project's compute parameter file exists and no
        /// custom file has been chosen yet, that file becomes the dialog's starting choice.
        /// </summary>
        void _btnSetParam_Click(object sender, RoutedEventArgs e) {
            if (Project == null) { return; }

            var cpfName = Path.Combine(Project.ProjectRoot, Project.ComputeParameterFileName);
            if (File.Exists(cpfName) && string.IsNullOrEmpty(CustomParamFile)) { CustomParamFile = cpfName; }

            var cpdlg = new SetComputeParamDlg();
            cpdlg.EnableSyncParams = EnableSyncParams;
            cpdlg.UseDefaultParam = UseDefaultAlgrithmParams;
            cpdlg.DefaultParams = Project.DefaultAlgrithmParams;
            cpdlg.CPFFileName = CustomParamFile;
            cpdlg.ParticulateMatterMethod = Project.ParticulateMatterMethod;
            cpdlg.ExtinctionCoefficientMethod = Project.ExtinctionCoefficientMethod;
            // On OK, the dialog's choices are copied to both this view and the project before
            // anything is saved.
            if (cpdlg.ShowDialog() == true) {
                UseDefaultAlgrithmParams = cpdlg.UseDefaultParam;
                Project.UseDefaultAlgrithmParams = cpdlg.UseDefaultParam;
                Project.ParticulateMatterMethod = cpdlg.ParticulateMatterMethod;
                Project.ExtinctionCoefficientMethod = cpdlg.ExtinctionCoefficientMethod;
                CustomParamFile = cpdlg.CPFFileName;

                // Stores the chosen extinction method as the default only when the dialog asks for
                // it.
                if (cpdlg.SetDefaultExtMethod) { SaveDefaultExtMethod(cpdlg.ExtinctionCoefficientMethod); }

                // Custom parameters are read from the chosen file before they are saved, so the
                // recompute below uses them. A missing or malformed file is reported and nothing
                // is saved or recomputed.
                if (!cpdlg.UseDefaultParam) {
                    AlgrithmParams p;
                    try { p = Serializer.FromXMLFile<AlgrithmParams>(CustomParamFile); }
                    catch (Exception) {
                        MessageBox.Show(string.Format("文件格式不正确，请检查\n{0}", CustomParamFile), "选取反演参数配置文件", MessageBoxButton.OK);
                        return;
                    }
                    Project.PMComputingParameter = p;
                }

                // Saved for both default and custom parameters; with defaults,
                // PMComputingParameter is left as it was.
                Project.SavePMTAlgrithmParams();

                // Same reload pattern as the side-angle button: LoadProject runs on a worker
                // thread and LoadData runs back on the UI thread.
                Thread thrd = new Thread(new ThreadStart(() => {
                    Project.LoadProject(true);

                    Dispatcher.Invoke(new Action(() => {
                        LoadData();
                    }));
                }));

                thrd.Start();
            }
        }

        /// <summary>
        /// Enabling sets the shared restriction to 0..RangeLimitation, or 0..1 when the limit is
        /// zero or negative, and adds it to both heatmap plotters. Disabling removes it only from
        /// plotters that hold it.
        /// </summary>
        public override void OnEnableRangeLimitationChanged() {
            if (EnableRangeLimit) {
                if (RangeLimitation <= 0.0) _plotRangeRestriction.Range = new Range<double>(0,1);
                else _plotRangeRestriction.Range = new Range<double>(0,RangeLimitation);

                _plotterPM.Restrictions.Add(_plotRangeRestriction);
                _plotterFLX.Restrictions.Add(_plotRangeRestriction);
            }
            else {
                if (_plotterPM.Restrictions.Contains(_plotRangeRestriction)) _plotterPM.Restrictions.Remove(_plotRangeRestriction);
                if (_plotterFLX.Restrictions.Contains(_plotRangeRestriction)) _plotterFLX.Restrictions.Remove(_plotRangeRestriction);
            }
        }

        /// <summary>
        /// Updates the shared restriction's range in place without adding it again. A limit of 3000
        /// gives 0..3000, and a limit of -5 gives 0..1.
        /// </summary>
        public override void OnRangeLimitationChanged() {
            if (RangeLimitation <= 0.0) _plotRangeRestriction.Range = new Range<double>(0,1);
            else _plotRangeRestriction.Range = new Range<double>(0,RangeLimitation);
        }

        /// <summary>
        /// Switching thinning on or off changes which wind bins are kept, so the data is reloaded.
        /// </summary>
        public override void OnUseXiShuConfigChanged() {
            LoadData();
        }

        /// <summary>
        /// The time gap only affects thinning, so a reload happens only while thinning is on.
        /// </summary>
        public override void OnTimeGapChanged() {
            if (UseXiShuConfig) { LoadData(); }
        }

        public override void OnRangeGapChanged() {
            if (UseXiShuConfig) { LoadData(); }
        }

        /// <summary>
        /// Routes one computed record by bit tests. It goes to the PM builder if its algorithm bit
        /// is in the PM selection, to the flux builder if it is in the flux selection, and to the
        /// wind lists if it has the WindSpeed bit. A record can go to more than one of these. PM
        /// keeps the Binary as is, while flux keeps it converted to a float array.
        /// </summary>
        protected override void NotifyCaculatedDataLoaded(FluxAlgrithm algrithm, DateTime dt, Binary data, float resolution, float longitude, float latitude, float altitude) {
            if (_dvbPMT != null && (_pmtDataTypeSelector.SelectedDataType & (int)algrithm) != 0) {
                _dvbPMT.AddData((int)algrithm, data, 90.0, 0, resolution, dt);
                AerosolData ad = new AerosolData {
                    AcquiredAt = dt,
                    DataType = (int)algrithm,
                    Data = data,
                    Resolution = resolution,
                    Location = new GeoLocation(longitude, latitude, altitude)
                };
                _pmRawDatas.Add(ad);
            }

            if (_dvbFLX != null && (_fluxDataTypeSelector.SelectedDataType & (int)algrithm) != 0) {
                _dvbFLX.AddData((int)algrithm, data, 90.0, 0, resolution, dt);
                FluxInoutData fd = new FluxInoutData {
                    AcquiredTime = dt,
                    DataType = (int)algrithm,
                    SpaceResolution = resolution,
                    Value = data.ToFloatArray(),
                    Location = new GeoLocation(longitude, latitude, altitude)
                };
                _flxInoutDatas.Add(fd);
            }

            // The wind data is decoded into bins, each with a range, a direction and a speed. Each
            // kept bin goes both to the flat chart list and to the profile for this time.
            if (((int)algrithm & (int)FluxAlgrithm.WindSpeed) != 0) {
                var ws = WindSimpleDataHelper.ToWindData(data);
                if (UseXiShuConfig) {
                    // With thinning on, a profile is kept only if it is the first one, or at least
                    // TimeGap hours after the last kept bin. With a TimeGap of 0.5 and the last
                    // kept profile at 10:00, a profile at 10:20 (0.33 h) is dropped and one at
                    // 10:30 is kept.
                    if (_windGraphDataSource.Count == 0 || (dt - _windGraphDataSource.Last().AcquiredAt).TotalHours >= TimeGap) {
                        WindProfileData wpd = new WindProfileData() { AcquiredAt = dt };
                        List<WindSimpleData> wds = new List<WindSimpleData>();
                        for (int i = 0; i < ws.Length; i++) {
                            // The first bin is always kept. Each later bin must be at least
                            // RangeGap above the last kept bin of this profile. With a RangeGap of
                            // 100 and ranges 30, 60, 150, 200 and 260, the kept bins are 30, 150
                            // and 260.
                            if (i == 0 || (ws[i].Range - _windGraphDataSource.Last().Range) >= RangeGap) {
                                var windSample = new WindSimpleDataTm() { AcquiredAt = dt, Range = ws[i].Range, WindDirection = ws[i].WindDirection, WindSpeed = ws[i].WindSpeed };
                                wds.Add(ws[i]);
                                _windGraphDataSource.AddMany(windSample);
                            }
                        }

                        wpd.ProfileData = wds.ToArray();
                        _windRawDatas.Add(wpd);
                    }
                }
                else {
                    // With thinning off, every bin of every wind record is kept.
                    WindProfileData wpd = new WindProfileData() { AcquiredAt = dt };
                    List<WindSimpleData> wds = new List<WindSimpleData>();
                    for (int i = 0; i < ws.Length; i++) {
                        var windSample = new WindSimpleDataTm() { AcquiredAt = dt, Range = ws[i].Range, WindDirection = ws[i].WindDirection, WindSpeed = ws[i].WindSpeed };
                        wds.Add(ws[i]);
                        _windGraphDataSource.AddMany(windSample);
                    }

                    wpd.ProfileData = wds.ToArray();
                    _windRawDatas.Add(wpd);
                }
            }

            // Counts every record passed in, even one that matched no selection.
            _loadCount++;

            // The status text is set through Dispatcher.Invoke, so this update runs on the UI
            // thread whichever thread calls in.
            Dispatcher.Invoke(new Action(() => {
                _statuInfo.Text = string.Format("{0} >> 更新了 {1} 条数据", DateTime.Now, _loadCount);
            }));
        }

        int _loadCount = 0;
        int _computeCount = 0;

        /// <summary>
        /// Resets the compute counter at the start of a run; the final text shows a count of 0.
        /// </summary>
        protected override void NotifyProjectComputeBegin() {
            _statuInfo.Text = string.Format("{0} >> 开始解算数据 ...", DateTime.Now);

            _computeCount = 0;
            _statuInfo.Text = string.Format("{0} >> 解算中 ... 0", DateTime.Now);
        }
        /// <summary>
        /// Marks the run as finished; the count is incremented but not shown.
        /// </summary>
        protected override void NotifyProjectComputeEnd() {
            _computeCount++;
            _statuInfo.Text = string.Format("{0} >> 解算完成 ... ", DateTime.Now);
        }

        /// <summary>
        /// Each raw computing step increments the counter and shows it, so the status counts up
        /// during a run.
        /// </summary>
        protected override void NotifyProjectRawDataComputing() {
            _computeCount++;
            _statuInfo.Text = string.Format("{0} >> 解算中 ... {1}", DateTime.Now, _computeCount);
        }

        /// <summary>
        /// Must be paired with ResumeUpdate. It clears all kept data and both builders, starts long
        /// operations on the heatmap plotters, and disables the selectors so the selection cannot
        /// change while records arrive.
        /// </summary>
        public override void SuspendUpdate() {
            _loadCount = 0;

            _flxInoutDatas.Clear();
            _pmRawDatas.Clear();
            _windRawDatas.Clear();
            _windGraphDataSource.Clear();

            _plotterPM.BeginLongOperation();
            _plotterFLX.BeginLongOperation();

            _pmtDataTypeSelector.IsEnabled = false;
            _fluxDataTypeSelector.IsEnabled = false;

            _dvbPMT.SuspendUpdate();
            _dvbPMT.ClearData();
            _dvbPMT.BegeinMakeGraph();

            _dvbFLX.SuspendUpdate();
            _dvbFLX.ClearData();
            _dvbFLX.BegeinMakeGraph();
        }

        /// <summary>
        /// Makes each heatmap for the type currently chosen in its selector, then reopens both
        /// builders.
        /// </summary>
        public override void ResumeUpdate() {
            _dvbPMT.MakeGraph(_pmtDataTypeSelector.SelectedDataType);
            _dvbPMT.EndMakeGraph();
            _dvbPMT.ResumeUpdate();

            _dvbFLX.MakeGraph(_fluxDataTypeSelector.SelectedDataType);
            _dvbFLX.EndMakeGraph();
            _dvbFLX.ResumeUpdate();

            if (Project != null) {
                var stBegin = Project.DataBeginTime;
                var stEnd = Project.DataEndTime;

                // Keeps the current vertical extent and sets the horizontal span to the project's
                // data time range.
                _plotterPM.Visible = new DataRect(stBegin.ToPlotValue(),
                    _plotterPM.Visible.YMin,
                    stEnd.ToPlotValue() - stBegin.ToPlotValue(),
                    _plotterPM.Visible.Height);

                // Setting 0 first means the end time is assigned as a new value, even when
                // SelectedDateTime already held it.
                SelectedDateTime = 0.0d;
                SelectedDateTime = stEnd.ToPlotValue();
            }

            _plotterPM.PerformLoad();

            _plotterPM.EndLongOperation();

            _plotterPMProfile.FitToView();

            _plotterFLX.EndLongOperation();

            // The selectors are enabled again only after both plotters have finished their long
            // operations.
            _pmtDataTypeSelector.IsEnabled = true;
            _fluxDataTypeSelector.IsEnabled = true;
        }

        /// <summary>
        /// Both selectors receive the same list. The boolean passed with each type is true for the
        /// heatmap types and false for PBL and Cloud.
        /// </summary>
        VisualDataType[] GetVisualDataTypes() {
            VisualDataType[] dts = null;
            // Diagnostic mode adds Beta532_Sum, Beta1064_Sum, W1064, V532 and A532 to the types
            // offered. PBL and Cloud are passed with false.
            if (this.Dignostic) {
                dts = new VisualDataType[]{
                    new VisualDataType((int)FluxAlgrithm.Beta532_Sum,true),
                    new VisualDataType((int)FluxAlgrithm.Beta1064_Sum,true),
                    new VisualDataType((int)FluxAlgrithm.SR532,true),
                    new VisualDataType((int)FluxAlgrithm.Depolar532,true),
                    new VisualDataType((int)FluxAlgrithm.Ext1064,true),
                    new VisualDataType((int)FluxAlgrithm.Ext532,true),
                    new VisualDataType((int)FluxAlgrithm.Beta532_Mol,true),
                    new VisualDataType((int)FluxAlgrithm.Beta532_Part,true),
                    new VisualDataType((int)FluxAlgrithm.Ext532_Part,true),
                    new VisualDataType((int)FluxAlgrithm.Lr532,true),
                    new VisualDataType((int)FluxAlgrithm.ParticlConc,true),
                    new VisualDataType((int)FluxAlgrithm.W1064,true),
                    new VisualDataType((int)FluxAlgrithm.V532,true),
                    new VisualDataType((int)FluxAlgrithm.A532,true),
                    new VisualDataType((int)FluxAlgrithm.Ext355_Part,true),
                    new VisualDataType((int)FluxAlgrithm.PBL,false),
                    new VisualDataType((int)FluxAlgrithm.Cloud,false)
                };
            }
            else {
                dts = new VisualDataType[]{
                    new VisualDataType((int)FluxAlgrithm.SR532,true),
                    new VisualDataType((int)FluxAlgrithm.Depolar532,true),
                    new VisualDataType((int)FluxAlgrithm.Ext1064,true),
                    new VisualDataType((int)FluxAlgrithm.Ext532,true),
                    new VisualDataType((int)FluxAlgrithm.Beta532_Mol,true),
                    new VisualDataType((int)FluxAlgrithm.Beta532_Part,true),
                    new VisualDataType((int)FluxAlgrithm.Ext532_Part,true),
                    new VisualDataType((int)FluxAlgrithm.Lr532,true),
                    new VisualDataType((int)FluxAlgrithm.ParticlConc,true),
                    new VisualDataType((int)FluxAlgrithm.Ext355_Part,true),
                    new VisualDataType((int)FluxAlgrithm.PBL,false),
                    new VisualDataType((int)FluxAlgrithm.Cloud,false)
                };
            }

            return dts;
        }

        /// <summary>
        /// Creates the visuals for one plotter. Each heatmap type has its own value format string
        /// and shares the plotter's palette and callbacks. Cloud and PBL are drawn as white
        /// markers, four for Cloud and two for PBL. Lr355 and Ext354 have heatmaps here but are not
        /// offered by either selector.
        /// </summary>
        DataVisualBuilder BuildDataVisual(Plotter2DEx plot, PalettePanel palette,
            HeatmapDataVisual.OnCursorChangedDelegate onVerticalCursorChanged,
            HeatmapDataVisual.OnCursorChangedDelegate onHorizonCursorChanged,
            HeatmapDataVisual.OnHeatmapDataInitializedDelegate onHeatmapDataInitialized,
            HeatmapDataVisual.OnHeatmapDataRemovingDelegate onHeatmapDataRemoving) {

            DataVisualBuilder dvb = new DataVisualBuilder(plot, new DataVisual[]{
                new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Sum,"{0:F0}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Beta1064_Sum,"{0:F0}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.SR532,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Depolar532,"{0:F4}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.W1064,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.V532,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Lr532,"{0:F1}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.ParticlConc,"{0:F1}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Mol,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Beta532_Part,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Lr355,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Ext1064,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Ext532_Part,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Ext354,"{0:F3}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Ext355_Part,"{0:F0}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.Ext532,"{0:F2}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new HeatmapDataVisual((int)FluxAlgrithm.A532,"{0:F2}",palette.Palette,onVerticalCursorChanged,onHorizonCursorChanged,onHeatmapDataInitialized,onHeatmapDataRemoving),
                new MultiPointListMarkerDataVisual((int)FluxAlgrithm.Cloud,"{0:F0} 米",new Color[]{Colors.White,Colors.White,Colors.White,Colors.White},new string[]{"云层","云层","云层","云层"}),
                new MultiPointListMarkerDataVisual((int)FluxAlgrithm.PBL,"{0:F0} 米",new Color[]{Colors.White,Colors.White},new string[]{"PBL","PBL"}),
            });

            return dvb;
        }
    }
}
