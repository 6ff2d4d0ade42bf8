/*
 * A modal dialog that collects computation settings: default parameters or a custom parameter
 * file, the extinction-coefficient method, the PM method, and two flags. Most choices are
 * dependency properties bound from XAML, and the caller reads them after ShowDialog returns true.
 * UseDefaultParam drives the visual state of the layout element through its change callback and
 * again on Loaded. When UseDefaultParam is false, Apply requires CPFFileName, which is set either
 * by picking a file that deserializes as AlgrithmParams or through CreateCPFDlg. DefaultParams and
 * EnableSyncParams are read on Loaded to enable creating a file from defaults and to show the sync
 * checkbox.
 */
using LidarWare.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FluxUI.Common
{
    /// <summary>
    /// SetComputeParamDlg.xaml 的交互逻辑
    /// </summary>
    public partial class SetComputeParamDlg : Window
    {
        public SetComputeParamDlg()
        {
            InitializeComponent();
            // The command is created per instance after InitializeComponent. Because
            // UseDefaultParamChanged is a dependency property, XAML bindings to it pick up the new
            // value. Executing the command re-reads the radio buttons.
            this.UseDefaultParamChanged = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.UseDefaultParamChanged, this.ChangeUseDefaultParamExcuted));
            this.Loaded += SetComputeParamDlg_Loaded;
        }

        #region public properties

        /// <summary>
        /// When null, Loaded disables both creating a file from defaults and the sync checkbox;
        /// otherwise btnCreateDefault_Click hands it to CreateCPFDlg.
        /// </summary>
        public AlgrithmParams DefaultParams { get; set; }

        /// <summary>
        /// Read only on Loaded, so it must be set before the dialog is shown.
        /// </summary>
        public bool EnableSyncParams { get; set; }
        #endregion

        void SetComputeParamDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // The property callback runs only when the value changes, so the visual state for the
            // default value of true has to be applied here.
            OnUseDefaultParamChanged(this.UseDefaultParam);
            if (this.DefaultParams == null)
            {
                btnCreateDefault.IsEnabled = false;
                cbSyncParams.IsEnabled = false;
            }
            else
            {
                btnCreateDefault.IsEnabled = true;
                cbSyncParams.IsEnabled = true;
            }
            if (EnableSyncParams)
                cbSyncParams.Visibility = Visibility.Visible;
            else cbSyncParams.Visibility = Visibility.Collapsed;
        }

        //共选项，供界面绑定使用
        private ExtMethod[] _avaliableExtMethods = new ExtMethod[] { ExtMethod.RamanAlgorithm, ExtMethod.SlopeMethod };
        /// <summary>
        /// Fixed choice lists exposed for binding, with two extinction methods and two PM methods.
        /// </summary>
        public ExtMethod[] AvaliableExtMethods { get { return _avaliableExtMethods; } }

        //共选项，供界面绑定使用
        private PMMethod[] _avaliablePMMethod = new PMMethod[] { PMMethod.PM10, PMMethod.PM25 };
        public PMMethod[] AvaliablePMMethods { get { return _avaliablePMMethod; } }

        public bool UseDefaultParam
        {
            get { return (bool)GetValue(UseDefaultParamProperty); }
            set { SetValue(UseDefaultParamProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UseDefaultParam.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UseDefaultParamProperty =
            DependencyProperty.Register("UseDefaultParam", typeof(bool), typeof(SetComputeParamDlg), new FrameworkPropertyMetadata(true, OnUseDefaultParamPropertyChanged));

        /// <summary>
        /// The static callback required by the registration. It forwards the new value to the
        /// instance, so the visual state follows every change, including changes made by bindings.
        /// </summary>
        private static void OnUseDefaultParamPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SetComputeParamDlg)sender).OnUseDefaultParamChanged((bool)args.NewValue);
        }

        private void OnUseDefaultParamChanged(bool useDefaultParam)
        {
            // The state names must match the visual states defined for the layout element in XAML.
            if (useDefaultParam) VisualStateManager.GoToElementState(this.layout, "UseDefaultParamState", true);
            else VisualStateManager.GoToElementState(this.layout, "UseCustomParamState", true);
        }
        public RoutedUICommand UseDefaultParamChanged
        {
            get { return (RoutedUICommand)GetValue(UseDefaultParamChangedProperty); }
            set { SetValue(UseDefaultParamChangedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UseDefaultParamChanged.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UseDefaultParamChangedProperty =
            DependencyProperty.Register("UseDefaultParamChanged", typeof(RoutedUICommand), typeof(SetComputeParamDlg), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// When both radio buttons are found, UseDefaultParam takes the enable button's checked
        /// state.
        /// </summary>
        private void ChangeUseDefaultParamExcuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The radio buttons are looked up by name in the window content. UseDefaultParam
            // changes only when both are found.
            var enableRadioButton = this.FindName("enableDefaultParams") as RadioButton;
            var disableRadioButton = this.FindName("disableDefaultParams") as RadioButton;
            if (enableRadioButton != null && disableRadioButton != null)
            {
                this.UseDefaultParam = enableRadioButton.IsChecked.Value;
            }
        }


        /// <summary>
        /// The path of the chosen parameter file. It is null until a file is picked or created, and
        /// Apply requires it when UseDefaultParam is false.
        /// </summary>
        public string CPFFileName
        {
            get { return (string)GetValue(CPFFileNameProperty); }
            set { SetValue(CPFFileNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CPFFileName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CPFFileNameProperty =
            DependencyProperty.Register("CPFFileName", typeof(string), typeof(SetComputeParamDlg), new FrameworkPropertyMetadata(null));


        #region 消光系数，因数， 系统参数

        //消光系数方法
        public ExtMethod ExtinctionCoefficientMethod
        {
            get { return (ExtMethod)GetValue(ExtinctionCoefficientMethodProperty); }
            set { SetValue(ExtinctionCoefficientMethodProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ExtinctionCoefficientMethod.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ExtinctionCoefficientMethodProperty =
            DependencyProperty.Register("ExtinctionCoefficientMethod", typeof(ExtMethod), typeof(SetComputeParamDlg), new FrameworkPropertyMetadata(ExtMethod.RamanAlgorithm));
        //PM算法，PM10、PM2.5
        public PMMethod ParticulateMatterMethod
        {
            get { return (PMMethod)GetValue(ParticulateMatterMethodProperty); }
            set { SetValue(ParticulateMatterMethodProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ParticulateMatterMethod.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ParticulateMatterMethodProperty =
            DependencyProperty.Register("ParticulateMatterMethod", typeof(PMMethod), typeof(SetComputeParamDlg), new FrameworkPropertyMetadata(PMMethod.PM10));

        #endregion


        /// <summary>
        /// Mirrors cbSetDefaultExtMethod through its Checked and Unchecked handlers; the default is
        /// false.
        /// </summary>
        public bool SetDefaultExtMethod
        {
            get { return (bool)GetValue(SetDefaultExtMethodProperty); }
            set { SetValue(SetDefaultExtMethodProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SetDefaultExtMethod.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SetDefaultExtMethodProperty =
            DependencyProperty.Register("SetDefaultExtMethod", typeof(bool), typeof(SetComputeParamDlg), new PropertyMetadata(false));

        //PM10,PM2.5等算法同步，范围解析等算法同步
        public bool SyncParams
        {
            get { return (bool)GetValue(SyncParamsProperty); }
            set { SetValue(SyncParamsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SyncParams.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SyncParamsProperty =
            DependencyProperty.Register("SyncParams", typeof(bool), typeof(SetComputeParamDlg), new PropertyMetadata(false));

        #region 事件处理

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // An empty path blocks Apply only when custom parameters are selected; with defaults
            // selected, any CPFFileName is accepted.
            if (!UseDefaultParam && string.IsNullOrEmpty(CPFFileName))
            {
                MessageBox.Show("请选择反演参数文件。");
                return;
            }
            // Setting DialogResult requires the dialog to have been shown with ShowDialog. It
            // closes the dialog and ends the caller's ShowDialog with true.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.DefaultExt = "cpf";
            ofd.Filter = "反演参数配置文件|*.cpf";
            if (ofd.ShowDialog() == true)
            {
                //检查配置文件..
                try
                {
                    // Deserializing only validates the file, and the result is discarded. On any
                    // exception a message is shown and CPFFileName stays unchanged.
                    Serializer.FromXMLFile<AlgrithmParams>(ofd.FileName);
                }
                catch (Exception)
                {
                    MessageBox.Show(string.Format("文件格式不正确，请检查\n{0}", ofd.FileName), "选取反演参数配置文件", MessageBoxButton.OK);
                    return;
                }
                CPFFileName = ofd.FileName;
            }
        }
        //新建CPF 空白
        private void btnCreateBlank_Click(object sender, RoutedEventArgs e)
        {
            CreateCPFDlg creator = new CreateCPFDlg();
            creator.Owner = this;
            creator.ShowDialog();
            // A null FileName from CreateCPFDlg means nothing was saved, so the previous path is
            // kept.
            if (creator.FileName != null) CPFFileName = creator.FileName;
        }

        private void btnCreateDefault_Click(object sender, RoutedEventArgs e)
        {
            CreateCPFDlg creator = new CreateCPFDlg();
            // Starts the new file from DefaultParams; Loaded disables this button when
            // DefaultParams is null.
            creator.Params = this.DefaultParams;
            creator.Owner = this;
            creator.ShowDialog();
            if (creator.FileName != null) CPFFileName = creator.FileName;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            CreateCPFDlg editor = new CreateCPFDlg();
            editor.FileName = CPFFileName;
            editor.Owner = this;
            editor.ShowDialog();
            // Assigned without a null check, so whatever FileName the editor ends with, including
            // null, replaces CPFFileName.
            CPFFileName = editor.FileName;
        }

        private void enableDefaultParams_Click(object sender, RoutedEventArgs e)
        {
            UseDefaultParam = enableDefaultParams.IsChecked.Value;
        }

        private void disableDefaultParams_Click(object sender, RoutedEventArgs e)
        {
            // Reads enableDefaultParams rather than the clicked button, so both handlers set
            // UseDefaultParam from the same source.
            UseDefaultParam = enableDefaultParams.IsChecked.Value;
        }

        private void cbSetDefaultExtMethod_Checked(object sender, RoutedEventArgs e)
        {
            SetDefaultExtMethod = true;
        }

        private void cbSetDefaultExtMethod_Unchecked(object sender, RoutedEventArgs e)
        {
            SetDefaultExtMethod = false;
        }

        /// <summary>
        /// SyncParams follows the checkbox. The box can be toggled only when DefaultParams was
        /// non-null on Loaded, and it is shown only when EnableSyncParams is true.
        /// </summary>
        private void cbSyncParams_Checked(object sender, RoutedEventArgs e)
        {
            SyncParams = true;
        }

        private void cbSyncParams_Unchecked(object sender, RoutedEventArgs e)
        {
            SyncParams = false;
        }
        #endregion



    }


}
