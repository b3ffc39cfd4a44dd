/*
 * Modal progress dialog of the update and connection checks. Values may be set from any thread;
 * they reach the controls on the dialog's own thread. Counts are long (byte counts pass int's
 * range) and are scaled onto the bar.
 */
using System.Drawing;
using System.Windows.Forms;
using PulsarNetUpdater.WinformsHostedService;

namespace PulsarNetUpdater;

public class UpdateProgressForm : Form
{
    private const int BarScale = 1000;

    private readonly Label titleLabel = new() { Dock = DockStyle.Top, Height = 32, TextAlign = ContentAlignment.MiddleLeft };
    private readonly Label barLabel = new() { Dock = DockStyle.Top, Height = 24 };
    private readonly ProgressBar progressBar = new() { Dock = DockStyle.Top, Height = 20, Maximum = BarScale };

    private string titleText = string.Empty;
    private string progressBarText = string.Empty;
    private long maximum;
    private long currentProgress;

    public UpdateProgressForm()
    {
        Text = "Pulsar";
        ClientSize = new Size(420, 100);
        Padding = new Padding(12);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        ControlBox = false;
        Controls.Add(progressBar);
        Controls.Add(barLabel);
        Controls.Add(titleLabel);
    }

    public string TitleText { get => titleText; set { titleText = value; Synchronize(); } }

    public string ProgressBarText { get => progressBarText; set { progressBarText = value; Synchronize(); } }

    public long Maximum { get => maximum; set { maximum = value; Synchronize(); } }

    public long CurrentProgress { get => currentProgress; set { currentProgress = value; Synchronize(); } }

    /// <summary>
    /// Shows the current values at once.
    /// </summary>
    public void Synchronize() => this.OnOwnThread(() =>
    {
        titleLabel.Text = titleText;
        barLabel.Text = progressBarText;
        progressBar.Value = maximum > 0 ? (int)(Math.Min(Math.Max(currentProgress, 0), maximum) * BarScale / maximum) : 0;
        Update();
    });

    /// <summary>
    /// Shows the bar full, waits a moment and closes the dialog.
    /// </summary>
    public async Task FinishAndClose(CancellationToken token)
    {
        this.OnOwnThread(() => progressBar.Value = BarScale);
        await Task.Delay(300, token);
        this.OnOwnThread(Close);
    }
}
