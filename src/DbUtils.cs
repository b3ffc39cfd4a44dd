/*
 * Reads one binary column value from an Oracle table by id and feeds it through an optional hash,
 * alongside helpers that open connections on demand and build typed command parameters.
 * DownloadBlobAsync cleans the table and column names, builds a one-row select whose placeholder
 * uses the shared ParameterPrefix, and adds the id through CreateParameterAndAdd. It then opens
 * the connection if needed and, for Oracle readers only, starts HashChunksAsync as a consumer.
 * That consumer waits on a semaphore and drains a shared queue of byte chunks. ParameterPrefix and
 * SupportsAsync are process-wide static settings read on every call.
 */
using Devart.Data.Oracle;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace PulsarNetUpdater;

public static class DbUtils
{
    /// <summary>
    /// Placed before the parameter name in the SQL text. CreateParameterAndAdd trims ':' and '@'
    /// from the name itself, so the placeholder ":id" binds to the parameter "id".
    /// </summary>
    public static string ParameterPrefix { get; set; } = ":";

    public static bool SupportsAsync { get; set; } = true;

    public static async Task DownloadBlobAsync(DbConnection conn, string tableName, string blobColumnName, string idColumnName, object id, Stream writer, CancellationToken cancellationToken, IProgress<int>? progress = null, ICryptoTransform? hash = null)
    {
        // Identifiers cannot be bound as parameters, so each name keeps only its first
        // whitespace-separated token, stripped to letters, digits, '.' and '_'; e.g. "my_tab; drop
        // x" becomes "my_tab;" and then "my_tab".
        string checkedTableName = CleanName(tableName);
        string checkedBlobColumnName = CleanName(blobColumnName);
        string checkedIdColumnName = CleanName(idColumnName);

        using DbCommand cmd = conn.CreateCommand();

        // With table "FILES", blob column "DATA" and id column "ID" this yields: select x.DATA
        // from FILES x where x.ID = :id.
        cmd.CommandText = $"select x.{checkedBlobColumnName} from {checkedTableName} x where x.{checkedIdColumnName} = {ParameterPrefix}{nameof(id)}";
        // Turns on binding by name for Oracle commands, so the ":id" placeholder is matched to the
        // parameter named "id".
        cmd.PrepareCommand();

        cmd.CreateParameterAndAdd(nameof(id), id);

        conn.OpenIfNeeded();

        // SingleRow means only the first matching row is read; when no row matches, the method
        // returns without reporting progress or finalizing the hash.
        using var rdr = await cmd.ExecuteReaderAsync(CommandBehavior.SingleRow, cancellationToken);

        if (await rdr.ReadAsync())
        {
            // Readers from other providers skip the whole block, so the call completes without
            // touching progress or hash.
            if (rdr is OracleDataReader oradr)
            {
                OracleBinary fetchedByteStream = oradr.GetOracleBinary(0);

                //Length da información
                long size = fetchedByteStream.Length;
                // A zero length returns before any progress report and before TransformFinalBlock,
                // leaving the caller's hash unfinalized.
                if (size <= 0)
                {
                    return;
                }

                int totalSize = 0;
                progress?.Report(totalSize);

                ConcurrentQueue<byte[]> chunkQueue = new ConcurrentQueue<byte[]>();

                using SemaphoreSlim semaphore = new SemaphoreSlim(0);

                // The consumer starts at once but blocks on the semaphore, whose initial count is
                // 0, until the first Release. Only a HashAlgorithm is fed chunks; any other
                // ICryptoTransform only gets the final empty block.
                Task hashTask = hash is HashAlgorithm hash1 ? HashChunksAsync(hash1, chunkQueue, semaphore): Task.CompletedTask;

                if (!SupportsAsync)
                {
                    await Task.Run(() =>
                    {
                    }, cancellationToken);
                }

                // Release wakes the consumer to drain whatever is queued. Awaiting it before
                // TransformFinalBlock ensures every queued chunk is hashed before the hash is
                // closed.
                semaphore.Release();
                await hashTask;
                hash?.TransformFinalBlock([], 0, 0);
            }
        }
    }

    /// <summary>
    /// Waits for a first signal, then hashes queued chunks in arrival order and waits for another
    /// signal after each full drain. An empty queue at wake-up ends the loop, so the producer must
    /// enqueue a batch before each Release.
    /// </summary>
    private static async Task HashChunksAsync(HashAlgorithm hash, ConcurrentQueue<byte[]> chunkQueue, SemaphoreSlim semaphore)
    {
        await semaphore.WaitAsync();
        while (!chunkQueue.IsEmpty)
        {
            while (chunkQueue.TryDequeue(out byte[]? data))
            {
                // A null output buffer only advances the hash state; the caller produces the final
                // value with TransformFinalBlock.
                hash.TransformBlock(data, 0, data.Length, null, 0);
            }
            await semaphore.WaitAsync();
            Console.WriteLine();
        }
    }

