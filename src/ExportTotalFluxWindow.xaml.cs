/*
 * Lets the user export, for each chosen height range, a series of total PM flux points to CSV
 * files in a chosen folder. The caller sets PMFluxType, StartDT, EndDT, Ranges and DataSources
 * before the window is shown. On Loaded, a checked box is built for each range and tagged with its
 * HeightRange. Ranges and DataSources are parallel lists matched by index. The radio buttons
 * switch _timeType between exporting every point and exporting only points inside the
 * TimeFragement intervals the user adds to TimeFragments. Each export step is appended to a
 * running log shown in _txtOutput.
 */
using FluxDataLoader;
using LidarWare.Tools;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FluxUI.Common
{
    /// <summary>
    /// ExportTotalFluxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExportTotalFluxWindow : Window
    {
        #region public properties

        //PM10反演或者PM2.5反演
        public int PMFluxType { get; set; }

        /// <summary>
        /// Only shown in the information text on Loaded; the export itself does not filter points
        /// by StartDT or EndDT.
        /// </summary>
        public DateTime StartDT { get; set; }

        public DateTime EndDT { get; set; }

        /// <summary>
        /// Each entry gets one checkbox, and its position in this list is the index used to pick
        /// the matching entry of DataSources during export.
        /// </summary>
        public List<HeightRange> Ranges { get; set; }

        /// <summary>
        /// Must hold at least as many sources as Ranges, in the same order; each point's X is
        /// converted to a time with Helper.ToDateTime and its Y is written as the flux value.
        /// </summary>
        public List<IPointDataSource> DataSources { get; set; }

        #endregion

        #region private variables

        /// <summary>
        /// Starts as All, so every point is exported until the custom-interval radio button is
        /// checked.
        /// </summary>
        private TimeFragementType _timeType = TimeFragementType.All;

        /// <summary>
        /// Accumulates for the life of the window, so repeated exports keep the earlier log lines
        /// visible.
        /// </summary>
        private StringBuilder _sbLog = new StringBuilder();

        #endregion

        public ExportTotalFluxWindow()
        {
            InitializeComponent();
            // Setup that reads the caller-set properties waits for Loaded, so those properties may
            // be assigned after construction but must be set before the window is shown.
            Loaded += ExportTotalFluxWindow_Loaded;
        }

        private void ExportTotalFluxWindow_Loaded(object sender, RoutedEventArgs e)
        {
            txtInfomation.Text = string.Format("从 {0} 到 {1} ", StartDT.ToString(), EndDT.ToString());
            foreach (HeightRange hr in Ranges)
            {
                CheckBox cb = new CheckBox();
                cb.Content = hr.ToString();
                cb.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                cb.Tag = hr;
                // Every range starts selected, and unchecked boxes are skipped by the export.
                cb.IsChecked = true;
                ltvRanges.Items.Add(cb);
            }

            UpdateUIByTimeFragementType(_timeType);
            // The collection exists only from Loaded onward; the add, remove and export handlers
            // that use it rely on that.
            TimeFragments = new ObservableCollection<TimeFragement>();
        }


        /// <summary>
        /// A dependency property, so the XAML interval list can bind to it; it stays null until
        /// Loaded assigns a new collection.
        /// </summary>
        public ObservableCollection<TimeFragement> TimeFragments
        {
            get { return (ObservableCollection<TimeFragement>)GetValue(TimeFragmentsProperty); }
            set { SetValue(TimeFragmentsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TimeFragments.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TimeFragmentsProperty =
            DependencyProperty.Register("TimeFragments", typeof(ObservableCollection<TimeFragement>), typeof(ExportTotalFluxWindow), new PropertyMetadata(null));



        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Both pickers must have a value. The fragment is added exactly as picked, with no
            // check that DateFrom precedes DateTo; a reversed pair matches no point in the export.
            if (!dtStartPicker.SelectedDateTime.HasValue || !dtEndPicker.SelectedDateTime.HasValue)
                return;
            TimeFragement timeFragment = new TimeFragement { DateFrom = dtStartPicker.SelectedDateTime.Value, DateTo = dtEndPicker.SelectedDateTime.Value };
            TimeFragments.Add(timeFragment);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lbxTimeFragments.SelectedItem != null)
            {
                // Removes by the list box's selected index, which relies on the list showing
                // TimeFragments in the same order.
                TimeFragments.RemoveAt(lbxTimeFragments.SelectedIndex);
            }
        }

        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = "请选择保存的路径";
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbxFolderName.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // With no folder yet, opens the folder picker. If the user cancels, the text stays
            // empty and the next check ends the export before anything is written.
            if (string.IsNullOrEmpty(tbxFolderName.Text))
            {
                btnSelectFolder_Click(null, null);
            }
            string folder = tbxFolderName.Text;
            if (string.IsNullOrEmpty(folder))
                return;
            btnExport.Content = "停止";
            btnSelectFolder.IsEnabled = false;
            // Each checked box yields one file. For example, a PM10 export with a range of Min 0
            // and Max 500 writes folder\TotalPM10Flux(0m-500m).csv.
            foreach (CheckBox c in ltvRanges.Items)
            {
                if (c.IsChecked == true)
                {
                    string fileName = string.Empty;
                    // The tag holds the HeightRange itself, so IndexOf finds its position in
                    // Ranges, and the same index then selects the data source.
                    int index = Ranges.IndexOf((HeightRange)c.Tag);
                    // A PMFluxType of PM10Flux selects PM10 file names and headers. Any other
                    // value is treated as PM2.5.
                    if (PMFluxType == (int)FluxAlgrithm.PM10Flux)
                    {
                        fileName = string.Format("{0}\\TotalPM10Flux({1}m-{2}m).csv", folder, Ranges[index].Min, Ranges[index].Max);
                        _sbLog.AppendLine(string.Format("[{0}] 导出数据文件 TotalPM10Flux({1}m-{2}m).csv", DateTime.Now.ToString(), Ranges[index].Min, Ranges[index].Max));
                        _txtOutput.Text = _sbLog.ToString();
                    }
                    else
                    {
                        fileName = string.Format("{0}\\TotalPM25Flux({1}m-{2}m).csv", folder, Ranges[index].Min, Ranges[index].Max);
                        _sbLog.AppendLine(string.Format("[{0}] 导出数据文件 TotalPM25Flux({1}m-{2}m).csv", DateTime.Now.ToString(), Ranges[index].Min, Ranges[index].Max));
                        _txtOutput.Text = _sbLog.ToString();
                    }

                    var data = DataSources[index].GetPoints();
                    // Opening with append set to false truncates any existing file of that name,
                    // so each export rewrites the file with just the header line. Rows are then
                    // appended to it. GB2312 is the encoding used for the Chinese header text.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, false, Encoding.GetEncoding("GB2312")))
                    {
                        if (PMFluxType == (int)FluxAlgrithm.PM10Flux)
                            sw.WriteLine("时间,PM10通量总量");
                        else sw.WriteLine("时间,PM2.5通量总量");
                    }
                    // Points are written in the order GetPoints returns them, and the file is
                    // reopened in append mode for each row.
                    foreach (var point in data)
                    {
                        DateTime dt = Helper.ToDateTime(point.X);
                        double pm = point.Y;
                        if (_timeType == TimeFragementType.All)
                        {

                            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true, Encoding.GetEncoding("GB2312")))
                            {
                                // The time is written as yyyy-MM-dd HH:mm:ss and the flux with the
                                // default formatting of double.
                                sw.WriteLine(string.Format("{0},{1}", dt.ToString("yyyy-MM-dd HH:mm:ss"), pm));
                            }
                        }
                        else
                        {
                            // A point is written when it lies in any fragment, with both bounds
                            // inclusive. The break ensures a point inside overlapping fragments is
                            // written only once. With no fragments, each file holds only the
                            // header.
                            foreach (TimeFragement timeFragment in TimeFragments)
                            {
                                if (dt >= timeFragment.DateFrom && dt <= timeFragment.DateTo)
                                {
                                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, true, Encoding.GetEncoding("GB2312")))
                                    {
                                        sw.WriteLine(string.Format("{0},{1}", dt.ToString("yyyy-MM-dd HH:mm:ss"), pm));
                                    }
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            // Runs after all checked ranges are written, then restores the button text and
            // re-enables the folder button.
            _sbLog.AppendLine(string.Format("[{0}] 导出数据文件完成...", DateTime.Now.ToString()));
            _txtOutput.Text = _sbLog.ToString();
            btnExport.Content = "导出";
            btnSelectFolder.IsEnabled = true;
        }

        private void rbAllTime_Checked(object sender, RoutedEventArgs e)
        {
            _timeType = TimeFragementType.All;
            UpdateUIByTimeFragementType(_timeType);
        }

        private void rbTimeFragment_Checked(object sender, RoutedEventArgs e)
        {
            _timeType = TimeFragementType.Custom;
            UpdateUIByTimeFragementType(_timeType);
        }

        /// <summary>
        /// Custom shows the interval editor and All collapses it; the null checks skip the change
        /// while timeFragmentEditor has not been created yet.
        /// </summary>
        private void UpdateUIByTimeFragementType(TimeFragementType type)
        {
            switch (type)
            {
                case TimeFragementType.All:
                    if (timeFragmentEditor != null)
                        timeFragmentEditor.Visibility = Visibility.Collapsed;
                    break;
                case TimeFragementType.Custom:
                    if (timeFragmentEditor != null)
                        timeFragmentEditor.Visibility = Visibility.Visible;
                    break;
            }
        }

    }

    /// <summary>
    /// An inclusive time interval used by the custom export filter; PropertyChanged is raised only
    /// when a value actually changes.
    /// </summary>
    public class TimeFragement : System.ComponentModel.INotifyPropertyChanged
    {
        private DateTime _dtFrom;
        public DateTime DateFrom
        {
            get { return _dtFrom; }
            set
            {
                if (_dtFrom != value)
                {
                    _dtFrom = value;
                    NotifyPropertyChanged("DateFrom");
                }
            }
        }

        private DateTime _dtTo;
        public DateTime DateTo
        {
            get { return _dtTo; }
            set
            {
                if (_dtTo != value)
                {
                    _dtTo = value;
                    NotifyPropertyChanged("DateTo");
                }
            }
        }
        public override string ToString()
        {
            // The display text omits the year, for example 03-05 14:30, so fragments from
            // different years look the same in the list.
            return string.Format("从 {0} 到 {1}", DateFrom.ToString("MM-dd HH:mm"), DateTo.ToString("MM-dd HH:mm"));
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
