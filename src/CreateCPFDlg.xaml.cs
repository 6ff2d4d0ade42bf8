using LidarWare.Tools;
using System.Windows;

namespace FluxUI.Common
{
    /// <summary>
    /// CreateCPFDlg.xaml 的交互逻辑
    /// </summary>
    public partial class CreateCPFDlg : Window
    {
        public CreateCPFDlg()
        {
            InitializeComponent();
            this.Loaded += CreateCPFDlg_Loaded;
        }

        #region public properties

        /// <summary>
        /// The .cpf file to edit. After the dialog it names the file written, and it stays as it
        /// was when nothing was written.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The parameters a new file starts from; a blank set when none are given.
        /// </summary>
        public AlgrithmParams Params { get; set; }

        #endregion

        void CreateCPFDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Editing starts from the file's own parameters.
            if (!string.IsNullOrEmpty(FileName))
                Params = Serializer.FromXMLFile<AlgrithmParams>(FileName);
            if (Params == null)
                Params = new AlgrithmParams();
            tbxFileName.Text = FileName;
        }

        #region 事件处理

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = "cpf";
            sfd.Filter = "反演参数配置文件|*.cpf";
            if (sfd.ShowDialog() == true)
                tbxFileName.Text = sfd.FileName;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // With no file named, the file picker opens; if it is cancelled nothing is written.
            if (string.IsNullOrEmpty(tbxFileName.Text))
                btnSelectFile_Click(null, null);
            if (string.IsNullOrEmpty(tbxFileName.Text))
                return;
            Serializer.ToXMLFile<AlgrithmParams>(Params, tbxFileName.Text);
            FileName = tbxFileName.Text;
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
