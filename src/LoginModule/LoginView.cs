/*
 * Exposes the sign-in panel's designer-created controls through read-only properties, so code
 * outside the control can wire the buttons, read the entered values and drive the progress bar.
 */
namespace PulsarNetUpdater.LoginModule
{
    public partial class LoginView : DevExpress.XtraEditors.XtraUserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        public DevExpress.Utils.Layout.StackPanel StackPanel => stackPanel;
        public DevExpress.XtraEditors.SimpleButton AcceptButton => btnLogIn;
        public DevExpress.XtraEditors.SimpleButton CancelButton => btnCancel;
        /// <summary>
        /// The box upper-cases typed characters, so the user name read through this property
        /// arrives in upper case.
        /// </summary>
        public DevExpress.XtraEditors.TextEdit UserNameTextEdit => teLogin;
        public DevExpress.XtraEditors.TextEdit PasswordTextEdit => tePassword;
        public DevExpress.XtraEditors.ImageComboBoxEdit DataSourceCombo => cbDataSource;
        public DevExpress.XtraEditors.ProgressBarControl ProgressBarControl => progressBarControl1;
    }
}
