/*
 * The program's own update: a newer build of the running executable, waiting under the same file
 * name in the AutoUpdateServiceDownloads\Temp folder, is started in its -update= mode, which
 * replaces this executable once it has ended and starts it again with this run's arguments.
 */
using System.Diagnostics;
using System.Reflection;

namespace PulsarNetUpdater.SelfUpdateService;

public class SimpleSelfUpdateService
{
    /// <summary>
    /// True when the newer build was started, so the caller ends this run.
    /// </summary>
    public Task<bool> CheckUpdate()
    {
        var currentPath = Environment.ProcessPath!;
        var newBuildPath = Path.Combine(PulsarAppUpdateService.EnsureUpdatePathTemp(), Path.GetFileName(currentPath));
        if (!File.Exists(newBuildPath)
            || AssemblyName.GetAssemblyName(newBuildPath).Version <= AssemblyName.GetAssemblyName(currentPath).Version)
        {
            return Task.FromResult(false);
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = newBuildPath,
            WorkingDirectory = Path.GetDirectoryName(newBuildPath),
            UseShellExecute = false
        };
        startInfo.ArgumentList.Add($"-update={currentPath}");
        foreach (var arg in Environment.GetCommandLineArgs()[1..])
        {
            startInfo.ArgumentList.Add(arg);
        }
        Process.Start(startInfo);
        return Task.FromResult(true);
    }
}
