using System;
using System.Data.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FluxDataLoader;
using LidarWare.Tools;

namespace FluxUI.Common
{
    /// <summary>
    /// Base of the data views. It holds the project and the settings the host binds, loads the
    /// project's computed records into the view, and passes the project's compute progress on to
    /// the UI thread.
    /// </summary>
    public abstract class DataView : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty ProjectProperty = DependencyProperty.Register("Project", typeof(FluxProject), typeof(DataView), new PropertyMetadata(null, OnProjectPropertyChanged));
        public FluxProject Project
        {
            get { return (FluxProject)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public static readonly DependencyProperty SelectedAlgrithmsProperty = DependencyProperty.Register("SelectedAlgrithms", typeof(FluxAlgrithm), typeof(DataView), new PropertyMetadata(default(FluxAlgrithm)));
        public FluxAlgrithm SelectedAlgrithms
        {
            get { return (FluxAlgrithm)GetValue(SelectedAlgrithmsProperty); }
            set { SetValue(SelectedAlgrithmsProperty, value); }
        }

        /// <summary>
        /// The time of the plotters' vertical cursor, as a plot value.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register("SelectedDateTime", typeof(double), typeof(DataView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double SelectedDateTime
        {
            get { return (double)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }

        public static readonly DependencyProperty DignosticProperty = DependencyProperty.Register("Dignostic", typeof(bool), typeof(DataView), new PropertyMetadata(false));
        public bool Dignostic
        {
            get { return (bool)GetValue(DignosticProperty); }
            set { SetValue(DignosticProperty, value); }
        }

        public static readonly DependencyProperty EnableRangeLimitProperty = DependencyProperty.Register("EnableRangeLimit", typeof(bool), typeof(DataView), HookMetadata(false, v => v.OnEnableRangeLimitationChanged()));
        public bool EnableRangeLimit
        {
            get { return (bool)GetValue(EnableRangeLimitProperty); }
            set { SetValue(EnableRangeLimitProperty, value); }
        }

        /// <summary>
        /// The top of the shown heights, in metres.
        /// </summary>
        public static readonly DependencyProperty RangeLimitationProperty = DependencyProperty.Register("RangeLimitation", typeof(double), typeof(DataView), HookMetadata(0.0, v => v.OnRangeLimitationChanged()));
        public double RangeLimitation
        {
            get { return (double)GetValue(RangeLimitationProperty); }
            set { SetValue(RangeLimitationProperty, value); }
        }

        /// <summary>
        /// Thins the wind data by TimeGap and RangeGap.
        /// </summary>
        public static readonly DependencyProperty UseXiShuConfigProperty = DependencyProperty.Register("UseXiShuConfig", typeof(bool), typeof(DataView), HookMetadata(false, v => v.OnUseXiShuConfigChanged()));
        public bool UseXiShuConfig
        {
            get { return (bool)GetValue(UseXiShuConfigProperty); }
            set { SetValue(UseXiShuConfigProperty, value); }
        }

        /// <summary>
        /// Hours between two kept wind profiles.
        /// </summary>
        public static readonly DependencyProperty TimeGapProperty = DependencyProperty.Register("TimeGap", typeof(double), typeof(DataView), HookMetadata(0.0, v => v.OnTimeGapChanged()));
        public double TimeGap
        {
            get { return (double)GetValue(TimeGapProperty); }
            set { SetValue(TimeGapProperty, value); }
        }

        /// <summary>
        /// Metres between two kept wind bins of a profile.
        /// </summary>
        public static readonly DependencyProperty RangeGapProperty = DependencyProperty.Register("RangeGap", typeof(double), typeof(DataView), HookMetadata(0.0, v => v.OnRangeGapChanged()));
        public double RangeGap
        {
            get { return (double)GetValue(RangeGapProperty); }
            set { SetValue(RangeGapProperty, value); }
        }

        /// <summary>
        /// The flux side angle in degrees.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.Register("Side", typeof(double), typeof(DataView), new PropertyMetadata(0.0));
        public double Side
        {
            get { return (double)GetValue(SideProperty); }
            set { SetValue(SideProperty, value); }
        }

        public static readonly DependencyProperty CustomParamFileProperty = DependencyProperty.Register("CustomParamFile", typeof(string), typeof(DataView), new PropertyMetadata(null));
        public string CustomParamFile
        {
            get { return (string)GetValue(CustomParamFileProperty); }
            set { SetValue(CustomParamFileProperty, value); }
        }

        public static readonly DependencyProperty EnableSyncParamsProperty = DependencyProperty.Register("EnableSyncParams", typeof(bool), typeof(DataView), new PropertyMetadata(false));
        public bool EnableSyncParams
        {
            get { return (bool)GetValue(EnableSyncParamsProperty); }
            set { SetValue(EnableSyncParamsProperty, value); }
        }

        public static readonly DependencyProperty UseDefaultAlgrithmParamsProperty = DependencyProperty.Register("UseDefaultAlgrithmParams", typeof(bool), typeof(DataView), new PropertyMetadata(true));
        public bool UseDefaultAlgrithmParams
        {
            get { return (bool)GetValue(UseDefaultAlgrithmParamsProperty); }
            set { SetValue(UseDefaultAlgrithmParamsProperty, value); }
        }

        /// <summary>
        /// A change calls the hook once the template is applied; the views apply the value they
        /// hold then in OnApplyTemplate.
        /// </summary>
        private static PropertyMetadata HookMetadata(object defaultValue, Action<DataView> hook)
        {
            return new PropertyMetadata(defaultValue, (sender, args) =>
            {
                DataView view = (DataView)sender;
                view.InvokeOnParts(() => hook(view));
            });
        }

        private static void OnProjectPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            DataView view = (DataView)sender;
            FluxProject oldProject = args.OldValue as FluxProject;
            if (oldProject != null)
            {
                oldProject.ComputeBegin -= view.Project_ComputeBegin;
                oldProject.RawDataComputing -= view.Project_RawDataComputing;
                oldProject.ComputeEnd -= view.Project_ComputeEnd;
            }
            FluxProject newProject = args.NewValue as FluxProject;
            if (newProject != null)
            {
                newProject.ComputeBegin += view.Project_ComputeBegin;
                newProject.RawDataComputing += view.Project_RawDataComputing;
                newProject.ComputeEnd += view.Project_ComputeEnd;
            }
        }

        #endregion

        public event EventHandler<SelectedAlgrithmsChangedEventArgs> SelectedAlgrithmsChanged;

        /// <summary>
        /// Hands every computed record of the project whose algorithm is selected to the view,
        /// between SuspendUpdate and ResumeUpdate.
        /// </summary>
        public void LoadData()
        {
            if (Project == null) return;

            SuspendUpdate();
            foreach (CaculatedData data in Project.CaculatedDatas)
            {
                if ((SelectedAlgrithms & data.Algrithm) != 0)
                    NotifyCaculatedDataLoaded(data.Algrithm, data.AcquiredTime, data.Data, data.Resolution, data.Longitude, data.Latitude, data.Altitude);
            }
            ResumeUpdate();
        }

        protected void NotifySelectedAlgrithmsChanged()
        {
            if (SelectedAlgrithmsChanged != null)
                SelectedAlgrithmsChanged(this, new SelectedAlgrithmsChangedEventArgs() { SelectedValue = SelectedAlgrithms });
            LoadData();
        }

        /// <summary>
        /// Keeps the method for the projects that have none saved.
        /// </summary>
        protected void SaveDefaultExtMethod(ExtMethod method)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FluxProject.DefaultExtMethodFile));
            Serializer.ToXMLFile<ExtMethod>(method, FluxProject.DefaultExtMethodFile);
        }

        /// <summary>
        /// Runs the action on the UI thread if the template's parts, which the hooks and
        /// notifications work on, are there: a view whose template is not applied yet, such as one
        /// on a tab never shown, skips it.
        /// </summary>
        private void InvokeOnParts(Action action)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (VisualTreeHelper.GetChildrenCount(this) > 0)
                    action();
            }));
        }

        // The project computes on a worker thread.
        private void Project_ComputeBegin(object sender, EventArgs e)
        {
            InvokeOnParts(NotifyProjectComputeBegin);
        }

        private void Project_RawDataComputing(object sender, EventArgs e)
        {
            InvokeOnParts(NotifyProjectRawDataComputing);
        }

        private void Project_ComputeEnd(object sender, EventArgs e)
        {
            InvokeOnParts(NotifyProjectComputeEnd);
        }

        public abstract void OnEnableRangeLimitationChanged();
        public abstract void OnRangeLimitationChanged();
        public abstract void OnUseXiShuConfigChanged();
        public abstract void OnTimeGapChanged();
        public abstract void OnRangeGapChanged();

        protected abstract void NotifyCaculatedDataLoaded(FluxAlgrithm algrithm, DateTime dt, Binary data, float resolution, float longitude, float latitude, float altitude);
        protected abstract void NotifyProjectComputeBegin();
        protected abstract void NotifyProjectComputeEnd();
        protected abstract void NotifyProjectRawDataComputing();

        /// <summary>
        /// Begins a load: the view clears what it shows.
        /// </summary>
        public abstract void SuspendUpdate();

        /// <summary>
        /// Ends a load: the view shows what it was handed.
        /// </summary>
        public abstract void ResumeUpdate();
    }
}
