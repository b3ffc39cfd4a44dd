/*
 * Builds, splits and recognises HOST:PORT/SERVICE data source strings, and pulls application error
 * lines out of exception messages.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PulsarNetUpdater.TNSReaderService;

public static partial class OracleUtils
{
	private static string ExtractDataSource(string ds)
		=> ds.Split('#').FirstOrDefault(string.Empty);
	/// <summary>
	/// Drops any "#name" suffix, then requires exactly one non-empty part on each side of '/'. For
	/// example, "db1:1522/orcl#X" gives db1, 1522 and orcl; a missing port keeps 1521, and any
	/// other shape returns false.
	/// </summary>
	public static bool SplitDataSource(string dataSource, out string host, out int port, out string serviceName)
	{
		serviceName = string.Empty;
		host = string.Empty;
		port = 1521;
		string[] parts = ExtractDataSource(dataSource ?? string.Empty).Split(["/"], StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 2)
		{
			serviceName = parts[1];
			string[] hostParts = parts[0].Split([":"], StringSplitOptions.RemoveEmptyEntries);
			host = hostParts[0];
			if (hostParts.Length == 2 && !string.IsNullOrWhiteSpace(hostParts[1]) && !int.TryParse(hostParts[1], out port))
				return false;
			return true;
		}
		return false;
	}
	public static string JoinDataSource(string host, int port, string serviceName)
		=> $"{host}:{port}/{serviceName}";
	/// <summary>
	/// Any '/' marks a direct data source rather than an alias name.
	/// </summary>
	public static bool IsDirectDataSource(string dataSource)
		=> (dataSource ?? string.Empty).Contains('/');
	/// <summary>
	/// Keeps only message lines that start with ORA-20000, trimmed and deduplicated, and joins them
	/// with newlines; the result is empty when there are none.
	/// </summary>
	public static string GetOracleExceptionMessage(Exception exc)
	{
		string[] exMessagesLines = NewLineRegex().Split(exc.Message)
											.Where(p => p.StartsWith("ORA-20000"))
											.Select(x => x.Trim().TrimStart(':').Trim())
											.Distinct()
											.ToArray();

		return String.Join(Environment.NewLine, exMessagesLines);
	}

	[GeneratedRegex(@"\r\n|\r|\n")]
	private static partial Regex NewLineRegex();
}
