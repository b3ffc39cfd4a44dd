/*
 * Picks one mode from the raw command-line arguments before any host starts. "-cc=" tests an
 * Oracle connection and exits with Success or Fail. "-updateOld=" and "-update=" copy the running
 * executable over a target file and restart it. Without these, a generic host runs the Windows
 * Forms window. The checks run in that order and the first one that matches returns, so each
 * launch runs a single mode. The host registers the parsed AppParams and the update services as
 * singletons.
 */
using PulsarLauncherMini;
using PulsarNetUpdater.LoginModule;
using PulsarNetUpdater.SelfUpdateService;
using PulsarNetUpdater.TNSReaderService;
using PulsarNetUpdater.WinformsHostedService;
using System.CommandLine;
using System.Diagnostics;
using Devart.Data.Oracle;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PulsarNetUpdater;

internal static class Program
{
    internal static async Task<int> Main()
    {
        // Index 0 holds the executable path, which is why later code skips it with args[1..].
        var args = Environment.GetCommandLineArgs();

        //Check if the connection is valid
        var connArg = args.FirstOrDefault(w => w.Contains('=') && "-cc".Equals(w[..w.IndexOf("=")].Trim(), StringComparison.OrdinalIgnoreCase));
        // A match needs "-cc", in any case and with spaces trimmed, before the first '='. The
        // value after '=' goes to OracleUtils.SplitDataSource, and the test runs only when that
        // call succeeds.
        if (connArg?.Length > 0)
        {
            // RemoveEmptyEntries plus the Length == 2 check means an empty value, or one
            // containing another '=', is skipped and falls through to the next mode.
            var connArgs = connArg.Split('=', StringSplitOptions.RemoveEmptyEntries);
            if (connArgs?.Length == 2)
            {
                if (OracleUtils.SplitDataSource(connArgs[1].Trim(), out string? host, out int port, out string? serviceName))
                {
                    var connStr = new OracleConnectionStringBuilder
                    {
                        UserId = "PULSAR_UPDATE",
                        Password = "YOUR_PASSWORD",
                        Server = host,
                        Port = port,
                        ServiceName = serviceName,
                        Direct = true,
                        LicenseKey = "YOUR_LICENSE_KEY"
                    };

                    try
                    {
                        using OracleConnection conn = new OracleConnection(connStr.ConnectionString);
                        // Gives up after five seconds. A timeout or any connection error surfaces
                        // from Wait as an exception and maps to Fail.
                        CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                        conn.OpenAsync(cts.Token).Wait();
                        return (int)ExitCodes.Success;
                    }
                    catch (Exception)
                    {
                        return (int)ExitCodes.Fail;
                    }
                }
            }
        }

        //Close instance and copy con .new extension
        var updateOld = args.FirstOrDefault(w => w.Contains('=') && "-updateOld".Equals(w[..w.IndexOf("=")].Trim(), StringComparison.OrdinalIgnoreCase));
        // Polls every 500 ms until no running process has an executable path equal to the target,
        // then waits another 500 ms before overwriting it.
        if (updateOld?.Length > 0)
        {
            var updateArgs = updateOld.Split('=', StringSplitOptions.RemoveEmptyEntries);
            if (updateArgs?.Length == 2)
            {
                var fileName = updateArgs[1].Trim();
                while (GetProcessesLockingFile(fileName).Length != 0)
                {
                    await Task.Delay(500);
                }
                await Task.Delay(500);
                var destFilename = fileName + ".new";
                // Copies the running executable to "<target>.new", e.g. C:\app\x.exe.new, and
                // File.Replace then moves it over the target. A null backup name means the old
                // file is not kept.
                File.Copy(Environment.ProcessPath!, destFilename, true);
                File.Replace(destFilename, fileName, null);
                // Restarts the replaced target through the shell with no arguments.
                Process.Start(new ProcessStartInfo
                {
                    FileName = fileName,
                    WorkingDirectory = Path.GetDirectoryName(fileName),
                    UseShellExecute = true
                });
                return (int)ExitCodes.Success;
            }
        }

        //Close instance and copy con .new extension
        var updateArg = args.FirstOrDefault(w => w.StartsWith("-update=", StringComparison.OrdinalIgnoreCase));
        // Unlike -updateOld, this mode finds candidates by process name and waits for each other
        // instance whose main module path equals the target.
        if (updateArg?.Length > 0)
        {
            var updateArgs = updateArg.Split('=', StringSplitOptions.RemoveEmptyEntries);
            if (updateArgs?.Length == 2)
            {
                var fileName = updateArgs[1].Trim();
                foreach (Process prc in GetProcessesByFileName(fileName))
                {
                    if (prc.Id != Environment.ProcessId)
                    {
                        try
                        {
                            // Reading MainModule can throw for processes that cannot be inspected;
                            // the catch waits on those too. An empty module path skips the
                            // comparison, so that process is still waited on.
                            var prcFName = prc.MainModule?.FileName;
                            if (prcFName?.Length > 0)
                            {
                                FileInfo prcFInfo = new FileInfo(prcFName);
                                FileInfo fInfo = new FileInfo(fileName);
                                // Full paths are compared ignoring case, as Windows paths are.
                                if (!string.Equals(prcFInfo.FullName, fInfo.FullName, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                            }
                            await prc.WaitForExitAsync();
                        }
                        catch (Exception)
                        {
                            try
                            {
                                await prc.WaitForExitAsync();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                await Task.Delay(500);
                var destFilename = fileName + ".new";
                File.Copy(Environment.ProcessPath!, destFilename, true);
                File.Replace(destFilename, fileName, null);
                List<string> forwardedArgs = [];
                // Forwards the remaining arguments without the -update one, as an argument list;
                // e.g. "-update=C:\a.exe -d PROD -y" relaunches the target with "-d PROD -y".
                foreach (var arg in args[1..])
                {
                    if (!arg.StartsWith("-update=", StringComparison.OrdinalIgnoreCase))
                    {
                        forwardedArgs.Add(arg);
                    }
                }
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    WorkingDirectory = Path.GetDirectoryName(fileName),
                    UseShellExecute = true
                };
                forwardedArgs.ForEach(startInfo.ArgumentList.Add);
                Process.Start(startInfo);
                return (int)ExitCodes.Success;
            }
        }

        // Reached only when no maintenance mode matched. The exit code is Success once the host
        // stops.
        await CreateHostBuilder().Build().RunAsync().ConfigureAwait(false);
        return (int)ExitCodes.Success;
    }


    public static IHostBuilder CreateHostBuilder()
    {
        return Host.CreateDefaultBuilder().ConfigureHostBuilder().UseWindowsForms<Form1>();
    }

    public static IHostBuilder ConfigureHostBuilder(this IHostBuilder host)
    {
        host.ConfigureServices(services =>
        {
            // Arguments are parsed once, at registration, so every consumer shares the values read
            // at startup.
            services.AddSingleton(ParseAppParams());

            services.AddSingleton<ITnsReaderService, OracleHomesReader>();
            // Transient, so each resolution gets a new LoginViewModel; the other services are
            // shared singletons.
            services.AddTransient<LoginViewModel>();
            services.AddSingleton<PulsarAppUpdateService>();
            services.AddSingleton<SimpleSelfUpdateService>();
        });

        return host;
    }

    public static AppParams ParseAppParams()
    {
        var databaseOption = new Option<string>("--databaseName", "-d")
        {
            Required = false,
            Description = "The name of the database",
        };
        var appOption = new Option<string>("--appName", "-a")
        {
            Required = false,
            Description = "The name of the application"
        };
        // Arity zero makes this a bare flag: "-y" alone sets it to true.
        var autoAcceptOption = new Option<bool>("--autoAccept", "-y")
        {
            Description = "Skip the form if database and app are passed",
            Arity = ArgumentArity.Zero
        };

        var rootCommand = new RootCommand
            ("Pulsar Net Updater is a utility tool designed to integrate with Pulsar ERP software. " +
            "It connects to a specified Pulsar ERP database, checks for available software or library updates, downloads the required files, extracts any archives, and finally launches the main application.");

        rootCommand.Add(databaseOption);
        rootCommand.Add(appOption);
        rootCommand.Add(autoAcceptOption);

        var args = Environment.GetCommandLineArgs();

        // Parsing does not invoke the command. Options left out yield empty strings and false.
        var result = rootCommand.Parse(args[1..]);

        return new AppParams
        {
            DefaultDatabaseName = result.GetValue(databaseOption) ?? string.Empty,
            DefaultAppName = result.GetValue(appOption) ?? string.Empty,
            AutoAccept = result.GetValue(autoAcceptOption)
        };
    }

    /// <summary>
    /// Snapshot of the Win32_Process fields read in GetProcessesLockingFile.
    /// </summary>
    public record ProcessInfo
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string ExecutablePath { get; set; } = string.Empty;
    }

    /// <summary>
    /// Get's the currently running processes
    /// who are locking a specific file
    /// </summary>
    /// <param name="filePath">File path to check for a lock</param>
    public static ProcessInfo[] GetProcessesLockingFile(string filePath)
    {
        // Queries WMI through System.Management. A missing ExecutablePath formats to "", so
        // processes without a readable path are dropped.
        using var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessId, Name, ExecutablePath FROM Win32_Process");
        using var processObjects = searcher.Get();
        ProcessInfo[] processList = processObjects
                                    .OfType<System.Management.ManagementObject>()
                                    .Select(w =>
                                    {
                                        using (w)
                                            return new ProcessInfo
                                            {
                                                Id = Convert.ToInt32(w["ProcessId"]),
                                                Name = $"{w["Name"]}",
                                                ExecutablePath = $"{w["ExecutablePath"]}"
                                            };
                                    })
                                    .Where(w => !string.IsNullOrWhiteSpace(w.ExecutablePath))
                                    .ToArray();

        System.Collections.Concurrent.ConcurrentBag<ProcessInfo> processes = [];

        System.Collections.Concurrent.ConcurrentDictionary<int, Exception> failed = [];

        // Keeps processes whose executable path equals filePath, ignoring case. A file therefore
        // counts as locked while something is running from it, and a relative or differently
        // written path will not match.
        Parallel.ForEach(processList.Where(w => !failed.ContainsKey(w.Id)), process =>
        {
            try
            {
                if (process.ExecutablePath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    processes.Add(process);
                }
            }
            catch (Exception ex)
            {
                failed.TryAdd(process.Id, ex);
            }
        });

        // The order varies between calls because results come from parallel workers.
        return processes.ToArray();
    }

    public static Process[] GetProcessesByFileName(string fileName)
    {
        // Uses the name without extension, e.g. "C:\app\Client.exe" becomes "Client". It matches
        // processes with that name in any folder, which is why the caller checks the full path.
        return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileName));
    }
}
