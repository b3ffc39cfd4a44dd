// Stand-in for Devart.Data.Oracle: the members the updater uses, passed on to Npgsql (PostgreSQL plays the Oracle server).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;

namespace Devart.Data.Oracle;

public enum OracleDbType { Blob, Clob }

public class OracleConnectionStringBuilder : DbConnectionStringBuilder
{
    string S(string k) => TryGetValue(k, out var v) ? Convert.ToString(v) : "";
    T G<T>(string k, T d) => TryGetValue(k, out var v) && $"{v}" != "" ? (T)Convert.ChangeType(v, typeof(T)) : d;
    public string UserId { get => S("User Id"); set => this["User Id"] = value; }
    public string Password { get => S("Password"); set => this["Password"] = value; }
    public string Server { get => S("Server"); set => this["Server"] = value; }
    public int Port { get => G("Port", 1521); set => this["Port"] = value; }
    public string ServiceName { get => S("Service Name"); set => this["Service Name"] = value; }
    public bool Direct { get => G("Direct", false); set => this["Direct"] = value; }
    public int MaxPoolSize { get => G("Max Pool Size", 100); set => this["Max Pool Size"] = value; }
    public bool Pooling { get => G("Pooling", true); set => this["Pooling"] = value; }
    // Devart's licence for its own driver: kept, never checked.
    public string LicenseKey { get => S("License Key"); set => this["License Key"] = value; }
}

public class OracleConnection : DbConnection
{
    internal readonly NpgsqlConnection Inner = new();
    string _cs = "";
    public OracleConnection() { }
    public OracleConnection(string connectionString) => ConnectionString = connectionString;

    public override string ConnectionString
    {
        get => _cs;
        set
        {
            var b = new OracleConnectionStringBuilder { ConnectionString = _cs = value ?? "" };
            string host = b.Server, db = b.ServiceName;
            int port = b.Port;
            // Server may hold a whole HOST[:PORT]/SERVICE[#name] data source.
            var ds = host.Split('#')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (ds.Length == 2)
            {
                db = ds[1];
                var hp = ds[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                host = hp[0];
                port = hp.Length == 2 && !string.IsNullOrWhiteSpace(hp[1]) ? int.Parse(hp[1]) : 1521;
            }
            // Direct and License Key never reach Npgsql, and SSL is always off; in Devart, Direct
            // picks a connection that needs no Oracle client, while here every connection goes
            // through Npgsql whatever Direct holds.
            Inner.ConnectionString = new NpgsqlConnectionStringBuilder
            {
                Host = host, Port = port, Database = db, Username = b.UserId, Password = b.Password,
                Pooling = b.Pooling, MaxPoolSize = b.MaxPoolSize, SslMode = SslMode.Disable
            }.ConnectionString;
        }
    }

    public override string Database => Inner.Database;
    public override string DataSource => Inner.DataSource;
    public override string ServerVersion => Inner.ServerVersion;
    public override ConnectionState State => Inner.State;
    public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
    // Connecting only while an OpenAsync given up by its token still runs; its continuation closes it.
    bool Connecting => Inner.State == ConnectionState.Connecting;
    public override void Close() { if (!Connecting) Inner.Close(); }
    public override void Open() { if (State != ConnectionState.Open) Inner.Open(); }

    public override async Task OpenAsync(CancellationToken ct)
    {
        if (State == ConnectionState.Open) return;
        var open = Task.Run(() => Inner.OpenAsync(ct));
        var cancelled = new TaskCompletionSource<bool>();
        using (ct.Register(() => cancelled.TrySetResult(true)))
            if (await Task.WhenAny(open, cancelled.Task).ConfigureAwait(false) != open)
            {
                _ = open.ContinueWith(t => { _ = t.Exception; Inner.Close(); }, TaskScheduler.Default);
                ct.ThrowIfCancellationRequested();
            }
        await open.ConfigureAwait(false);
    }

    /// <summary>
    /// Transactions are not supported in this stub, unlike Devart's OracleConnection, which begins
    /// one at the given isolation level.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
    protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };
    protected override void Dispose(bool disposing) { if (disposing && !Connecting) Inner.Dispose(); base.Dispose(disposing); }
}