    private static void PrepareCommand(this DbCommand cmd)
    {
        if (cmd is OracleCommand oraCmd)
        {
            oraCmd.PassParametersByName = true;
            oraCmd.FetchSize = 0;
            oraCmd.InitialLobFetchSize = 0;
        }
    }

    private static string CleanName(string str)
    {
        return new string(FirstWord(str).Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '_').ToArray());
    }

    /// <summary>
    /// Null becomes empty, and Split() with no arguments splits on whitespace; for an empty input
    /// FirstOrDefault returns "", so the result is "".
    /// </summary>
    private static string FirstWord(string str) => (str ?? string.Empty).Split().FirstOrDefault() ?? string.Empty;

    public static bool IsOpen(this DbConnection connection)
    {
        // State is tested as a bit flag, so Open is still detected when it is combined with other
        // state bits.
        return (connection.State & ConnectionState.Open) == ConnectionState.Open;
    }

    public static DbConnection OpenIfNeeded(this DbConnection connection)
    {
        if (!connection.IsOpen())
        {
            connection.Open();
        }
        return connection;
    }

    /// <summary>
    /// All of these, including bool and float, map to DbType.Decimal; types not listed, such as
    /// double or short, fall through to DbType.Object.
    /// </summary>
    private static HashSet<Type> NumericTypes { get; } = [
        typeof(decimal), typeof(decimal?),
        typeof(int), typeof(int?),
        typeof(long), typeof(long?),
        typeof(float), typeof(float?),
        typeof(byte), typeof(byte?),
        typeof(bool), typeof(bool?)
        ];

    public static IDbDataParameter CreateParameterAndAdd<T>(this DbCommand cmd, string name, T value, bool isOut = false)
    {
        // The runtime type wins, so an object variable holding an int still maps to Decimal; a
        // null value falls back to T, e.g. a null int? uses typeof(int?).
        Type t = value?.GetType() ?? typeof(T);
        return cmd.CreateParameterAndAdd(t, name, value, isOut);
    }

    public static IDbDataParameter CreateParameterAndAdd(this DbCommand cmd, Type type, string name, object? value, bool isOut = false)
    {
        DbParameter parameter = cmd.CreateParameter();
        // Strips leading and trailing ':' and '@', so "@id" and ":id" both become "id", matching
        // placeholders built with ParameterPrefix.
        parameter.ParameterName = name.Trim(':', '@');
        parameter.Value = value;

        if (type == typeof(string) || type == typeof(char))
        {
            parameter.DbType = DbType.String;
        }
        else if (NumericTypes.Contains(type))
        {
            parameter.DbType = DbType.Decimal;
        }
        else if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(DateTime))
        {
            parameter.DbType = DbType.DateTime;
        }
        else if (type == typeof(Stream) || type == typeof(byte[]))
        {
            // This is an exact type match, so a MemoryStream value is not Stream here and maps to
            // Object.
            parameter.DbType = DbType.Binary;
        }
        else if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(Guid))
        {
            parameter.DbType = DbType.Guid;
        }
        else
        {
            parameter.DbType = DbType.Object;
        }

        // isOut gives InputOutput rather than Output, so the value is still sent to the database.
        parameter.Direction = isOut ? ParameterDirection.InputOutput : ParameterDirection.Input;
        // This must run after DbType is set, because ConfigureDbParameter branches on it.
        ConfigureDbParameter(parameter);
        cmd.Parameters.Add(parameter);
        return parameter;
    }

    public static void ConfigureDbParameter(DbParameter parameter)
    {
        // Binary maps to Blob. A string whose name contains "CLOB" in any case maps to Clob, e.g.
        // "p_clob_text"; other strings keep their default.
        if (parameter is OracleParameter oraParameter)
        {
            if (oraParameter.DbType == DbType.Binary)
            {
                oraParameter.OracleDbType = OracleDbType.Blob;
            }
            else if ((oraParameter.DbType == DbType.String) && oraParameter.ParameterName.Contains("CLOB", StringComparison.CurrentCultureIgnoreCase))
            {
                oraParameter.OracleDbType = OracleDbType.Clob;
            }
        }
    }
}
