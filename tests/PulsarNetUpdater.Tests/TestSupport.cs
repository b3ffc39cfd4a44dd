/*
 * What the tests share: the stand-in database's data sources, the built program, and a clean
 * user registry. The tests share the registry, the database and the display, so they run one at
 * a time.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using PulsarNetUpdater.LoginModule;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PulsarNetUpdater.Tests;

internal static class TestSupport
{
    // Data-source keys of the two entries of the tnsnames.ora beside the built program.
    public const string Reachable = "LOCALHOST:1521/PULSAR#PULSAR";
    public const string Unreachable = "LOCALHOST:1529/PULSAR#OFFLINE";

    public static string ProgramPath { get; } = Path.GetFullPath(typeof(TestSupport).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramPath").Value!);

    public static string AppData { get; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    public static void ResetUserRegistry() => Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Pulsar", false);

    /// <summary>
    /// A view model from the services that Program registers, with these start options.
    /// </summary>
    public static LoginViewModel CreateViewModel(AppParams appParams)
    {
        var host = Host.CreateDefaultBuilder().ConfigureHostBuilder()
            .ConfigureServices(services => services.AddSingleton(appParams))
            .Build();
        return host.Services.GetRequiredService<LoginViewModel>();
    }

    public static Process StartProgram(string programPath, params string[] args)
    {
        return Process.Start(new ProcessStartInfo
        {
            FileName = programPath,
            Arguments = string.Join(" ", args.Select(a => $"\"{a}\"")),
            UseShellExecute = false,
        })!;
    }

    /// <summary>
    /// Runs the program to its end and gives its exit code.
    /// </summary>
    public static int RunProgram(TimeSpan timeout, params string[] args)
    {
        using var process = StartProgram(ProgramPath, args);
        if (!process.WaitForExit((int)timeout.TotalMilliseconds))
        {
            process.Kill();
            throw new TimeoutException($"{string.Join(" ", args)} did not end");
        }
        return process.ExitCode;
    }

    public static string NewTempDirectory()
    {
        var path = Path.Combine(Path.GetTempPath(), "pulsar-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
