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

    /// <summary>
    /// The built program beside the tests (xunit runs the tests from a shadow copy).
    /// </summary>
    public static string ProgramPath { get; } = Path.Combine(
        Path.GetDirectoryName(new Uri(typeof(TestSupport).Assembly.CodeBase).LocalPath)!, "PulsarNetUpdater.exe");

    public static string ProgramDirectory => Path.GetDirectoryName(ProgramPath)!;

    public static byte[] SeededFile(string fileName) => File.ReadAllBytes(Path.Combine(typeof(TestSupport).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "SeedPath").Value!, fileName));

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

    /// <summary>
    /// Copies the built program with everything beside it.
    /// </summary>
    public static void CopyProgramTo(string directory)
    {
        Directory.CreateDirectory(directory);
        foreach (var file in Directory.GetFiles(ProgramDirectory))
        {
            File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
        }
    }

    /// <summary>
    /// Waits up to that many seconds for the condition.
    /// </summary>
    public static bool WaitUntil(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Thread.Sleep(250);
        }
        return true;
    }

    /// <summary>
    /// Ends every process that runs from the file, as the WMI query of -updateOld= sees them.
    /// </summary>
    public static void KillProcessesOf(string path)
    {
        foreach (var info in Program.GetProcessesLockingFile(path))
        {
            try { Process.GetProcessById(info.Id).Kill(); } catch (ArgumentException) { }
        }
    }

    public static string NewTempDirectory()
    {
        var path = Path.Combine(Path.GetTempPath(), "pulsar-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
