/*
 * Holds one connection entry and renders it as a HOST:PORT/SERVICE data source, as an Id and as a
 * tnsnames.ora block; record value equality is what lets the reader collapse duplicate entries.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PulsarNetUpdater.TNSReaderService;

public partial record TnsEntry
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Protocol { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public int? Port { get; set; } = 1521;
    public string ServiceName { get; set; } = string.Empty;
    public string SystemIdentifier { get; set; } = string.Empty;
    /// <summary>
    /// Reads prefer the service name over the SID; writes go to ServiceName when it is already set,
    /// otherwise to SystemIdentifier.
    /// </summary>
    public string ServiceNameOrSid
    { 
        get
        {
            return !string.IsNullOrEmpty(ServiceName) ? ServiceName : SystemIdentifier;
        }
        set
        {
            if (!string.IsNullOrEmpty(ServiceName)) ServiceName = value;
            else SystemIdentifier = value;
        }
    }
    public string HomeName { get; set; } = string.Empty;
    public string HomePath { get; set; } = string.Empty;
    public string TnsNamesFilePath { get; set; } = string.Empty;

    public string GetServiceNameOrSid()
        => ServiceNameOrSid;
    /// <summary>
    /// For example, host db1, port 1521 and service orcl give "DB1:1521/ORCL"; a null Port becomes
    /// 0.
    /// </summary>
    public string GetDataSourceString()
        => OracleUtils.JoinDataSource(Host, Convert.ToInt32(Port), GetServiceNameOrSid()).ToUpper();
    /// <summary>
    /// Appends "#" and the name, as in "DB1:1521/ORCL#PROD"; OracleUtils cuts at '#' to read the
    /// data source back.
    /// </summary>
    public string GetId()
        => $"{GetDataSourceString()}#{Name}".ToUpper();

    /// <summary>
    /// Always writes PROTOCOL = TCP and puts the service name or SID under SERVICE_NAME; the whole
    /// block is upper-cased.
    /// </summary>
    public string GetTnsFileEntryText()
    {
        return $@"{FixName(Name)} =
(DESCRIPTION =
  (ADDRESS = (PROTOCOL = TCP)(HOST = {Host})(PORT = {Port}))
  (CONNECT_DATA =
    (SERVER = DEDICATED)
    (SERVICE_NAME = {ServiceNameOrSid})
  )
)".Trim().ToUpper();
    }

    /// <summary>
    /// Removes all whitespace and rejoins the aliases with ", ", so "a , b" becomes "a, b".
    /// </summary>
    private static string FixName(string name)
    {
        var nameParts = WhiteSpaceRegex().Replace(name, string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(", ", nameParts.Select(p => p.Trim()));
    }

    public override string ToString()
        => new { Name, ServiceNameOrSid, Host, Port, HomeName }.ToString() ?? string.Empty;

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpaceRegex();
}
