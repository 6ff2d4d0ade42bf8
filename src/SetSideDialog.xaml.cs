using Flux.Data;
using System.Windows;
using System.Windows.Controls;

namespace FluxUI.Common
{
    /// <summary>
    /// SetSideDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetSideDialog : Window
    {
        public SetSideDialog()
        {
            InitializeComponent();
        }

        #region public properties

        /// <summary>
        /// The instrument's location, shown only; set it before the dialog is shown.
        /// </summary>
        public GeoLocation Location { get; set; }

        #endregion

        //侧向角，单位为度
        public double SideAngle
        {
            get { return (double)GetValue(SideAngleProperty); }
            set { SetValue(SideAngleProperty, value); }
        }

        public static readonly DependencyProperty SideAngleProperty =
            DependencyProperty.Register("SideAngle", typeof(double), typeof(SetSideDialog), new FrameworkPropertyMetadata(0.0));

        #region 事件处理

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // The text box writes its value back only when it loses focus, which the default
            // button's Enter key does not cause, so the angle is taken here.
            tbxSideAngle.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