public class OracleCommand : DbCommand
{
    readonly NpgsqlCommand _c = new();
    OracleConnection _conn;
    /// <summary>
    /// PassParametersByName, FetchSize and InitialLobFetchSize are only stored in this stub,
    /// whereas Devart's command uses them to bind parameters by name and to size each fetch of rows
    /// and LOB data.
    /// </summary>
    public bool PassParametersByName { get; set; }
    public int FetchSize { get; set; }
    public int InitialLobFetchSize { get; set; }
    public override string CommandText { get => _c.CommandText; set => _c.CommandText = value; }
    public override int CommandTimeout { get => _c.CommandTimeout; set => _c.CommandTimeout = value; }
    public override CommandType CommandType { get => _c.CommandType; set => _c.CommandType = value; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get => _c.UpdatedRowSource; set => _c.UpdatedRowSource = value; }
    protected override DbConnection DbConnection { get => _conn; set { _conn = (OracleConnection)value; _c.Connection = _conn?.Inner; } }
    protected override DbParameterCollection DbParameterCollection => _c.Parameters;
    protected override DbTransaction DbTransaction { get; set; }
    public override void Cancel() => _c.Cancel();
    public override void Prepare() => _c.Prepare();
    public new OracleParameter CreateParameter() => new();
    protected override DbParameter CreateDbParameter() => CreateParameter();
    public override int ExecuteNonQuery() => _c.ExecuteNonQuery();
    public override object ExecuteScalar() => _c.ExecuteScalar();
    public override Task<int> ExecuteNonQueryAsync(CancellationToken ct) => _c.ExecuteNonQueryAsync(ct);
    public override Task<object> ExecuteScalarAsync(CancellationToken ct) => _c.ExecuteScalarAsync(ct);
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new OracleDataReader(_c.ExecuteReader(behavior));
    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken ct)
        => new OracleDataReader(await _c.ExecuteReaderAsync(behavior, ct).ConfigureAwait(false));
    protected override void Dispose(bool disposing) { if (disposing) _c.Dispose(); base.Dispose(disposing); }
}

public class OracleParameter : NpgsqlParameter
{
    OracleDbType _type;
    public OracleDbType OracleDbType
    {
        get => _type;
        set
        {
            _type = value;
            // Blob and Clob become PostgreSQL bytea and text here, where Devart binds Oracle LOB
            // types.
            NpgsqlDbType = value == OracleDbType.Blob ? NpgsqlDbType.Bytea : NpgsqlDbType.Text;
        }
    }
}

// A LOB read whole into memory; Stream gives Length and Read(byte[], int, int).
public class OracleLob : MemoryStream
{
    internal OracleLob(byte[] value) : base(value, false) { }
}

public readonly struct OracleBinary
{
    public OracleBinary(byte[] value) => Value = value;
    public byte[] Value { get; }
    public int Length => Value?.Length ?? 0;
}

public class OracleDataReader : DbDataReader
{
    readonly NpgsqlDataReader _r;
    internal OracleDataReader(NpgsqlDataReader r) => _r = r;
    byte[] Bytes(int i) => _r.IsDBNull(i) ? new byte[0] : _r.GetFieldValue<byte[]>(i);
    public OracleLob GetOracleLob(int i) => new(Bytes(i));
    public OracleBinary GetOracleBinary(int i) => new(Bytes(i));
    public override object this[int i] => _r[i];
    public override object this[string name] => _r[name];
    public override int Depth => _r.Depth;
    public override int FieldCount => _r.FieldCount;
    public override bool HasRows => _r.HasRows;
    public override bool IsClosed => _r.IsClosed;
    public override int RecordsAffected => _r.RecordsAffected;
    public override bool GetBoolean(int i) => _r.GetBoolean(i);
    public override byte GetByte(int i) => _r.GetByte(i);
    public override long GetBytes(int i, long o, byte[] b, int bo, int n) => _r.GetBytes(i, o, b, bo, n);
    public override char GetChar(int i) => _r.GetChar(i);
    public override long GetChars(int i, long o, char[] b, int bo, int n) => _r.GetChars(i, o, b, bo, n);
    public override string GetDataTypeName(int i) => _r.GetDataTypeName(i);
    public override DateTime GetDateTime(int i) => _r.GetDateTime(i);
    public override decimal GetDecimal(int i) => _r.GetDecimal(i);
    public override double GetDouble(int i) => _r.GetDouble(i);
    public override IEnumerator GetEnumerator() => _r.GetEnumerator();
    public override Type GetFieldType(int i) => _r.GetFieldType(i);
    public override T GetFieldValue<T>(int i) => _r.GetFieldValue<T>(i);
    public override float GetFloat(int i) => _r.GetFloat(i);
    public override Guid GetGuid(int i) => _r.GetGuid(i);
    public override short GetInt16(int i) => _r.GetInt16(i);
    public override int GetInt32(int i) => _r.GetInt32(i);
    public override long GetInt64(int i) => _r.GetInt64(i);
    public override string GetName(int i) => _r.GetName(i);
    public override int GetOrdinal(string name) => _r.GetOrdinal(name);
    public override string GetString(int i) => _r.GetString(i);
    public override object GetValue(int i) => _r.GetValue(i);
    public override int GetValues(object[] values) => _r.GetValues(values);
    public override bool IsDBNull(int i) => _r.IsDBNull(i);
    public override bool NextResult() => _r.NextResult();
    public override Task<bool> NextResultAsync(CancellationToken ct) => _r.NextResultAsync(ct);
    public override bool Read() => _r.Read();
    public override Task<bool> ReadAsync(CancellationToken ct) => _r.ReadAsync(ct);
    public override void Close() => _r.Close();
}
