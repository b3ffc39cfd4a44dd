/*
 * Brings an application's files up to date from an Oracle database and starts the updated program.
 * It reads the file list and MD5 hashes for one application name, then re-hashes local copies
 * whose size already matches. Files that are missing or differ are downloaded as blobs into memory
 * and written to disk only when their hash matches. All of this runs inside the Shown handler of a
 * modal progress form. After the downloads, each zip in the update folder and in the shared
 * DevExpress-style runtime folder is handed to ZipComparer for extraction. An .exe found in an
 * extracted update folder is then launched and polled for.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using Dapper;
using Devart.Data.Oracle;


namespace PulsarNetUpdater;

/// <summary>
/// Only the instance-level members touch ParameterPrefix, Progress and NumericTypes; the helpers
/// marked static share no state.
/// </summary>
public class PulsarAppUpdateService
{
    /// <summary>
    /// Step counters that RunUpdate fills while it works: TotalSteps during hash checks,
    /// CurrentStep and Message during downloads.
    /// </summary>
    public record ProgressData
    {
        public int TotalSteps { get; set; } = 0;
        public int CurrentStep { get; set; } = 0;
        public string Message { get; set; } = string.Empty;
    }

    public PulsarAppUpdateService()
    {
    }

    /// <summary>
    /// Placed before the parameter name in the SQL built by DownloadBlobAsync. The default ":"
    /// gives ":id", Oracle's named-placeholder form.
    /// </summary>
    public string ParameterPrefix { get; set; } = ":";

    public ProgressData Progress { get; private set; } = new ProgressData();

    /// <summary>
    /// Types that CreateParameterAndAdd maps to DbType.Decimal; bool is included, so a bool value
    /// is also sent as a decimal.
    /// </summary>
    private HashSet<Type> NumericTypes { get; } =
        new HashSet<Type>
        {
            typeof(decimal), typeof(decimal?),
            typeof(int), typeof(int?),
            typeof(long), typeof(long?),
            typeof(float), typeof(float?),
            typeof(byte), typeof(byte?),
            typeof(bool), typeof(bool?),
        };


    /// <summary>
    /// Returns true only when an .exe was found after extraction and a process running from that
    /// path was seen within 10 seconds. If nothing was found to start, it returns false.
    /// </summary>
    public async Task<bool> RunUpdate(IDbConnection conn, string appName, string appDirectory, string instanceName, string uniqueName)
    {
        // Each run downloads into a folder named by uniqueName next to the running executable.
        string updateDownloadDir = Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), uniqueName);

        Directory.CreateDirectory(updateDownloadDir);

        // DX_DLL*.zip packages are kept in a shared per-user folder rather than the per-run
        // folder.
        string dxRuntimeDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Pulsar", "DxRuntimes");
        Directory.CreateDirectory(dxRuntimeDir);

        // The column aliases match the PulsarAppFile property names, which is how Dapper fills
        // each record.
        var query = @"
       select p.NAZWA_PLIKU            as FileName
            , p.CZYNNOSC               as Action
            , p.ID_WERSJI_PLIKU_AKT    as CurrentVersionId
            , w.MD5H                   as Md5Hash
            , w.DATA_WERSJI            as IssueDate
            , w.ROZMIAR_WERSJI         as FileSize
         from GA_PLIKI p
         left join GA_WERSJE w on w.ID_WERSJI_PLIKU = p.ID_WERSJI_PLIKU_AKT
        where p.NAZWA_APLIK = :AppName
          and p.CZYNNOSC in (1, 2)            
            ";

        var files = (await conn.QueryAsync<PulsarAppFile>(query, new { AppName = appName })).ToArray();

        // Only Action 1 rows are checked or downloaded below.
        var filesToAddOrUpdate = files.Where(p => p.Action == 1).ToArray();

        // Keys are full local destination paths, compared case-insensitively. Add throws on a
        // repeated key, so two rows whose names differ only in case stop the update.
        Dictionary<string, PulsarAppFile> toGo = new Dictionary<string, PulsarAppFile>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, PulsarAppFile> toCheckHash = new Dictionary<string, PulsarAppFile>(StringComparer.OrdinalIgnoreCase);
        // Maps a server file name to the local path whose content was confirmed by hash.
        Dictionary<string, string> checkedFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); 

        foreach (var file in filesToAddOrUpdate)
        {

            var destinationFilePath = Path.Combine(updateDownloadDir, file.FileName);
            var destinationDXFilePath = Path.Combine(dxRuntimeDir, file.FileName);

            // Skips names that would resolve outside either folder, e.g. "..\x.dll".
            if (!IsInsideDirectory(updateDownloadDir, destinationFilePath) || !IsInsideDirectory(dxRuntimeDir, destinationDXFilePath))
                continue;

            var isDxLib = IsDxLib(file.FileName);

            // A local copy with exactly the expected size is only re-hashed; a missing copy or one
            // of another size is downloaded.
            if (isDxLib && File.Exists(destinationDXFilePath) && new FileInfo(destinationDXFilePath).Length == file.FileSize)
            {
                toCheckHash.Add(isDxLib ? destinationDXFilePath : destinationFilePath, file);
            }
            else if (!isDxLib && File.Exists(destinationFilePath) && new FileInfo(destinationFilePath).Length == file.FileSize)
            {
                toCheckHash.Add(isDxLib ? destinationDXFilePath : destinationFilePath, file);
            }
            else
            {
                toGo.Add(isDxLib ? destinationDXFilePath : destinationFilePath, file);
            }
        }

        using var pf = new UpdateProgressForm();

        bool shouldApplyUpdate = false;
        string startPath = string.Empty;

        // Must run before ExecuteDownloads, because files whose hash differs are added to toGo
        // here.
        async Task ExecuteHashChecks()
        {
            if (toCheckHash.Count > 0)
            {
                var totalSize = toCheckHash.Values.Sum(w => w.FileSize);

                long bytesHashed = 0;
                // Progress<T> raises its callback on the context it was created on, here the
                // form's UI thread, so the form can be updated directly.
                var progress = new Progress<long>(b =>
                {
                    bytesHashed += b;
                    pf.CurrentProgress = bytesHashed;
                });

                // The bar's maximum is the total expected bytes; the callback adds each reported
                // amount to the running total.
                pf.Maximum = totalSize;

                Progress.TotalSteps = toCheckHash.Values.Sum(w => (int)w.FileSize);

                foreach (var file in toCheckHash)
                {
                    using var reader = File.OpenRead(file.Key);

                    string fileHash = await CryptoUtils.ComputeHashAsync(MD5.Create(), reader, CancellationToken.None, progress);

                    // The comparison is ordinal and case-sensitive, so the stored hash must use
                    // the same hex format CryptoUtils returns.
                    if (fileHash != file.Value.Md5Hash)
                        toGo.Add(file.Key, file.Value);
                    else
                        checkedFiles[file.Value.FileName] = file.Key;
                }
            }
        }

        // Returns how many files were attempted, including those whose downloaded hash did not
        // match.
        async Task<int> ExecuteDownloads()
        {
            if (toGo.Count == 0)
                return 0;

            // Smallest files go first; equal sizes are ordered by path so the order is fixed.
            var toGoSorted = toGo.OrderBy(w => w.Value.FileSize).ThenBy(w => w.Key).ToArray();

            pf.CurrentProgress = 0;
            pf.Synchronize();

            pf.Maximum = toGoSorted.Sum(w => w.Value.FileSize);

            // Holds the latest cumulative byte count per file. Summing all entries gives the
            // overall bytes downloaded, e.g. 300 bytes of a finished file plus 120 of the current
            // one gives 420.
            var progressDict = toGo.ToDictionary(p => p.Key, p => 0);

            foreach (var file in toGoSorted)
            {
                Progress.Message = file.Value.FileName;
                IProgress<int> sizeProgress =
                    new Progress<int>((p) =>
                    {
                        progressDict[file.Key] = p;

                        Progress.CurrentStep = progressDict.Sum(w => w.Value);
                        pf.CurrentProgress = Progress.CurrentStep;

                        pf.ProgressBarText = file.Value.FileName;
                    });

                // The whole blob is buffered in memory. It is written to disk only after the hash
                // matches, so a bad download never overwrites an existing file.
                var memStrm = new MemoryStream();

                try
                {
                    var token = new CancellationTokenSource().Token;

                    using var hash = MD5.Create();

                    await DownloadBlobAsync(
                                   (DbConnection)conn,
                                   "ga_wersje",
                                   "zawartosc_wersji",
                                   "id_wersji_pliku",
                                   file.Value.CurrentVersionId,
                                   memStrm,
                                   token,
                                   sizeProgress,
                                   hash);

                    // BitConverter gives "D4-1D-..."; removing dashes yields uppercase hex like
                    // "D41D..." to compare with the stored hash.
                    string calculatedHashString = BitConverter.ToString(hash.Hash).Replace("-", String.Empty);
                    if (calculatedHashString == file.Value.Md5Hash)
                    {
                        // Overwrites any existing file at that path.
                        File.WriteAllBytes(file.Key, memStrm.ToArray());
                        checkedFiles[file.Value.FileName] = file.Key;
                    }
                }
                finally
                {
                    memStrm.Dispose();
                }
            }

            return toGoSorted.Length;
        }

        // The work runs once the dialog is visible, and the last step closes it, which ends
        // ShowDialog below.
        pf.Shown += async (s, e) =>
        {
            // Calculate files that are already downloaded
            await ExecuteHashChecks();

            // Download the missing parts
            int downloadedCount = await ExecuteDownloads();

            shouldApplyUpdate = downloadedCount > 0;

            // Any top-level file ending in "zip" in the update folder is treated as a package, not
            // only those downloaded in this run.
            string[] downloadedFiles = Directory.GetFiles(updateDownloadDir, "*");

            var zips = downloadedFiles.Where(w => w.EndsWith("zip", StringComparison.OrdinalIgnoreCase)).ToHashSet();

            // ZipExtractionTask is a record, so tasks equal in path, destination and size are
            // stored once.
            var toExtract = new HashSet<ZipExtractionTask>();

            // Every runtime zip is queued on each run, whether or not it changed; ZipComparer is
            // given the destination to compare against.
            foreach (var dxZip in Directory.GetFiles(dxRuntimeDir, "*.zip", SearchOption.TopDirectoryOnly))
            {
                using var zipArchive = ZipFile.OpenRead(dxZip);

                // Each zip extracts to a sibling folder named after it with dots replaced, e.g.
                // "DX_DLL.v1.zip" goes to "DX_DLL_v1".
                toExtract.Add(new ZipExtractionTask
                {
                    ZipFilePath = dxZip,
                    DestinationDirectory = Path.Combine(Path.GetDirectoryName(dxZip), Path.GetFileNameWithoutExtension(dxZip).Replace(".", "_")),
                    ZipContentSize = zipArchive.Entries.Sum(w => w.Length)
                });
            }

            foreach (var zip in zips)
            {
                using var zipArchive = ZipFile.OpenRead(zip);

                toExtract.Add(new ZipExtractionTask
                {
                    ZipFilePath = zip,
                    DestinationDirectory = Path.Combine(Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip).Replace(".", "_")),
                    ZipContentSize = zipArchive.Entries.Sum(w => w.Length)
                });
            }

            Console.WriteLine(pf.Maximum);
            Console.WriteLine(pf.CurrentProgress);

            pf.Synchronize();
            await Task.Delay(200);

            pf.CurrentProgress = 0;
            // The bar is reused for extraction, measured in total uncompressed bytes of all queued
            // zips.
            pf.Maximum = toExtract.Sum(w => w.ZipContentSize);

            IProgress<long> extractProgress = new Progress<long>(size => pf.CurrentProgress += size);

            pf.TitleText = "Odpakowywanie i weryfikacja plików";
            pf.Synchronize();
            await Task.Delay(200);

            foreach (var task in toExtract)
            {
                pf.ProgressBarText = Path.GetFileName(task.ZipFilePath);
                await ZipComparer.CompareAndExtract(task.ZipFilePath, task.DestinationDirectory, extractProgress);
            }

            // Rebuilds the same folder names used for extraction. Each folder's first top-level
            // .exe is taken, and the last folder visited decides startPath.
            foreach (var extractedDir in zips.Select(w => Path.Combine(updateDownloadDir, Path.GetFileNameWithoutExtension(w).Replace(".", "_"))))
            {
                string exeFile = Directory.GetFiles(extractedDir, "*.exe", SearchOption.TopDirectoryOnly).FirstOrDefault();

                if (exeFile != null)
                    startPath = exeFile;
            }

            pf.Synchronize();
            await Task.Delay(200);

            await pf.FinishAndClose(CancellationToken.None);
        };

        // Blocks until the Shown handler closes the form, so startPath is final when read below.
        pf.ShowDialog();

        if (startPath is { Length: > 0 })
        {
            // Start application
            Process.Start(new ProcessStartInfo { FileName = startPath, WorkingDirectory = Path.GetDirectoryName(startPath) });

            // Gives up after 10 s when the program is not seen running, e.g. when it ended at once.
            return await WaitForProcess(startPath, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Polls every 200 ms for a process whose main module path equals exePath, ignoring case. It
    /// returns true as soon as one is found and false if the token is cancelled first; despite its
    /// name, exited means found.
    /// </summary>
    public static async Task<bool> WaitForProcess(string exePath, CancellationToken token)
    {
        string fullPath = Path.GetFullPath(exePath).ToLowerInvariant();
        bool exited = false;

        while (!exited && !token.IsCancellationRequested)
        {
            // Each pass takes a fresh snapshot of all processes.
            var processes = Process.GetProcesses();

            foreach (var proc in processes)
            {
                try
                {
                    // Reading MainModule can throw for protected or exiting processes, which the
                    // catch below skips.
                    string? procPath = proc.MainModule?.FileName?.ToLowerInvariant();
                    if (procPath != null && procPath == fullPath)
                    {
                        exited = true;
                        break;
                    }
                }
                catch (Exception)
                {
                    // Ignore processes without access or system ones
                }
            }

            // Each pass disposes its Process objects before waiting for the next poll.
            Array.ForEach(processes, p => p.Dispose());
            await Task.Delay(200); // Polling interval; the loop's condition ends it once cancelled
        }

        return exited;
    }

    /// <summary>
    /// Lists each file entry of a zip with its full entry path, uncompressed length and MD5.
    /// </summary>
    internal static async Task<FileCheckInfo[]> GetZipContentInfo(string path)
    {
        var result = new List<FileCheckInfo>();

        using var zipArchive = ZipFile.OpenRead(path);

        foreach (var entry in zipArchive.Entries)
        {
            // Entries ending in '/' are folder entries and carry no data to hash.
            if (!entry.FullName.EndsWith('/'))
            {
                using var stream = entry.Open();
                string md5String = await CryptoUtils.ComputeHashAsync(MD5.Create(), stream, CancellationToken.None);
                result.Add(new FileCheckInfo
                {
                    Checksum = md5String,
                    FileLength = entry.Length,
                    FileName =
                        entry.FullName
                });
            }
        }

        return result.ToArray();
    }

    private static bool IsInsideDirectory(string baseDirectory, string path)
    {
        string fullBase = Path.GetFullPath(baseDirectory);
        if (!Path.EndsInDirectorySeparator(fullBase))
            fullBase += Path.DirectorySeparatorChar;

        return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True for names like "DX_DLL_core.zip"; "dx_dll.txt" or "core.zip" give false. The match
    /// ignores case.
    /// </summary>
    private static bool IsDxLib(string path)
    {
        var fname = Path.GetFileName(path);
        return fname is { Length: > 0 } && fname.StartsWith("DX_DLL", StringComparison.OrdinalIgnoreCase) && fname.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matches on entry Name, the file name without its folders, ignoring case.
    /// </summary>
    private static bool CheckIfMainUpdatePackage(string file, string checkFileName)
    {
        using ZipArchive zipArchive = ZipFile.OpenRead(file);

        return zipArchive.Entries.Any(w => string.Equals(w.Name, checkFileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gives a per-instance, per-application folder under the user's roaming AppData, creating it
    /// if needed.
    /// </summary>
    private static string EnsureUpdatePath(string appName, string instanceName)
    {
        // Prepare download directory
        string downloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Pulsar",
            "AutoUpdateServiceDownloads",
            "Update1",
            instanceName,
            appName);

        if (!Directory.Exists(downloadDirectory))
        {
            Directory.CreateDirectory(downloadDirectory);
        }

        return downloadDirectory;
    }

    /// <summary>
    /// Gives one shared temp folder under the same AppData tree, creating it if needed.
    /// </summary>
    internal static string EnsureUpdatePathTemp()
    {
        // Prepare download directory
        string downloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Pulsar",
            "AutoUpdateServiceDownloads",
            "Temp");

        if (!Directory.Exists(downloadDirectory))
        {
            Directory.CreateDirectory(downloadDirectory);
        }

        return downloadDirectory;
    }

  
    /// <summary>
    /// Streams one blob into writer and optionally hashes it on a second task. Only an Oracle
    /// reader with a non-empty LOB writes any data; otherwise writer is left untouched. The hash is
    /// still finalized at the end so its Hash property can be read.
    /// </summary>
    public async Task DownloadBlobAsync(
        DbConnection conn, string tableName, string blobColumnName, string idColumnName, object id, Stream writer, CancellationToken cancellationToken, IProgress<int>? progress = null, ICryptoTransform hash = null)
    {
        // Identifiers cannot be bound as parameters, so they are reduced to safe characters before
        // being put into the SQL text.
        string tableNameValid = CleanName(tableName);
        string blobColumnNameValid = CleanName(blobColumnName);
        string idValid = CleanName(idColumnName);

        // With the values RunUpdate passes this becomes "select x.zawartosc_wersji from ga_wersje
        // x where x.id_wersji_pliku = :id".
        string cmdStr = $"select x.{blobColumnNameValid} from {tableNameValid} x where x.{idValid} = {ParameterPrefix}id";

        using var cmd = conn.CreateCommand();
        cmd.CommandText = cmdStr;
        PrepareCommand(cmd);

        // The name "id" matches the placeholder; PrepareCommand makes Oracle bind it by name.
        CreateParameterAndAdd(cmd, "id", id);

        await conn.OpenAsync();


        // Only the first matching row is read; with no row, nothing is written.
        using var rdr = await cmd.ExecuteReaderAsync(CommandBehavior.SingleRow, cancellationToken);

        if (await rdr.ReadAsync())
        {
            if (rdr is OracleDataReader oracleDataReader)
            {
                var rdrValue = oracleDataReader.GetOracleLob(0);

                if (rdrValue is OracleLob br)
                {
                    if (br.Length > 0)
                    {
                        byte[] buffer = new byte[256 * 1024]; // 256 KB
                        int bytesRead;

                        var totalProgress = 0;
                        progress?.Report(totalProgress);

                        // Queue used to send data chunks to the hashing task
                        var chunkQueue = new ConcurrentQueue<byte[]>();

                        using SemaphoreSlim semaphore = new SemaphoreSlim(0);

                        // Start the hashing task
                        Task hashTask = hash is HashAlgorithm h ? HashChunksAsync(h, chunkQueue, semaphore) : Task.CompletedTask;

                        // Read file and write to output stream while queuing for hashing
                        await Task.Run(() =>
                        {
                            // Reads run synchronously inside Task.Run and stop at end of data or
                            // on cancellation, which exits quietly and leaves the output partial.
                            while (!cancellationToken.IsCancellationRequested && (bytesRead = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Write to final output stream
                                writer.Write(buffer, 0, bytesRead);

                                // Prepare hash input
                                if (hash != null)
                                {
                                    // The read buffer is reused on the next pass, so each chunk is
                                    // copied before it is queued.
                                    chunkQueue.Enqueue(buffer.Take(bytesRead).ToArray());
                                    semaphore.Release();
                                }


                                // Reported values are cumulative bytes held in an int, not
                                // per-chunk amounts.
                                totalProgress += bytesRead;
                                progress?.Report(totalProgress);
                            }
                        }, cancellationToken);

                        // Signal end of stream
                        semaphore.Release();

                        // Wait for hashing to finish
                        await hashTask;
                    }
                }
            }
        }

        // Also finalized for an empty blob or a missing row, so that the hash can be read.
        hash?.TransformFinalBlock([], 0, 0);
    }

    /// <summary>
    /// Keeps only letters, digits, '.' and '_' from the first word, e.g. "ga_wersje; x" gives
    /// "ga_wersje".
    /// </summary>
    static string CleanName(string str)
    {
        return new string(FirstWord(str).Where(c => Char.IsLetterOrDigit(c) | c == '.' | c == '_').ToArray());
    }

    /// <summary>
    /// Split() with no separators splits on whitespace; null gives an empty string.
    /// </summary>
    static string FirstWord(string str)
    {
        return (str ?? string.Empty).Split().FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Oracle otherwise binds by position; by-name binding makes ":id" match the parameter called
    /// "id".
    /// </summary>
    private static void PrepareCommand(DbCommand cmd)
    {
        if (cmd is OracleCommand orclCmd)
        {
            orclCmd.PassParametersByName = true;
        }
    }

    /// <summary>
    /// The runtime type wins over T. The boxed int id from DownloadBlobAsync is typed object, but
    /// GetType gives int, so it is sent as Decimal.
    /// </summary>
    private DbParameter CreateParameterAndAdd<T>(DbCommand cmd, string name, T? value, bool isOut = false)
    {
        return CreateParameterAndAdd(cmd, value?.GetType() ?? typeof(T), name, value, isOut);
    }
    private DbParameter CreateParameterAndAdd(
        DbCommand cmd, Type type, string name, object? value, bool isOut = false)
    {
        var parameter = cmd.CreateParameter();

        // ":id" and "@id" both become "id".
        parameter.ParameterName = name.Trim(':', '@');
        parameter.Value = value;

        if (type == typeof(string) || type == typeof(char))
        {
            parameter.DbType = System.Data.DbType.String;
        }
        else if (NumericTypes.Contains(type))
        {
            parameter.DbType = System.Data.DbType.Decimal;
        }
        else if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(DateTime))
        {
            parameter.DbType = System.Data.DbType.DateTime;
        }
        else if (type == typeof(Stream) || type == typeof(byte[]))
        {
            parameter.DbType = System.Data.DbType.Binary;
        }
        else if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(Guid))
        {
            parameter.DbType = System.Data.DbType.Guid;
        }
        else
        {
            parameter.DbType = System.Data.DbType.Object;
        }

        // isOut gives InputOutput, so the parameter is sent as well as read back.
        parameter.Direction = isOut ? System.Data.ParameterDirection.InputOutput : System.Data.ParameterDirection.Input;

        ConfigureDbParameter(parameter);

        cmd.Parameters.Add(parameter);

        return parameter;
    }

    /// <summary>
    /// For Oracle parameters, Binary becomes a Blob, and a String whose name contains "CLOB"
    /// becomes a Clob.
    /// </summary>
    private static void ConfigureDbParameter(DbParameter parameter)
    {
        if (parameter is OracleParameter orclParameter)
        {
            if (orclParameter.DbType is System.Data.DbType.Binary)
            {
                orclParameter.OracleDbType = Devart.Data.Oracle.OracleDbType.Blob;
                return;
            }

            if (orclParameter.DbType is System.Data.DbType.String && orclParameter.ParameterName.Contains("CLOB", StringComparison.CurrentCultureIgnoreCase))
            {
                orclParameter.OracleDbType = Devart.Data.Oracle.OracleDbType.Clob;
                return;
            }
        }
    }

    /// <summary>
    /// Each semaphore permit matches one queued chunk. The extra release after reading finds the
    /// queue empty and ends the loop. Because chunks are taken in order, all data has been hashed
    /// by then.
    /// </summary>
    private static async Task HashChunksAsync(HashAlgorithm hash, ConcurrentQueue<byte[]> chunkQueue, SemaphoreSlim semaphore)
    {
        while (true)
        {
            await semaphore.WaitAsync(); // Wait for more chunks

            if (!chunkQueue.TryDequeue(out var chunk)) // End signal
                break;

            hash.TransformBlock(chunk, 0, chunk.Length, null, 0);
        }
    }

    /// <summary>
    /// One row of the file query; FileSize and Md5Hash describe the current version's blob.
    /// </summary>
    public record PulsarAppFile
    {
        public string FileName { get; set; } = string.Empty;
        public int Action { get; set; } = 0;
        public int CurrentVersionId { get; set; } = 0;
        public string Md5Hash { get; set; } = string.Empty;
        public DateTime IssueDate { get; set; }
        public long FileSize { get; set; } = 0;
    }

    public record FileCheckInfo
    {
        public string FileName { get; set; } = string.Empty;
        public string Checksum { get; set; } = string.Empty;
        public long FileLength { get; set; } = 0;
    }

    /// <summary>
    /// Progress&lt;long&gt; that also carries the name of the file it reports on.
    /// </summary>
    public class FileProgress : Progress<long>
    {
        public string FileName { get; set; } = string.Empty;
    }

    /// <summary>
    /// One zip to extract, with its target folder and total uncompressed size for the progress bar.
    /// </summary>
    public record ZipExtractionTask
    {
        public string ZipFilePath { get; init; } = string.Empty;

        public string DestinationDirectory { get; init; } = string.Empty;

        public long ZipContentSize { get; init; } = 0;


    }
}
