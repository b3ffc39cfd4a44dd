namespace PulsarNetUpdater.LoginModule
{
    partial class LoginView
    {
        /// <summary> 
        /// Wymagana zmienna projektanta.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Wyczyść wszystkie używane zasoby.
        /// </summary>
        /// <param name="disposing">true, jeżeli zarządzane zasoby powinny zostać zwolnione; false w przeciwnym wypadku.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod generowany przez Projektanta składników

        /// <summary> 
        /// Metoda wymagana do obsługi projektanta — nie należy modyfikować 
        /// zawartość tej metody z edytorem kodu.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginView));
            stackPanel = new DevExpress.Utils.Layout.StackPanel();
            svgImageBox1 = new DevExpress.XtraEditors.SvgImageBox();
            labelCaption = new DevExpress.XtraEditors.LabelControl();
            labelLogin = new DevExpress.XtraEditors.LabelControl();
            teLogin = new DevExpress.XtraEditors.TextEdit();
            labelPassword = new DevExpress.XtraEditors.LabelControl();
            tePassword = new DevExpress.XtraEditors.TextEdit();
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            cbDataSource = new DevExpress.XtraEditors.ImageComboBoxEdit();
            buttonStackPanel = new DevExpress.Utils.Layout.StackPanel();
            btnCancel = new DevExpress.XtraEditors.SimpleButton();
            btnLogIn = new DevExpress.XtraEditors.SimpleButton();
            progressBarControl1 = new DevExpress.XtraEditors.ProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)stackPanel).BeginInit();
            stackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)svgImageBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)teLogin.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)tePassword.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cbDataSource.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)buttonStackPanel).BeginInit();
            buttonStackPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)progressBarControl1.Properties).BeginInit();
            SuspendLayout();
            // 
            // stackPanel
            // 
            stackPanel.Controls.Add(svgImageBox1);
            stackPanel.Controls.Add(labelCaption);
            stackPanel.Controls.Add(labelLogin);
            stackPanel.Controls.Add(teLogin);
            stackPanel.Controls.Add(labelPassword);
            stackPanel.Controls.Add(tePassword);
            stackPanel.Controls.Add(labelControl1);
            stackPanel.Controls.Add(cbDataSource);
            stackPanel.Controls.Add(progressBarControl1);
            stackPanel.Controls.Add(buttonStackPanel);
            stackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            stackPanel.LayoutDirection = DevExpress.Utils.Layout.StackPanelLayoutDirection.TopDown;
            stackPanel.Location = new System.Drawing.Point(0, 0);
            stackPanel.Name = "stackPanel";
            stackPanel.Size = new System.Drawing.Size(365, 529);
            stackPanel.TabIndex = 0;
            stackPanel.UseSkinIndents = true;
            // 
            // svgImageBox1
            // 
            svgImageBox1.Location = new System.Drawing.Point(122, 43);
            svgImageBox1.Margin = new System.Windows.Forms.Padding(3, 33, 3, 33);
            svgImageBox1.Name = "svgImageBox1";
            svgImageBox1.Size = new System.Drawing.Size(120, 120);
            svgImageBox1.SizeMode = DevExpress.XtraEditors.SvgImageSizeMode.Squeeze;
            svgImageBox1.SvgImage = (DevExpress.Utils.Svg.SvgImage)resources.GetObject("svgImageBox1.SvgImage");
            svgImageBox1.TabIndex = 8;
            svgImageBox1.Text = "svgImageBox1";
            // 
            // labelCaption
            // 
            labelCaption.Appearance.FontSizeDelta = 8;
            labelCaption.Appearance.Options.UseFont = true;
            labelCaption.Location = new System.Drawing.Point(156, 198);
            labelCaption.Name = "labelCaption";
            labelCaption.Size = new System.Drawing.Size(52, 27);
            labelCaption.TabIndex = 0;
            labelCaption.Text = "Login";
            // 
            // labelLogin
            // 
            labelLogin.Appearance.FontSizeDelta = 2;
            labelLogin.Appearance.Options.UseFont = true;
            labelLogin.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelLogin.Location = new System.Drawing.Point(75, 229);
            labelLogin.Name = "labelLogin";
            labelLogin.Size = new System.Drawing.Size(214, 17);
            labelLogin.TabIndex = 1;
            labelLogin.Text = "UserName";
            // 
            // teLogin
            // 
            teLogin.Location = new System.Drawing.Point(75, 250);
            teLogin.Name = "teLogin";
            teLogin.Properties.Appearance.FontSizeDelta = 4;
            teLogin.Properties.Appearance.Options.UseFont = true;
            teLogin.Properties.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            teLogin.Size = new System.Drawing.Size(214, 26);
            teLogin.TabIndex = 2;
            // 
            // labelPassword
            // 
            labelPassword.Appearance.FontSizeDelta = 2;
            labelPassword.Appearance.Options.UseFont = true;
            labelPassword.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelPassword.Location = new System.Drawing.Point(75, 280);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new System.Drawing.Size(214, 17);
            labelPassword.TabIndex = 3;
            labelPassword.Text = "Password";
            // 
            // tePassword
            // 
            tePassword.Location = new System.Drawing.Point(75, 301);
            tePassword.Name = "tePassword";
            tePassword.Properties.Appearance.FontSizeDelta = 4;
            tePassword.Properties.Appearance.Options.UseFont = true;
            tePassword.Properties.UseSystemPasswordChar = true;
            tePassword.Size = new System.Drawing.Size(214, 26);
            tePassword.TabIndex = 4;
            // 
            // labelControl1
            // 
            labelControl1.Appearance.FontSizeDelta = 2;
            labelControl1.Appearance.Options.UseFont = true;
            labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelControl1.Location = new System.Drawing.Point(75, 331);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(214, 17);
            labelControl1.TabIndex = 3;
            labelControl1.Text = "Data Source";
            // 
            // cbDataSource
            // 
            cbDataSource.Location = new System.Drawing.Point(75, 352);
            cbDataSource.Name = "cbDataSource";
            cbDataSource.Properties.Appearance.FontSizeDelta = 4;
            cbDataSource.Properties.Appearance.Options.UseFont = true;
            cbDataSource.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            cbDataSource.Size = new System.Drawing.Size(214, 26);
            cbDataSource.TabIndex = 7;
            // 
            // buttonStackPanel
            // 
            buttonStackPanel.Controls.Add(btnCancel);
            buttonStackPanel.Controls.Add(btnLogIn);
            buttonStackPanel.Location = new System.Drawing.Point(62, 396);
            buttonStackPanel.Name = "buttonStackPanel";
            buttonStackPanel.Size = new System.Drawing.Size(240, 109);
            buttonStackPanel.TabIndex = 6;
            buttonStackPanel.UseSkinIndents = true;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(13, 41);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(105, 26);
            buttonStackPanel.SetStretched(btnCancel, true);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            // 
            // btnLogIn
            // 
            btnLogIn.Location = new System.Drawing.Point(122, 41);
            btnLogIn.Name = "btnLogIn";
            btnLogIn.Size = new System.Drawing.Size(105, 26);
            buttonStackPanel.SetStretched(btnLogIn, true);
            btnLogIn.TabIndex = 1;
            btnLogIn.Text = "Zaloguj";
            // 
            // progressBarControl1
            // 
            progressBarControl1.Location = new System.Drawing.Point(37, 382);
            progressBarControl1.Name = "progressBarControl1";
            progressBarControl1.Size = new System.Drawing.Size(291, 10);
            progressBarControl1.TabIndex = 2;
            // 
            // LoginView
            // 
            Controls.Add(stackPanel);
            MinimumSize = new System.Drawing.Size(365, 397);
            Name = "LoginView";
            Size = new System.Drawing.Size(365, 529);
            ((System.ComponentModel.ISupportInitialize)stackPanel).EndInit();
            stackPanel.ResumeLayout(false);
            stackPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)svgImageBox1).EndInit();
            ((System.ComponentModel.ISupportInitialize)teLogin.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)tePassword.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cbDataSource.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)buttonStackPanel).EndInit();
            buttonStackPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)progressBarControl1.Properties).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private DevExpress.Utils.Layout.StackPanel stackPanel;
        private DevExpress.XtraEditors.LabelControl labelCaption;
        private DevExpress.XtraEditors.TextEdit teLogin;
        private DevExpress.XtraEditors.TextEdit tePassword;
        private DevExpress.XtraEditors.LabelControl labelLogin;
        private DevExpress.XtraEditors.LabelControl labelPassword;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.Utils.Layout.StackPanel buttonStackPanel;
        private DevExpress.XtraEditors.SimpleButton btnLogIn;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ImageComboBoxEdit cbDataSource;
        private DevExpress.XtraEditors.SvgImageBox svgImageBox1;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl1;
    }
}
