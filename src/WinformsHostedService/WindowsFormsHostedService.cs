/*
 * Runs a Windows Forms window as part of a generic host: the window gets a UI thread of its own
 * (Main is async), its closing stops the host, and the host's stopping closes the window.
 */
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PulsarNetUpdater.WinformsHostedService;

public static class WindowsFormsHostBuilderExtensions
{
    public static IHostBuilder UseWindowsForms<TForm>(this IHostBuilder host) where TForm : Form
    {
        return host.ConfigureServices(services =>
        {
            services.AddSingleton<TForm>();
            services.AddHostedService<WindowsFormsHostedService<TForm>>();
        });
    }
}

public class WindowsFormsHostedService<TForm>(IServiceProvider services, IHostApplicationLifetime lifetime) : IHostedService
    where TForm : Form
{
    private readonly TaskCompletionSource<bool> _loopEnded = new();
    private TForm? _form;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var thread = new Thread(() =>
        {
            try
            {
                Application.EnableVisualStyles();
                _form = services.GetRequiredService<TForm>();
                Application.Run(_form);
            }
            finally
            {
                // The loop ends when the window closes or Application.ExitThread is called.
                _loopEnded.TrySetResult(true);
                lifetime.StopApplication();
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs when the host stops (OnCancel and OnAcceptAsync call StopApplication).
    /// </summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (_form is { IsHandleCreated: true } form)
        {
            form.OnOwnThread(form.Close);
        }
        await Task.WhenAny(_loopEnded.Task, Task.Delay(Timeout.Infinite, cancellationToken));
    }
}

public static class ControlThreadExtensions
{
    /// <summary>
    /// Runs the action on the thread that owns the control, at once when that is this thread;
    /// nothing happens once the control is disposed.
    /// </summary>
    public static void OnOwnThread(this Control control, Action action)
    {
        if (control.IsDisposed)
            return;
        if (control.InvokeRequired)
            control.BeginInvoke(action);
        else
            action();
    }
}
