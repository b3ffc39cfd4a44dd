/*
 * Drives the sign-in window. It fills the data-source list from TNS entries, probes which sources
 * answer (first a TCP port check, then a child process started with -cc=), and loads the
 * application list from the chosen source. The user's choices move through observable properties:
 * RestoreDataSource and RestoreAppName take AppParams overrides or registry values, and
 * CheckAppName then makes sure a listed application is selected. Login syncs program files into a
 * cache folder per service name. It checks cached files by size and MD5, reuses hash-named copies
 * from a shared _downloads folder, and downloads the rest. Accept runs the update service and
 * writes a temp marker file before stopping the host.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dapper;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using PulsarLauncherMini;
using PulsarNetUpdater.Model;
using PulsarNetUpdater.SelfUpdateService;
using PulsarNetUpdater.TNSReaderService;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;

namespace PulsarNetUpdater.LoginModule;

public partial class LoginViewModel : ObservableObject
{
    #region Services
    ITnsReaderService _tnsReaderService;
    IHostApplicationLifetime _hostApplicationLifetime;
    PulsarAppUpdateService _updateService;
    SimpleSelfUpdateService _selfUpdateService;
    AppParams _appParams;
    #endregion

    /// <summary>
    /// The semaphore allows at most ten connection probes at once. _tokenSource is replaced on
    /// every login, so OnCancel cancels the token of the latest login.
    /// </summary>
    public LoginViewModel(
        ITnsReaderService tnsReaderService,
        IHostApplicationLifetime hostApplicationLifetime,
        PulsarAppUpdateService updateService,
        SimpleSelfUpdateService selfUpdateService,
        AppParams appParams
        )
    {
        _tnsReaderService = tnsReaderService;
        _hostApplicationLifetime = hostApplicationLifetime;
        _updateService = updateService;
        _selfUpdateService = selfUpdateService;
        _appParams = appParams;
        _credential = new NetworkCredential();
        _tokenSource = new CancellationTokenSource();
        this.semaphore = new SemaphoreSlim(10);
        PropertyChanged += LoginViewModel_PropertyChanged;
    }

    #region Properties
    public AppParams AppParams => _appParams;

    [ObservableProperty]
    private bool _applicationEnabled = false;

    [ObservableProperty]
    private bool _dataSourceEnabled = false;

    [ObservableProperty]
    private int _currentProgress;

    [ObservableProperty]
    private int _progressMaximum;

    [ObservableProperty]
    private string? _progressMessage;

    /// <summary>
    /// Keyed by TnsEntry.GetId(). DataSource holds one of these keys. The part of the key before
    /// '#' is what ExtractDataSource passes on to connections and to credential value names.
    /// </summary>
    [ObservableProperty]
    private Dictionary<string, TnsEntry> _dataSourceItemsSource;

    /// <summary>
    /// Any change to DataSource or Application makes AcceptCommand re-check CanAccept, which needs
    /// both to be non-empty.
    /// </summary>
    [NotifyCanExecuteChangedFor(nameof(AcceptCommand))]
    [ObservableProperty]
    private string? _dataSource;

    [NotifyCanExecuteChangedFor(nameof(AcceptCommand))]
    [ObservableProperty]
    private string? _application;

    [ObservableProperty]
    private GA_APLIKACJE[] _applicationItemsSource;

    /// <summary>
    /// Restored in RestoreLastLoginData from the stored user@source pair and set by the window's
    /// login box. It also prefixes the registry value name under which the password is stored.
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// The password is held in a NetworkCredential, so the Password property below raises
    /// PropertyChanged itself instead of using a generated property.
    /// </summary>
    private readonly NetworkCredential _credential;

    public string Password
    {
        get => _credential.Password;
        set
        {
            // The equality check prevents redundant change notifications, for example when
            // RestorePasswordFromReg assigns the value that is already set.
            if (!Equals(value, _credential.Password))
            {
                _credential.Password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
    }

    [ObservableProperty]
    private bool _canLogin;

    /// <summary>
    /// Null until the first login. OnLogin sets it before reading _token.Value for the timeout wait
    /// and the blob download.
    /// </summary>
    private CancellationToken? _token = null;

    private CancellationTokenSource _tokenSource;
    private SemaphoreSlim semaphore;

    #endregion

    #region Others
    /// <summary>
    /// Reloads the stored password whenever DataSource changes, because credentials are stored per
    /// user and per source.
    /// </summary>
    void LoginViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DataSource))
        {
            RestorePasswordFromReg();
        }
    }

    /// <summary>
    /// Passes the current DataSource key unchanged; the static overload splits it into server, port
    /// and service name.
    /// </summary>
    private Devart.Data.Oracle.OracleConnection CreateConnection()
    {
        return CreateConnection(DataSource);
    }
    /// <summary>
    /// Builds a direct-mode connection with pooling turned off, using the fixed service account.
    /// Each probe therefore opens and closes its own session rather than borrowing one from a pool.
    /// </summary>
    private static Devart.Data.Oracle.OracleConnection CreateConnection(string ds)
    {
        const string UserId = "PULSAR_UPDATE";
        const string Password = "<database-password>";
        const string LicenseKey = "<devart-license-key>";

        OracleUtils.SplitDataSource(ds, out var server, out var port, out var serviceName);
        var oraCs = new Devart.Data.Oracle.OracleConnectionStringBuilder()
        {
            UserId = UserId,
            Password = Password,
            Server = server,
            Port = port,
            ServiceName = serviceName,
            Direct = true,
            MaxPoolSize = 200,
            Pooling = false,
            LicenseKey = LicenseKey,
        };
        return new Devart.Data.Oracle.OracleConnection(oraCs.ConnectionString);
    }
    private static string CreateConnectionString(string ds)
    {
        const string UserId = "PULSAR_UPDATE";
        const string Password = "<database-password>";
        const string LicenseKey = "<devart-license-key>";

        OracleUtils.SplitDataSource(ds, out var server, out var port, out var serviceName);
        var oraCs = new Devart.Data.Oracle.OracleConnectionStringBuilder()
        {
            UserId = UserId,
            Password = Password,
            Server = server,
            Port = port,
            ServiceName = serviceName,
            Direct = true,
            MaxPoolSize = 200,
            Pooling = false,
            LicenseKey = LicenseKey,
        };
        return oraCs.ConnectionString;
    }
    #endregion

    #region OnSelfUpdate
    /// <summary>
    /// When the self-update service reports an update, the message loop of the current thread ends.
    /// Every exception is swallowed, so a failed check leaves the window running.
    /// </summary>
    public async Task OnCheckSelfUpdate()
    {
        try
        {
            if (await _selfUpdateService.CheckUpdate())
            {
                System.Windows.Forms.Application.ExitThread();
            }
        }
        catch (Exception)
        {
        }
    }
    #endregion

    #region OnCancel
    [RelayCommand]
    public async Task OnCancel(CancellationToken token)
    {
        // Cancels the token that OnLogin's download observes before asking the host to stop.
        await _tokenSource.CancelAsync();
        _hostApplicationLifetime.StopApplication();
    }
    #endregion

    #region OnCheckDataSources
    [RelayCommand]
    public async Task OnCheckDataSourcesAsync(CancellationToken token)
    {
        // Each distinct data-source string is probed once, so TNS entries that share a string
        // share one result.
        TnsEntry[] dataSources = [.. DataSourceItemsSource.Values];
        var dataSourceStrings = dataSources.Select(w => w.GetDataSourceString()).ToHashSet();

        using var pf = new UpdateProgressForm();
        // Each source normally advances the bar twice, so the maximum is twice the number of
        // distinct strings. For example, three sources give a maximum of 6.
        pf.Maximum = dataSourceStrings.Count * 2;
        pf.TitleText = "Sprawdzanie połączeń";
        var passed = new HashSet<string>();
        var results = new ConcurrentDictionary<string, string>();
        // Probing starts in Shown so that the modal dialog is already visible. ShowDialog below
        // blocks until the handler calls FinishAndClose.
        pf.Shown += async (s, e) =>
        {
            await Task.Delay(100);
            var tasks = new List<Task>();
            foreach (var cs in dataSourceStrings)
            {
                // Every source is first seeded with an empty value. CheckAndAddAsync overwrites
                // the value with the string on success, and the loop after WhenAll removes the
                // entries that are still empty, leaving only sources that passed.
                results[cs] = string.Empty;
            }
            foreach (var cs in dataSourceStrings)
            {
                tasks.Add(CheckAndAddAsync(cs, results, () => pf.CurrentProgress++));
            }
            await Task.WhenAll(tasks);
            foreach (var cs in results.Keys.ToArray())
            {
                if (string.IsNullOrEmpty(results[cs]))
                {
                    results.TryRemove(cs, out _);
                }
            }
            dataSourceStrings = [.. dataSourceStrings.Where(results.ContainsKey)];
            await Task.Delay(100);
            await pf.FinishAndClose(CancellationToken.None);
        };
        pf.ShowDialog();

        // results now holds only the strings that passed both checks.
        foreach (var item in results)
        {
            passed.Add(item.Key);
        }
        // Keeps every TnsEntry whose string passed, duplicates included. GroupBy on GetId then
        // keeps the first entry for each id.
        dataSources = dataSources.Where(w => passed.Contains(w.GetDataSourceString())).ToArray();

        var ds = dataSources.GroupBy(p => p.GetId())
            .ToDictionary(p => p.Key, p => p.First());
        DataSourceItemsSource = ds;
        // Follows the same selection steps as LoadDataAsync: apply the override or saved source,
        // fall back to the first key, then reload the applications.
        RestoreDataSource();
        if (!ds.ContainsKey(DataSource ?? string.Empty))
        {
            // Falls back to the first reachable source, or to empty when none passed. An empty
            // source skips the application reload.
            DataSource = ds.Keys.FirstOrDefault() ?? string.Empty;
        }
        if (!string.IsNullOrEmpty(DataSource))
        {
            await OnLoadApplicationsAsync();
            RestoreAppName();
            CheckAppName();
        }
    }
    #endregion

    #region OnCheckDataSource
    private Task TestConnectionSafe(System.Data.Common.DbConnection conn, Action progress, Action okAction)
    {
        using var cts = new CancellationTokenSource(3000);

        var t = Task.Run(() =>
        {
            try
            {
                conn.Open();
                progress.Invoke();
                okAction.Invoke();
            }
            catch
            {
                progress.Invoke();
            }
        }, cts.Token);

        return t;
    }

    private async Task<string> TestConnectionSafe(string ds, Action prog)
    {
        using var conn1 = CreateConnection(ds);

        var checkTimeoutTask = Task.Run(() =>
        {
            Task.Delay(3000).Wait();
            return string.Empty;
        });

        var checkTask = Task.Run(() =>
        {
            try
            {
                conn1.Open();
                return true;
            }
            catch
            {
                return false;
            }
        });

        await Task.WhenAny(checkTimeoutTask, checkTask);

        prog.Invoke();
        return checkTask.IsCompletedSuccessfully && checkTask.Result ? ds : string.Empty;
    }

    /// <summary>
    /// A two-stage probe: a 500 ms TCP connect to the listener, then a full sign-in in a child
    /// process. A closed port still calls progress a second time, so each source moves the bar by
    /// exactly two. A string that SplitDataSource rejects adds no progress and stays empty in
    /// results.
    /// </summary>
    private async Task CheckAndAddAsync(string cs, ConcurrentDictionary<string, string> results, Action progress)
    {
        if (OracleUtils.SplitDataSource(cs, out var host, out var port, out var _))
        {
            var portOpen = await IsPortOpenStrictTimeoutAsync(host, port, 500);
            progress.Invoke();

            if (portOpen)
            {
                // The sign-in runs in a separate process, so a stalled open is cut off by the 5 s
                // kill in CheckConnectionByProcess.
                var connected = await CheckConnectionByProcess(cs);
                progress.Invoke();
                if (connected)
                {
                    results[cs] = cs;
                }
            }
            else
            {
                progress.Invoke();
            }
        }
    }

    /// <returns>True, jeśli port przyjął połączenie TCP w zadanym czasie</returns>
    public static async Task<bool> IsPortOpenStrictTimeoutAsync(string ip, int port, int timeoutMs)
    {
        using var client = new System.Net.Sockets.TcpClient();
        var connectTask = client.ConnectAsync(ip, port);
        var timeoutTask = Task.Delay(timeoutMs);
        var completed = await Task.WhenAny(connectTask, timeoutTask);

        if (completed == connectTask)
        {
            return client.Connected;
        }
        return false;
    }

    /// <summary>
    /// Open errors are swallowed inside the task, so success is read from the connection state, and
    /// only when the open finishes before timeoutMs.
    /// </summary>
    public static async Task<bool> IsConnectionOkTimeoutAsync(string cs, int timeoutMs)
    {
        using var conn1 = CreateConnection(cs);

        var connectTask = Task.Run(() =>
        {
            try
            {
                conn1.Open();
            }
            catch (Exception)
            {
            }
        });
        var timeoutTask = Task.Delay(timeoutMs);
        var completed = await Task.WhenAny(connectTask, timeoutTask);

        if (completed == connectTask)
        {
            return conn1.State.HasFlag(ConnectionState.Open);
        }
        return false;
    }

    private async Task<bool> IsConnectionOkTimeoutAsync(System.Data.Common.DbConnection conn)
    {
        await semaphore.WaitAsync();
        try
        {
            var r = await TryOpenDbConnectionAsync(conn, 1000);
            if (r)
            {
                return true;
            }
        }
        catch
        {
        }
        finally
        {
            semaphore.Release();
        }

        return false;
    }

    private async Task<bool> IsConnectionOkInLoadContextAsync(string cs)
    {
        await semaphore.WaitAsync();
        var context = new DevartLoadContext();
        var t = context.LoadFromAssemblyName(new AssemblyName("Devart.Data.Oracle")).GetType("Devart.Data.Oracle.OracleConnection");

        var connectionString = CreateConnectionString(cs);
        dynamic conn2 = Activator.CreateInstance(t, connectionString);
        try
        {
            try
            {
                if (await TryOpenDbConnectionAsync(conn2, 1000))
                {
                    return true;
                }
            }
            catch
            {
            }
        }
        finally
        {
            conn2.Close();
            context.Unload();
            semaphore.Release();
        }

        return false;
    }

    /// <summary>
    /// Returns true only when Open finishes within timeoutMs and leaves the connection open. The
    /// finally closes any connection that is open at that point.
    /// </summary>
    public static async Task<bool> TryOpenDbConnectionAsync(DbConnection connection, int timeoutMs)
    {
        try
        {
            var openTask = Task.Run(() =>
            {
                try
                {
                    connection.Open();
                }
                catch
                {
                }
            });
            var timeoutTask = Task.Delay(timeoutMs);
            var completed = await Task.WhenAny(openTask, timeoutTask);

            return completed == openTask && connection.State == ConnectionState.Open;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (connection.State == ConnectionState.Open)
                await connection.CloseAsync();
        }
    }

    /// <summary>
    /// Starts this same executable again with -cc= and the part of the source before '#', and
    /// treats exit code 0 as a reachable source. Output is read after the process exits. If it has
    /// not exited within 5 s, its whole process tree is killed and the result is false.
    /// </summary>
    static async Task<bool> CheckConnectionByProcess(string ds)
    {
        var ds1 = ExtractDataSource(ds);
        var startInfo = new ProcessStartInfo
        {
            FileName = Environment.ProcessPath,
            ArgumentList = { $"-cc={ds1}" },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };

        using var process = Process.Start(startInfo);
        var exitTask = process.WaitForExitAsync();
        if (await Task.WhenAny(exitTask, Task.Delay(5000)) == exitTask)
        {
            await process.StandardOutput.ReadToEndAsync();
            return process.ExitCode == (int)ExitCodes.Success;
        }
        process.Kill(true);
        return false;
    }

    #endregion

    #region OnLogin
    [RelayCommand(CanExecute = nameof(CanLogin))]
    public async Task OnLogin(CancellationToken token)
    {
        Console.WriteLine(this.UserName);

        // A fresh token source for each login. OnCancel cancels this one, and the 10 s open wait
        // and the blob download observe its token.
        _tokenSource = new CancellationTokenSource();
        _token = _tokenSource.Token;

        // The service name is the last '/' segment of the source before '#'. For example,
        // host:1521/ORCL#PROD gives ORCL, which names the cache folder.
        var dataSourceParts = ExtractDataSource(this.DataSource).Split('/', StringSplitOptions.RemoveEmptyEntries);
        var serviceName = dataSourceParts.Last();

        // Signs in with the user's own name and password, unlike the probes, which use the fixed
        // service account.
        var connectionString = new Devart.Data.Oracle.OracleConnectionStringBuilder()
        {
            UserId = this.UserName,
            Password = this.Password,
            Server = ExtractDataSource(this.DataSource)
        }.ToString();

        using var conn = new Devart.Data.Oracle.OracleConnection(connectionString);
        var dest = string.Empty;
        try
        {
            // Open runs on a pool thread and is abandoned after 10 s or when the login token is
            // cancelled. Either case throws into the catch below, which fails the command without
            // the registry saves.
            await Task.Run(conn.OpenAsync, token).WaitAsync(TimeSpan.FromSeconds(10), _token.Value);

            await conn.QueryFirstOrDefaultAsync($@"select c.* from PLT_SL_UZYTKOWNICY c where c.baza_nazwa = :UserName", new { UserName = "PULSAR" });

            // Reads the file rows for the fixed application name with action 1 or 2, each joined
            // to its current version for hash, date and size.
            var files = (await conn.QueryAsync<(string FileName, int Action, int CurrentVersionId, string? Md5Hash, DateTime IssueDate, long FileSize)>(
                $@"
                        select p.NAZWA_PLIKU            as FileName
                             , p.CZYNNOSC               as Action
                             , p.ID_WERSJI_PLIKU_AKT    as CurrentVersionId
                             , w.MD5H                   as Md5Hash
                             , w.DATA_WERSJI            as IssueDate
                             , w.ROZMIAR_WERSJI         as FileSize
                          from GA_PLIKI p
                          left join GA_WERSJE w on w.ID_WERSJI_PLIKU = p.ID_WERSJI_PLIKU_AKT
                         where p.NAZWA_APLIK = :AppName
                           and p.CZYNNOSC in (1, 2)", new { AppName = "PULSAR_NET" })).ToArray();

            // One cache folder per service name, under the roaming application-data folder.
            var cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pulsar", "PulsarLauncher", serviceName);
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // Only rows with action 1 are synced; rows with action 2 are read but dropped here.
            files = files.Where(p => p.Action == 1).ToArray();

            // Take(0).ToList() creates empty lists typed like the query's tuple elements.
            var toGo = files.Take(0).ToList();
            var toCheckHash = files.Take(0).ToList();

            // A missing file or a size mismatch goes straight to download. Files with a matching
            // size are only candidates and still face the MD5 check.
            foreach (var file in files)
            {
                var fileDest = Path.Combine(cachePath, file.FileName);
                if (!File.Exists(fileDest) || new FileInfo(fileDest).Length != file.FileSize)
                {
                    toGo.Add(file);
                    continue;
                }
                toCheckHash.Add(file);
            }

            // sprawdź md5
            if (toCheckHash.Count > 0)
            {
                ProgressMaximum = toCheckHash.Sum(w => (int)w.FileSize);

                // Candidates are hashed in parallel. toGo is a plain List, so additions to it are
                // made under a lock.
                await Parallel.ForEachAsync(toCheckHash, async (file, ct) =>
                {
                    var fileDest = Path.Combine(cachePath, file.FileName);
                    using var fileRead = File.OpenRead(fileDest);
                    using var md5 = MD5.Create();
                    var hash = await CryptoUtils.ComputeHashAsync(
                        md5,
                        fileRead,
                        token);
                    // String != is an ordinal, case-sensitive comparison, so a hash that differs
                    // only in letter case also causes a download.
                    if (hash != file.Md5Hash)
                    {
                        lock (toGo)
                        {
                            toGo.Add(file);
                        }
                    }
                    return;
                });
            }

            ProgressMessage = string.Empty;
            // First deletes every _downloads file whose name does not match its own MD5, so the
            // reuse step below copies only intact hash-named files.
            await DeleteInvalidCacheAsync();
            // Stores user@source and the encrypted password once the sign-in has succeeded, before
            // the returns taken when nothing is left to download. A failure before this point
            // fails the command instead.
            SaveDataSourceInReg();
            SavePasswordToReg();
            if (toGo.Count == 0)
                return;

            // kopiuj z downloads folderu
            var downloadsPath = EnsureDirectoryExists(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pulsar", "PulsarLauncher", "_downloads"));

            // Iterates over a copy because matched entries are removed from toGo. A cached copy
            // named by the expected hash overwrites the target file.
            foreach (var file in toGo.ToArray())
            {
                var fileDest = Path.Combine(downloadsPath, file.Md5Hash);
                if (File.Exists(fileDest))
                {
                    File.Copy(fileDest, Path.Combine(cachePath, file.FileName), true);
                    toGo.Remove(file);
                    continue;
                }
            }

            if (toGo.Count == 0)
            {
                return;
            }
            // CurrentProgress is the sum of the latest value each file has reported. For example,
            // file A at 500 and file B at 300 show 800. Smaller files are downloaded first.
            ProgressMaximum = (int)toGo.Sum(w => w.FileSize);
            var toDownload = toGo.OrderBy(w => w.FileSize).ToArray();
            var prog = toGo.ToDictionary(p => p.FileName, p => 0);

            foreach (var file in toDownload)
            {
                using (var ms = new MemoryStream())
                using (var md5 = MD5.Create())
                {
                    ProgressMessage = file.FileName;
                    var progress = new Progress<int>(p =>
                    {
                        prog[file.FileName] = p;
                        CurrentProgress = prog.Sum(w => w.Value);
                    });
                    // The blob is written directly into _downloads under its expected hash. dest
                    // remembers the path so that the catch can delete a partial file.
                    var fileDest = dest = Path.Combine(downloadsPath, file.Md5Hash);
                    using (var fw = File.OpenWrite(fileDest))
                    {
                        await _updateService.DownloadBlobAsync(
                            conn, "ga_wersje", "zawartosc_wersji", "id_wersji_pliku", file.CurrentVersionId, fw, _token.Value, progress, md5);

                        var hash = md5.Hash;
                        // Hash bytes become hex without dashes (0A-1B gives 0A1B) and are compared
                        // case-sensitively with the stored hash. On a mismatch the download is
                        // deleted and the target file is left untouched.
                        var hashstr = hash != null ? BitConverter.ToString(hash).Replace("-", string.Empty) : string.Empty;
                        if (hashstr != file.Md5Hash)
                        {
                            fw.Close();
                            File.Delete(fileDest);
                            continue;
                        }
                        fw.Close();
                        File.Copy(fileDest, Path.Combine(cachePath, file.FileName), true);
                    }
                }
            }
            Console.WriteLine();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            // dest holds the path of the last download started, so a file interrupted by the
            // exception is removed.
            if (File.Exists(dest))
            {
                File.Delete(dest);
            }
            throw;
        }
        Console.WriteLine("");
    }

    #endregion

    #region OnAccept
    [RelayCommand(CanExecute = nameof(CanAccept))]
    public async Task OnAcceptAsync(CancellationToken token)
    {
        await Task.Yield();
        // DataSource must be a key of DataSourceItemsSource; CanAccept ensures only that it is
        // non-empty.
        var dataSource = DataSourceItemsSource[DataSource];

        using var conn1 = CreateConnection();

        // The update target name is the entry name plus the application, with dots turned into
        // dashes. For example, PROD.X and APP give PROD-X-APP.
        var uniqueName = dataSource.Name + "-" + Application;
        if (await _updateService.RunUpdate(conn1, Application, string.Empty, DataSource, SanitizeName(uniqueName)))
        {
            var startTime = string.Empty;
            var tempPath = System.IO.Path.GetTempPath();
            var tempFile = System.IO.Path.Combine(tempPath, "4F30CC59A263447F9418E2C46CD0F634.txt");
            // After a successful update, the marker keeps any text before '@' in its first
            // non-blank line and replaces the rest with the source. For example, abc@old becomes
            // abc@host:1521/ORCL.
            if (System.IO.File.Exists(tempFile))
            {
                var firstLine = System.IO.File.ReadAllLines(tempFile).Where(w => !string.IsNullOrWhiteSpace(w)).FirstOrDefault() ?? string.Empty;
                if (firstLine.IndexOf('@') > -1)
                {
                    startTime = firstLine.Substring(0, firstLine.IndexOf('@'));
                }
            }
            System.IO.File.WriteAllText(tempFile, startTime + "@" + ExtractDataSource(DataSource));
            _hostApplicationLifetime.StopApplication();
        }
    }

    /// <summary>
    /// Also false while AcceptCommand is running, so Accept cannot be started a second time while
    /// the first run is still going.
    /// </summary>
    private bool CanAccept()
    {
        return !AcceptCommand.IsRunning && !string.IsNullOrEmpty(DataSource) && !string.IsNullOrEmpty(Application);
    }

    /// <summary>
    /// Each cached file is named by its expected MD5. All files are hashed in parallel, and any
    /// file whose name differs from its hex hash, ignoring case, is deleted.
    /// </summary>
    private async Task DeleteInvalidCacheAsync()
    {
        var downloadsPath = EnsureDirectoryExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pulsar", "PulsarLauncher", "_downloads"));
        var files = Directory.GetFiles(downloadsPath);
        if (files != null && files.Length > 0)
        {
            var hashes = files.ToDictionary(p => p, p => string.Empty);
            // oblicz hash wszystkiego
            // Runs over a copy: on .NET Framework, writing a value counts as changing the
            // dictionary, which would end an enumeration of the dictionary itself.
            await Parallel.ForEachAsync(hashes.ToArray(), async (f, c) =>
            {
                using var stream = new MemoryStream(File.ReadAllBytes(f.Key));
                hashes[f.Key] = BitConverter.ToString(await MD5.HashDataAsync(stream, c)).Replace("-", string.Empty);
            });

            // porównaj
            foreach (var f in hashes)
            {
                var fileName = Path.GetFileName(f.Key);
                if (!string.Equals(fileName, f.Value, StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Delete(f.Key);
                }
            }
        }
    }

    /// <summary>
    /// Returns the full path only when it creates the folder; otherwise it returns the input as
    /// given.
    /// </summary>
    private static string EnsureDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            return Directory.CreateDirectory(path).FullName;
        }
        return path;
    }
    #endregion

    #region OnLoadApplications
    /// <summary>
    /// The first load uses TNS entries without reachability checks. Duplicates by GetId keep their
    /// first entry.
    /// </summary>
    public async Task LoadDataAsync()
    {
        var ds = _tnsReaderService.GetAllTnsEntriesList()
                    .GroupBy(p => p.GetId())
                    .ToDictionary(p => p.Key, p => p.First());
        DataSourceItemsSource = ds;
        RestoreLastLoginData();
        RestoreDataSource();
        if (!ds.ContainsKey(DataSource ?? string.Empty))
        {
            DataSource = ds.Keys.FirstOrDefault() ?? string.Empty;
        }
        if (!string.IsNullOrEmpty(DataSource))
        {
            await OnLoadApplicationsAsync();
            RestoreAppName();
            CheckAppName();
        }
    }

    /// <summary>
    /// Clears the list first so that applications from the previous source disappear. The query
    /// runs on a pool thread, and a failure or a run longer than 3 s yields an empty list.
    /// </summary>
    public async Task OnLoadApplicationsAsync()
    {
        ApplicationItemsSource = [];
        if (string.IsNullOrEmpty(DataSource))
        {
            return;
        }
        this.ApplicationEnabled = false;

        using var conn = CreateConnection();
        try
        {
            var queryTask = Task.Run(() =>
            {
                try
                {
                    return conn.Query<GA_APLIKACJE>("select * from ga_aplikacje")
                        .ToArray();
                }
                catch (Exception)
                {
                    return [];
                }
            });

            var completed = await Task.WhenAny(queryTask, Task.Delay(TimeSpan.FromSeconds(3)));
            // A null CZY_NET counts as 1, so only an explicit 0 excludes an application.
            ApplicationItemsSource = (completed == queryTask && queryTask.IsCompletedSuccessfully)
                ? [.. queryTask.Result.Where(w => w.CZY_NET.GetValueOrDefault(1) != 0)]
                : [];

            RestoreAppName();
            CheckAppName();
        }
        finally
        {
            // Re-enabled on every path, including an empty result.
            this.ApplicationEnabled = true;
        }
    }
    #endregion

    #region OnPassword

    /// <summary>
    /// The value name is user@source before '#', the same name SavePasswordToReg writes. A missing
    /// value clears Password, and any exception leaves Password unchanged.
    /// </summary>
    public void RestorePasswordFromReg()
    {
        try
        {
            var subKey = "SOFTWARE\\Pulsar\\Cred";
            var credKey = UserName + "@" + ExtractDataSource(DataSource);
            using (var rkey = Registry.CurrentUser.OpenSubKey(subKey))
            {
                var cr = Convert.ToString(rkey?.GetValue(credKey));
                if (cr != null && cr.Length > 0)
                {
                    Password = CryptoUtils.Decrypt(cr);
                }
                else
                {
                    Password = string.Empty;
                }
            }
        }
        catch (Exception)
        {
        }
    }
    private void SavePasswordToReg()
    {
        // An empty password is never saved, so a previously stored one stays.
        if (!string.IsNullOrEmpty(this.Password))
        {
            var encrypted = CryptoUtils.Encrypt(this.Password);
            var subKey = "SOFTWARE\\Pulsar\\Cred";
            using var rkey = Registry.CurrentUser.CreateSubKey(subKey);
            var credKey = this.UserName + "@" + ExtractDataSource(this.DataSource);
            rkey?.SetValue(credKey, encrypted);
        }
    }

    /// <summary>
    /// Stores the full DataSource key, including any '#' part, unlike the credential value name.
    /// </summary>
    private void SaveDataSourceInReg()
    {
        var loginData = this.UserName + "@" + this.DataSource;
        var subKey = "SOFTWARE\\Pulsar";
        var valueName = "LastLoginData";
        using var rkey = Registry.CurrentUser.CreateSubKey(subKey);
        rkey?.SetValue(valueName, loginData);
    }

    /// <summary>
    /// Expects exactly one '@'. A value such as a@b@c splits into three parts and is ignored
    /// entirely. The source is applied only if it is still in the list.
    /// </summary>
    private void RestoreLastLoginData()
    {
        var subKey = "SOFTWARE\\Pulsar";
        var valueName = "LastLoginData";
        using (var rkey = Registry.CurrentUser.OpenSubKey(subKey))
        {
            var loginData = Convert.ToString(rkey?.GetValue(valueName));
            if (loginData != null && loginData.Length > 0)
            {
                var parts = loginData.Split("@");
                if (parts != null && parts.Length == 2)
                {
                    this.UserName = parts[0];
                    var ds = parts[1];
                    if (this.DataSourceItemsSource.ContainsKey(ds))
                    {
                        this.DataSource = ds;
                    }
                }
            }
        }
    }
    #endregion

    #region DataSource
    /// <summary>
    /// For example, host:1521/ORCL#PROD gives host:1521/ORCL, and null gives an empty string.
    /// </summary>
    static string ExtractDataSource(string? ds)
    {
        return (ds ?? string.Empty).Split('#').FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Przy starcie okna odczytuj ostatnio użyte źródło danych z klucza:
    /// HKCU\SOFTWARE\Pulsar "SelectedDataSource".
    /// </summary>
    public void RestoreDataSource()
    {
        // AppParams.DefaultDatabaseName wins when some key ends with '#' plus that name, ignoring
        // case. Otherwise the registry value is used, but only if it is still a key.
        var overrideDbName = _appParams.DefaultDatabaseName;
        if (overrideDbName != null && overrideDbName.Length > 0)
        {
            var ovDataSource = DataSourceItemsSource.Keys.FirstOrDefault(w => w.EndsWith("#" + overrideDbName, StringComparison.OrdinalIgnoreCase));
            if (ovDataSource != null && ovDataSource.Length > 0)
            {
                this.DataSource = ovDataSource;
                return;
            }
        }

        var subKey = @"SOFTWARE\Pulsar";
        var valueName = "SelectedDataSource";
        using var rkey = Registry.CurrentUser.OpenSubKey(subKey);
        if (rkey == null)
        {
            return;
        }
        var savedDs = Convert.ToString(rkey.GetValue(valueName));
        if (savedDs != null && savedDs.Length > 0)
        {
            if (this.DataSourceItemsSource.ContainsKey(savedDs))
            {
                this.DataSource = savedDs;
            }
        }
    }

    /// <summary>
    /// Writes the value that RestoreDataSource reads back, creating the key if needed.
    /// </summary>
    public static void SaveDataSource(string dataSource)
    {
        var subKey = @"SOFTWARE\Pulsar";
        var valueName = "SelectedDataSource";
        using var rkey = Registry.CurrentUser.CreateSubKey(subKey);
        if (rkey == null)
        {
            return;
        }
        rkey.SetValue(valueName, dataSource);
    }

    public void SaveDataSource()
    {
        SaveDataSource(this.DataSource);
    }
    #endregion

    #region AppName

    public void RestoreAppName()
    {
        // The override applies only if that application exists in the loaded list; otherwise the
        // registry value is tried under the same rule.
        var overrideAppName = _appParams.DefaultAppName;
        if (overrideAppName != null && overrideAppName.Length > 0
            && this.ApplicationItemsSource.Any(w => string.Equals(overrideAppName, w.NAZWA_APLIK, StringComparison.OrdinalIgnoreCase)))
        {
            this.Application = overrideAppName;
            return;
        }

        var subKey = @"SOFTWARE\Pulsar";
        var valueName = "SelectedAppName";
        using var rkey = Registry.CurrentUser.OpenSubKey(subKey);
        if (rkey == null)
        {
            return;
        }
        var appName = Convert.ToString(rkey.GetValue(valueName));
        if (appName != null && appName.Length > 0)
        {
            if (this.ApplicationItemsSource.Any(w => string.Equals(appName, w.NAZWA_APLIK, StringComparison.OrdinalIgnoreCase)))
            {
                this.Application = appName;
            }
        }
    }
    /// <summary>
    /// Przy zmianie wartości w polu "Application" przechowuj wartość
    /// w kluczu rejestru:
    /// HKCU\SOFTWARE\Pulsar "SelectedAppName".
    /// </summary>
    public void SaveAppName()
    {
        SaveAppName(this.Application);
    }

    public static void SaveAppName(string appName)
    {
        var subKey = @"SOFTWARE\Pulsar";
        var valueName = "SelectedAppName";
        using var rkey = Registry.CurrentUser.CreateSubKey(subKey);
        if (rkey == null)
        {
            return;
        }
        rkey.SetValue(valueName, appName);
    }

    /// <summary>
    /// Sprawdzaj czy w tej aplikacji jest dostępna aplikacja z "SelectedAppName".
    /// Jeżeli jej nie ma to ustaw wartość dostępnej (pierwszej).
    /// </summary>
    public void CheckAppName()
    {
        // czy taka wartość wogóle istnieje
        var isEntry = this.ApplicationItemsSource.Any(w => string.Equals(this.Application, w.NAZWA_APLIK, StringComparison.OrdinalIgnoreCase));
        // An empty or unknown Application is replaced by the first loaded name, or by empty when
        // the list is empty.
        if (!isEntry)
        {
            var newSel = this.ApplicationItemsSource.Select(w => w.NAZWA_APLIK).FirstOrDefault();
            this.Application = newSel ?? string.Empty;
        }
    }
    #endregion
    #region SanitizeName
    /// <summary>
    /// Only dots are replaced; every other character passes through unchanged.
    /// </summary>
    internal static string SanitizeName(string name) => name.Replace('.', '-');
    #endregion
}
