/*
 * The sign-in window. It shows a LoginView filling the window, adds the application list, Accept
 * and the data-source check to its panel, and keeps the view and LoginViewModel in step: the
 * user's input goes to the view model, and the view model's changes show in the controls.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using PulsarNetUpdater.LoginModule;
using PulsarNetUpdater.WinformsHostedService;

namespace PulsarNetUpdater;

public class Form1: Form
{
    private readonly LoginViewModel viewModel;
    // Set while the window copies view-model values into the controls, so that those copies are
    // not taken for the user's picks.
    private bool showingViewModel;

    public Form1(LoginViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        BindViewModel();
    }
    protected override void Dispose(bool disposing)
    {
        // Disposes the container only on explicit disposal, not from a finalizer.
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the controls and places the Application label and combo directly after the
    /// data-source combo in the view's stack panel. Add puts both at the end, then SetChildIndex
    /// moves them to the combo's index plus one and plus two. For example, with the data-source
    /// combo at 3, the label goes to 4 and the combo to 5, and the controls that were after the
    /// combo shift down. Accept and Check data sources stay last. This must run before
    /// BindViewModel, which hooks events on these controls.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.loginView = new LoginView();
        this.labelApplication = new LabelControl();
        this.cbApplication = new ImageComboBoxEdit();
        this.btnAccept = new SimpleButton();
        this.btnCheckDataSources = new SimpleButton();
        this.labelApplication.Text = "Application";
        this.labelApplication.Size = new System.Drawing.Size(214, 17);
        this.labelApplication.Appearance.FontSizeDelta = 2;
        this.labelApplication.AutoSizeMode = LabelAutoSizeMode.Vertical;
        this.cbApplication.Size = new System.Drawing.Size(214, 26);
        this.cbApplication.Properties.Appearance.FontSizeDelta = 4;
        this.btnAccept.Text = "Accept";
        this.btnAccept.Size = new System.Drawing.Size(214, 26);
        this.btnCheckDataSources.Text = "Check data sources";
        this.btnCheckDataSources.Size = new System.Drawing.Size(214, 26);
        var stackPanel = this.loginView.StackPanel;
        var dataSourceIndex = stackPanel.Controls.GetChildIndex(this.loginView.DataSourceCombo);
        stackPanel.Controls.Add(this.labelApplication);
        stackPanel.Controls.Add(this.cbApplication);
        stackPanel.Controls.SetChildIndex(this.labelApplication, dataSourceIndex + 1);
        stackPanel.Controls.SetChildIndex(this.cbApplication, dataSourceIndex + 2);
        stackPanel.Controls.Add(this.btnAccept);
        stackPanel.Controls.Add(this.btnCheckDataSources);
        this.loginView.Dock = DockStyle.Fill;
        this.Controls.Add(this.loginView);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(365, 680);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Form1";

    }

    /// <summary>
    /// Text edits push every change to the view model without checking showingViewModel. The two
    /// combos do check it, so a value the window copies in from the view model is not saved back or
    /// reloaded as if the user had picked it.
    /// </summary>
    private void BindViewModel()
    {
        var view = this.loginView;
        view.UserNameTextEdit.TextChanged += (s, e) =>
        {
            viewModel.UserName = view.UserNameTextEdit.Text;
            RefreshCanLogin();
        };
        view.PasswordTextEdit.TextChanged += (s, e) =>
        {
            viewModel.Password = view.PasswordTextEdit.Text;
            RefreshCanLogin();
        };
        // A picked data source is stored and saved first, and only then is the application list
        // reloaded for it.
        view.DataSourceCombo.EditValueChanged += async (s, e) =>
        {
            if (showingViewModel) return;
            viewModel.DataSource = view.DataSourceCombo.EditValue as string;
            viewModel.SaveDataSource();
            await viewModel.OnLoadApplicationsAsync();
        };
        cbApplication.EditValueChanged += (s, e) =>
        {
            if (showingViewModel) return;
            viewModel.Application = cbApplication.EditValue as string;
            viewModel.SaveAppName();
        };
        view.AcceptButton.Click += (s, e) => viewModel.LoginCommand.Execute(null);
        view.CancelButton.Click += (s, e) => viewModel.CancelCommand.Execute(null);
        btnAccept.Click += (s, e) => viewModel.AcceptCommand.Execute(null);
        btnCheckDataSources.Click += (s, e) => viewModel.CheckDataSourcesCommand.Execute(null);
        // These handlers go through OnOwnThread, so the view model may raise its events from any
        // thread.
        viewModel.AcceptCommand.CanExecuteChanged += (s, e) => this.OnOwnThread(() => btnAccept.Enabled = viewModel.AcceptCommand.CanExecute(null));
        viewModel.LoginCommand.CanExecuteChanged += (s, e) => this.OnOwnThread(() => view.AcceptButton.Enabled = viewModel.LoginCommand.CanExecute(null));
        viewModel.PropertyChanged += (s, e) => this.OnOwnThread(() => ShowViewModel(e.PropertyName));
        // The events only report later changes, so the starting states are read here once.
        btnAccept.Enabled = viewModel.AcceptCommand.CanExecute(null);
        view.AcceptButton.Enabled = viewModel.LoginCommand.CanExecute(null);
        cbApplication.Enabled = viewModel.ApplicationEnabled;
        // Loading starts only once the window is on screen.
        Shown += async (s, e) => await OnShownAsync();
    }

    /// <summary>
    /// Runs the self-update check first and then loads the data. Writing the user name into the
    /// text box raises TextChanged, which copies it back and refreshes CanLogin. Auto-accept needs
    /// -y, non-empty -d and -a values, and an Accept command that can execute.
    /// </summary>
    private async Task OnShownAsync()
    {
        await viewModel.OnCheckSelfUpdate();
        await viewModel.LoadDataAsync();
        loginView.UserNameTextEdit.Text = viewModel.UserName ?? string.Empty;
        var appParams = viewModel.AppParams;
        if (appParams.AutoAccept && appParams.DefaultDatabaseName.Length > 0 && appParams.DefaultAppName.Length > 0
            && viewModel.AcceptCommand.CanExecute(null))
        {
            viewModel.AcceptCommand.Execute(null);
        }
    }

    /// <summary>
    /// Copies the changed view-model value into its control.
    /// </summary>
    private void ShowViewModel(string? propertyName)
    {
        // The finally clears the flag even if a control throws; otherwise the combos would ignore
        // every later pick by the user.
        showingViewModel = true;
        try
        {
            switch (propertyName)
            {
                // Refilling clears the items and selects again, which can raise EditValueChanged;
                // the flag keeps that from being saved.
                case nameof(LoginViewModel.DataSourceItemsSource):
                    FillCombo(loginView.DataSourceCombo, viewModel.DataSourceItemsSource.Keys, viewModel.DataSource);
                    break;
                // The data source is one of the three inputs to login, so CanLogin is checked
                // again.
                case nameof(LoginViewModel.DataSource):
                    loginView.DataSourceCombo.EditValue = viewModel.DataSource;
                    RefreshCanLogin();
                    break;
                case nameof(LoginViewModel.ApplicationItemsSource):
                    // Each application is listed by NAZWA_APLIK, which is both its text and its
                    // value, so EditValue is the name string.
                    FillCombo(cbApplication, viewModel.ApplicationItemsSource.Select(w => w.NAZWA_APLIK), viewModel.Application);
                    break;
                case nameof(LoginViewModel.Application):
                    cbApplication.EditValue = viewModel.Application;
                    break;
                case nameof(LoginViewModel.ApplicationEnabled):
                    cbApplication.Enabled = viewModel.ApplicationEnabled;
                    break;
                case nameof(LoginViewModel.Password):
                    // Writing the same text again would raise TextChanged and push the value back,
                    // so the box is only set when it differs.
                    if (loginView.PasswordTextEdit.Text != viewModel.Password)
                        loginView.PasswordTextEdit.Text = viewModel.Password;
                    break;
                case nameof(LoginViewModel.ProgressMaximum):
                    loginView.ProgressBarControl.Properties.Maximum = viewModel.ProgressMaximum;
                    break;
                case nameof(LoginViewModel.CurrentProgress):
                    loginView.ProgressBarControl.Position = viewModel.CurrentProgress;
                    break;
            }
        }
        finally
        {
            showingViewModel = false;
        }
    }

    private static void FillCombo(ImageComboBoxEdit combo, IEnumerable<string> values, string? selected)
    {
        combo.Properties.Items.Clear();
        foreach (var value in values)
        {
            combo.Properties.Items.Add(new ImageComboBoxItem(value, value));
        }
        // The selection is set after the items exist, because EditValue is matched against them.
        combo.EditValue = selected;
    }

    /// <summary>
    /// Log in needs a user name, a password and a data source.
    /// </summary>
    private void RefreshCanLogin()
    {
        // CanLogin is true only when all three values are non-empty. For example, user "a", an
        // empty password and data source "X" give false. The notify then updates the view's
        // AcceptButton through the handler bound in BindViewModel.
        viewModel.CanLogin = !string.IsNullOrEmpty(viewModel.UserName) && !string.IsNullOrEmpty(viewModel.Password)
            && !string.IsNullOrEmpty(viewModel.DataSource);
        viewModel.LoginCommand.NotifyCanExecuteChanged();
    }

    private System.ComponentModel.IContainer? components;
    private LoginView loginView = null!;
    private LabelControl labelApplication = null!;
    private ImageComboBoxEdit cbApplication = null!;
    private SimpleButton btnAccept = null!;
    private SimpleButton btnCheckDataSources = null!;
}
